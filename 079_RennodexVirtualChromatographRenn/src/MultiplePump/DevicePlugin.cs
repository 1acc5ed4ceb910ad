/*
 * Registers the multi-pump device as a pump-class plugin whose Id matches Device.Id. Each
 * GetDevice call builds a new Device with its own two pumps.
 */
using Rennodex.Panel.Plugin.Common;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using System.Collections.Generic;

namespace Rennodex.VirtualChromatograph.Rennodex.MultiplePump
{
    public class DevicePlugin : ILcDevicePlugin, IPluginMetadata
    {
        public const string ID = "RennodexMultiplePump";

        public string Id => ID;
        public LcDeviceClass DeviceClass => LcDeviceClass.Pump;
        public string Name => Properties.Resources.MultiplePumpDevicePlugin_Name;

        public ILcRemoteDevice GetDevice()
        {
            return new Device();
        }

        public IEnumerable<ILcConnection> AvailableConnections
        {
            // This returns null, not an empty sequence.
            get { return null; }
        }
    }
}
