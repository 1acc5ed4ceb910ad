/*
 * Registers a pump plugin through an MEF Export as an ILcDevicePlugin. It reports a fixed
 * identifier, the pump device class and a name taken from resources. GetDevice builds a new
 * BinaryDevice on each call, so callers never share a device instance.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Rennodex.Panel.Plugin.Common;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.VirtualChromatograph.CALNOREN.Properties;

namespace Rennodex.VirtualChromatograph.CALNOREN.Pumps9010
{
    [Export(typeof(ILcDevicePlugin))]
    public class BinaryDevicePlugin : ILcDevicePlugin, IPluginMetadata
    {
        private IEnumerable<ILcConnection> _availableConnections;

        public string Id
        {
            get { return "CALNORENPump_Binary"; }
        }

        public LcDeviceClass DeviceClass
        {
            get { return LcDeviceClass.Pump; }
        }

        public string Name
        {
            get { return Resources.BinaryPump_Device_Name; }
        }

        public IEnumerable<ILcConnection> AvailableConnections
        {
            get { return _availableConnections; }
        }

        public ILcRemoteDevice GetDevice()
        {
            return new BinaryDevice();
        }
    }
}
