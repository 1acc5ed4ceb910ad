/*
 * Plugin entry for the eluent generator: it registers as an accessory under the Id constant, which
 * Device also reports, and creates a new Device on each GetDevice call.
 */
using System.Collections.Generic;
using Rennodex.VirtualChromatograph.Rennodex.Properties;
using Rennodex.VirtualChromatograph.Common.Interfaces;

namespace Rennodex.VirtualChromatograph.Rennodex.EluentGen
{
    internal class DevicePlugin : ILcDevicePlugin, global::Rennodex.Panel.Plugin.Common.IPluginMetadata
    {
        internal const string Id = "EluentGenerator";

        string global::Rennodex.Panel.Plugin.Common.IPluginMetadata.Id
        {
            get { return Id; }
        }

        public LcDeviceClass DeviceClass
        {
            get { return LcDeviceClass.Accessory; }
        }

        public string Name
        {
            get { return Resources.EluentGenerator_Name; }
        }

        public ILcRemoteDevice GetDevice()
        {
            return new Device();
        }

        /// <summary>
        /// No connection choices are offered; Device builds its own TCP connection.
        /// </summary>
        public IEnumerable<ILcConnection> AvailableConnections { get { return null; } }
    }
}
