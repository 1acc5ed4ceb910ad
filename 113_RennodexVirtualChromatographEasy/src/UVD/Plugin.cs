/*
 * Registers the UV detector plugin. It gives a fixed id, the UV detector device class and a
 * localized name from resources. Each GetDevice call creates a new Device, and one serial
 * connection at 9600 baud is offered. ProgramItem holds the time, wavelength and zero flag of one
 * program step.
 */
using System.Collections.Generic;
using Rennodex.Panel.Plugin.Common;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.VirtualChromatograph.EasySep.Helpers;
using Rennodex.VirtualChromatograph.EasySep.Properties;

namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class Plugin : ILcDevicePlugin, IPluginMetadata
    {
        internal static string NAME = Resources.Plugin_NAME;
        internal const string ID = "Rennodex.VirtualChromatograph.EasySep.UVD";

        public string Id => ID;
        public LcDeviceClass DeviceClass => LcDeviceClass.LiquidChromatographDetectorUv;

        public string Name => NAME;

        public ILcRemoteDevice GetDevice() => new Device();

        /// <summary>
        /// A new connection object is built each time this property is read.
        /// </summary>
        public IEnumerable<ILcConnection> AvailableConnections => new[] {new SerialConnection {BaudRate = SerialBaudRate.BaudRate9600}};
    }

    internal class ProgramItem
    {
        public double Time { get; set; }

        public ushort WaveLength { get; set; }

        public bool Zero { get; set; }
    }
}
