/*
 * Registers the CLD device plugin: it reports the identifier CLD as both Id and Name, creates a
 * new Instrument for each GetInstrument call, and advertises Ethernet as the only connection type
 * with default parameters of port 2023 and device type FFAnalog, in the gas analyzer category.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.CLD
{
    public class Plugin : IPlugin, IDevicePlugin, IPluginInfo, IPluginMetadata
    {
        /// <summary>
        /// Also used by Instrument as PluginId and to look up the parameter reset in Stop.
        /// </summary>
        public const String ID = "CLD";

        public string Id => ID;
        public string Name => ID;

        public IInstrument GetInstrument()
        {
            return new Instrument();
        }

        public string PluginIcon { get; set; }
        public string PluginSvg { get; set; }

        /// <summary>
        /// The serialized string is rebuilt from a new ConnectionParameters object on every read.
        /// </summary>
        public string DefaultConnectionParameters => Rennodex.Panel.Common.Primitives.Helpers.Serializer.SerializeToStrig(new ConnectionParameters()
        {
            Port = 2023,
            DeviceType = DeviceType.FFAnalog
        });

        public IEnumerable<ConnectionType> SupportedConnectionTypes => new[]
        {
            ConnectionType.Ethernet
        };

        public DeviceType DeviceType => DeviceType.FFAnalog;
        public InstrumentCategory InstrumentCategory => InstrumentCategory.GasAnalyzer;
    }
}
