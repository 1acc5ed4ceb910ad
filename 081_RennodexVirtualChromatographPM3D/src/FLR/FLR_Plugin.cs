/*
 * Plugin entry that reports the FLR device's id, name and detector class, and creates a new
 * FLR_Device on each GetDevice call.
 */
using System.Collections.Generic;
using Rennodex.Panel.Plugin.Common;
using Rennodex.VirtualChromatograph.Common.Interfaces;

namespace Rennodex.VirtualChromatograph.PM3Devices.FLR
{
    // ReSharper disable once InconsistentNaming
    public class FLR_Plugin : ILcDevicePlugin, IPluginMetadata
    {
        public string Id => FLR_Device.ID;
        public LcDeviceClass DeviceClass => LcDeviceClass.DETECTOR;
        public string Name => FLR_Device.NAME;

        public ILcRemoteDevice GetDevice()
        {
            return new FLR_Device();
        }

        /// <summary>
        /// Returns null rather than an empty sequence.
        /// </summary>
        public IEnumerable<ILcConnection> AvailableConnections => null;
    }
}   
