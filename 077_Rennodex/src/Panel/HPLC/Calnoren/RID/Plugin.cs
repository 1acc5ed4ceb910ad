/*
 * Describes a detector plugin to the host: its identifier, a display name taken from resources,
 * and that it is an HPLC detector reached only over a COM connection. GetInstrument creates a new
 * Instrument on each call.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Plugin.Common;
using System;
using System.Collections.Generic;

namespace Rennodex.Panel.HPLC.Calnoren.RID
{
    public class Plugin : IPlugin, IDevicePlugin, IPluginInfo, IPluginMetadata
    {
        #region Fields
        /// <summary>
        /// Being internal const, other code in this assembly can use the same id;
        /// IPluginMetadata.Id returns it.
        /// </summary>
        internal const string Id = "Rennodex.Panel.HPLC.Calnoren.RID";
        #endregion
        #region Properties
        String IPluginMetadata.Id => Id;

        public String Name => Rennodex.Panel.HPLC.Calnoren.Properties.Resources.Plugin_Name_Refractometric_detector;

        public IInstrument GetInstrument()
        {
            return new Instrument();
        }

        /// <summary>
        /// Icon and SVG are plain settable properties with no default assigned in this class.
        /// </summary>
        public String PluginIcon { get; set; }

        public String PluginSvg { get; set; }

        public String DefaultConnectionParameters
        {
            // Rebuilt on every read: a ConnectionParameters set to Com, serialized to a string.
            get { return new ConnectionParameters() { ConnectionType = ConnectionType.Com }.Serialize(); }
        }

        public IEnumerable<ConnectionType> SupportedConnectionTypes => new[] { ConnectionType.Com };

        public DeviceType DeviceType => DeviceType.Hplc;

        public InstrumentCategory InstrumentCategory => InstrumentCategory.Detector;
        #endregion
    }
}
