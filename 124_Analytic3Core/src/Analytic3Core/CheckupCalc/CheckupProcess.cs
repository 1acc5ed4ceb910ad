/*
 * Provides the fixed identity and display metadata of the checkup processing plugin. The interface
 * members are implemented explicitly, so these values can only be read through IPluginMetadata or
 * IPluginInfo references, not through a CheckupProcess variable.
 */
using Rennodex.Chromatogram.Model;

namespace Analytic3Core.CheckupCalc
{
    public partial class CheckupProcess : IProcessPlugin, IPluginInfo, IPluginMetadata, IPluginInit
    {
        /// <summary>
        /// The checkup process has no PluginExport in this file.
        /// </summary>
        public const string ID = "Rennodex.Chromatogram.Checkup.Process";
        /// <summary>
        /// This is one below the -300 used by NoiseProcess and SensitivityProcess, so changing it
        /// can change where checkup stands relative to them.
        /// </summary>
        public const int ORDER = -301;

        string IPluginMetadata.Id
        {
            get { return ID; }
        }

        int IPluginInfo.Order
        {
            get { return ORDER; }
        }

        string IPluginInfo.Name
        {
            // Returns the resource path as a literal string. It is not a value read from
            // resources.
            get { return "Properties.Resources.CheckupPlugin_Name"; }
        }

        string IPluginInfo.Icon
        {
            get { return "Properties.Resources.CheckupPlugin_Icon"; }
        }

        string IPluginInfo.Group
        {
            get { return "Properties.Resources.CheckupPlugin_Group"; }
        }

        string IPluginInfo.Description
        {
            get { return "Properties.Resources.CheckupPlugin_Description"; }
        }
    }
}
