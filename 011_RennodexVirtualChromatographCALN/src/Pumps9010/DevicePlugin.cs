/*
 * Exported through MEF as an ILcDevicePlugin for a pump. It reports its own fixed identifier, the
 * pump device class and a resource-based name, and GetDevice returns a fresh Device on each call.
 * IsocraticDevice derives from this same Device class.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Rennodex.Panel.Plugin.Common;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.VirtualChromatograph.CALNOREN.Properties;

namespace Rennodex.VirtualChromatograph.CALNOREN.Pumps9010
{
    [Export(typeof(ILcDevicePlugin))]
    public class DevicePlugin : ILcDevicePlugin, IPluginMetadata
    {
        private IEnumerable<ILcConnection> _availableConnections;

        public string Id
        {
            get { return "CALNORENPump_Quaternary"; }
        }

        public LcDeviceClass DeviceClass
        {
            get { return LcDeviceClass.Pump; }
        }

        public string Name
        {
            get { return Resources.QuaternaryPump_Device_Name; }
        }

        public IEnumerable<ILcConnection> AvailableConnections
        {
            get { return _availableConnections; }
        }

        public ILcRemoteDevice GetDevice()
        {
            return new Device();
        }
    }
}
