/*
 * Plugin entry for the pump. It reports a plugin ID that matches Device.Id, the AnalyticPump
 * device class and a localized name. GetDevice builds a new, unconnected Device on every call, and
 * AvailableConnections returns null instead of a list.
 */
using System.ComponentModel.Composition;
using Rennodex.Panel.Plugin.Common;
using Rennodex.VirtualChromatograph.Rennodex.Properties;
using Rennodex.VirtualChromatograph.Common;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using System.Collections.Generic;

namespace Rennodex.VirtualChromatograph.Rennodex.Pump
{
    class DevicePlugin : ILcDevicePlugin, IPluginMetadata
    {
        public const string Id = "RennodexPump";

        string IPluginMetadata.Id
        {
            get { return Id; }
        }

        public LcDeviceClass DeviceClass
        {
            get { return LcDeviceClass.AnalyticPump; }
        }

        public string Name
        {
            get { return Resources.AnalyticPump_Name; }
        }

        public ILcRemoteDevice GetDevice()
        {
            return new Device();
        }

        public IEnumerable<ILcConnection> AvailableConnections
        {
            get { return null; }
        }
    }
}
