/*
 * Registers the PM3 gas chromatograph with the panel. It reports the plugin's id and name and
 * creates a new Instrument for each request. It supplies default Ethernet connection parameters as
 * a serialized string. Network discovery is handed to Pm3Searcher, which reports each device it
 * finds through the caller's callback.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Plugin.Common;
using Rennodex.Panel.SimplePM3.Helpers;

namespace Rennodex.Panel.SimplePM3
{
    /// <summary>
    /// PM3 gas chromatograph plugin ("PM3": the id profiles, searches and the panel name it by); instruments found by
    /// Pm3Searcher carry this id.
    /// </summary>
    public class Plugin : IPlugin, IDevicePlugin, IPluginInfo, IPluginMetadata, IPluginSearch
    {
        public const string ID = "PM3";

        public string Id => ID;

        public string Name => ID;

        public IInstrument GetInstrument()
        {
            return new Instrument();
        }

        public string PluginIcon { get; set; }

        public string PluginSvg { get; set; }

        /// <summary>
        /// A new string is serialized on each read, and the port comes from Instrument.DefaultPort,
        /// so changing that constant also changes this default.
        /// </summary>
        public string DefaultConnectionParameters => Serializer.SerializeToStrig(new ConnectionParameters
        {
            ConnectionType = ConnectionType.Ethernet,
            Port = Instrument.DefaultPort,
            DeviceType = DeviceType.InstrumentPm
        });

        public IEnumerable<ConnectionType> SupportedConnectionTypes => new[] { ConnectionType.Ethernet };

        public DeviceType DeviceType => DeviceType.InstrumentPm;

        public InstrumentCategory InstrumentCategory => InstrumentCategory.Gc;

        public void Search(Action<ConnectionParameters> findedAction)
        {
            // Found devices are tagged InstrumentPm, matching this plugin's DeviceType.
            Pm3Searcher.Search(findedAction, DeviceType.InstrumentPm, false);
        }
    }
}
