/*
 * Registers the conductometric detector with the panel. It exposes the plugin id and a resource
 * name, creates a new Instrument on each GetInstrument call, and describes the default connection
 * as TCP to a fixed address and port, serialized to a string. The instrument is reported as an
 * HPLC device of type Generator.
 */
using System.Collections.Generic;
using System.Net;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.HPLC.Rennodex.Properties;

namespace Rennodex.Panel.HPLC.Rennodex.ConductometricDetector
{
    public class Plugin : IPlugin
    {
        public const string Id = "Rennodex.Panel.HPLC.Rennodex.ConductometricDetector";

        /// <summary>
        /// Explicit interface member returning the same Id constant that Instrument uses as its
        /// PluginId.
        /// </summary>
        string global::Rennodex.Panel.Plugin.Common.IPluginMetadata.Id => Id;

        public string Name => Resources.Plugin_Name_ConductometricDetector;

        public IInstrument GetInstrument()
        {
            return new Instrument();
        }

        public string PluginIcon { get; set; }
        public string PluginSvg { get; }

        public string DefaultConnectionParameters => Serializer.SerializeToStrig(new ConnectionParameters
        {
            Address = (uint)IPAddress.Parse("10.10.10.108").Address,
            Port = 4242
        });

        public IEnumerable<ConnectionType> SupportedConnectionTypes => new[] { ConnectionType.Tcp };
        public DeviceType DeviceType => DeviceType.Generator;
        public InstrumentCategory InstrumentCategory => InstrumentCategory.HPLC;
    }
}
