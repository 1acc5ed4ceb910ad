/*
 * Registers the device with the host: it reuses Device's identifier and name, reports the oven
 * class, creates a new Device on every GetDevice call and lists no connections.
 */
using System.Collections.Generic;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.VirtualChromatograph.Rennodex.Oven
{
    class DevicePlugin : ILcDevicePlugin
    {
        public string Id => Device.ID;
        public LcDeviceClass DeviceClass => LcDeviceClass.Oven;
        public string Name => Properties.Resources.DevicePlugin_Oven_Name;

        public ILcRemoteDevice GetDevice() => new Device();
        
        public IEnumerable<ILcConnection> AvailableConnections => null;
    }
}
