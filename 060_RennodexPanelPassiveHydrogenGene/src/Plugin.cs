/*
 * Registers the hydrogen generator as a passive device plugin. It builds a new Instrument on each
 * GetInstrument call and supplies the default connection string, which Instrument.Connect later
 * deserializes.
 */
using System.Collections.Generic;
using Rennodex.Panel.Common;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.Passive.HydrogenGeneratorUltra
{
    public class Plugin : IPlugin, IDevicePlugin, IPluginInfo, IPluginMetadata
    {
        public const string ID = "HydrogenGeneratorUltra";
        /// <summary>
        /// Instrument falls back to this port when a TCP connection has no positive port.
        /// </summary>
        public const int DefaultTcpPort = 4001;

        public string Id => ID;
        public string Name => "Генератор водорода Ультра (927)";

        public IInstrument GetInstrument() { return new Instrument(); }

        public string PluginIcon { get; set; }
        public string PluginSvg { get; set; }
        /// <summary>
        /// Built anew and serialized on each read. It defaults to TCP on port 4001, with CTS on and
        /// 115200 baud set for when the connection is switched to COM.
        /// </summary>
        public string DefaultConnectionParameters => new ConnectionParameters
        {
            ConnectionType = ConnectionType.TCP,
            Cts = true,
            SerialPortBaudRate = 115200,
            Port = DefaultTcpPort
        }.Serialize();
        public IEnumerable<ConnectionType> SupportedConnectionTypes => new[] { ConnectionType.TCP, ConnectionType.COM };
        public DeviceType DeviceType => DeviceType.HydrogenGenerator;
        public InstrumentCategory InstrumentCategory => InstrumentCategory.Passive;
    }
}
