/*
 * Exposes the detector as a plugin under a fixed id and the Detector class, with its name taken
 * from Device, a new Device returned by each GetDevice call, and null for AvailableConnections.
 */
using System.Collections.Generic;
using Rennodex.Panel.Plugin.Common;
using Rennodex.VirtualChromatograph.Common.Interfaces;

namespace Rennodex.VirtualChromatograph.Rennodex.TwinConductometricDetector
{
    internal class DevicePlugin : ILcDevicePlugin, IPluginMetadata
    {
        string IPluginMetadata.Id => "TwinConductometricDetector";
        LcDeviceClass ILcDevicePlugin.DeviceClass => LcDeviceClass.Detector;
        public string Name => Device.DeviceName;

        ILcRemoteDevice ILcDevicePlugin.GetDevice()
        {
            return new Device();
        }

        IEnumerable<ILcConnection> ILcDevicePlugin.AvailableConnections => null;
    }
}
