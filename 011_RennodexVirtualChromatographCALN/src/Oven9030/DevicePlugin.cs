/*
 * Exports the oven as a plugin so the host can find it by Id, device class and name. It hands out
 * a new Device on each GetDevice call, and its Id is the same one Device reports.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Rennodex.Panel.Plugin.Common;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Properties;

namespace Rennodex.VirtualChromatograph.CALNOREN.Oven9030
{
    [Export(typeof(ILcDevicePlugin))]
    public class DevicePlugin : ILcDevicePlugin, IPluginMetadata
    {
        public string Id => Device.ID;

        public LcDeviceClass DeviceClass => LcDeviceClass.Oven;

        public string Name => Resources.Oven_Device_Name;

        public ILcRemoteDevice GetDevice()
        {
            return new Device();
        }

        private IEnumerable<ILcConnection> _availableConnections;

        public IEnumerable<ILcConnection> AvailableConnections => _availableConnections ?? (_availableConnections = null);
    }
}
