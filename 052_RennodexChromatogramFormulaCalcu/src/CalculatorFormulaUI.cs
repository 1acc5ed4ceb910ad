/*
 * Exposes a chromatogram edit plugin under a fixed identifier and hands the host an editing
 * control. The host calls GetUserControl with plugin data and extras, and the plugin wraps them
 * with its Id in a Settings object attached to a new ProcessEdit.
 */
using System.Windows;
using Rennodex.Chromatogram.FormulaCalculator.Process;
using Rennodex.Chromatogram.Model;

namespace Rennodex.Chromatogram.FormulaCalculator.Process.UI
{
    /// <summary>
    /// Плагин перерасчета хроматограмм.
    /// </summary>
    [PluginExport("Rennodex.Chromatogram.FormulaCalculator.Process")]
    public class CalculatorFormulaUI : IEditPlugin, IPluginMetadata
    {
        #region Implementation of IPluginMetadata

        /// <summary>
        /// <see cref="IPluginMetadata.Id"/>.
        /// </summary>
        public string Id
        {
            get
            {
                // Same literal as the PluginExport attribute above, so changing one without the
                // other makes them differ.
                return "Rennodex.Chromatogram.FormulaCalculator.Process";
            }
        }

        #endregion

        #region Implementation of IEditPlugin

        /// <summary>
        /// <see cref="IEditPlugin.GetUserControl"/>
        /// </summary>
        /// <param name="data"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public object GetUserControl(PluginData data, Extras settings)
        {
            // Each call builds a separate control and Settings, so no state is shared between
            // calls.
            return new ProcessEdit
                       {
                           Settings = new Settings(Id, data, settings)
                       };
        }

        #endregion
    }
}
