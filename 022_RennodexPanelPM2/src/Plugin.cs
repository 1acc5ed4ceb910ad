/*
 * Registers the PM2 chromatographic instrument as a plugin. It reports its name, description and
 * icon from resources and offers RS232 and TCP connections. It builds a new Instrument on each
 * GetInstrument call and hands device discovery to Pm2Searcher, passing the caller's callback
 * straight through.
 */
#region Using

using System;
using System.Collections.Generic;
using Rennodex.Panel.Common;
using Rennodex.Panel.PM2.Helpers;
using Rennodex.Panel.Plugin.Common;

#endregion

namespace Rennodex.Panel.PM2
{
    public class Plugin : IPlugin, IPluginSearch
    {
        public const string Id = "PM2";

        string IPluginMetadata.Id => Id;

        public string Name => Properties.Resources.Plugin_Name;

        public string Description => Properties.Resources.PluginDescription;

        private readonly IEnumerable<ConnectionType> _supportedConnectionTypes = new[]
        {
            ConnectionType.Rs232,
            ConnectionType.Tcp,
        };

        public IEnumerable<ConnectionType> SupportedConnectionTypes => _supportedConnectionTypes;

        public DeviceType DeviceType => DeviceType.Chromatographic;

        public InstrumentCategory InstrumentCategory => InstrumentCategory.Intellectable;

        public IInstrument GetInstrument()
        {
            return new Instrument();
        }

        public string PluginIcon => Properties.Resources.Icon;

        public string PluginSvg { get; set; }

        void IPluginSearch.Search(Action<ConnectionParameters> findedAction)
        {
            Pm2Searcher.Search(findedAction);
        }

        public string DefaultConnectionParameters
        {
            get
            {
                // Only the port is set, to 4001; every other setting keeps its
                // ConnectionParameters default, and a new serialized string is produced on each
                // read of the property.
                var connectionParameters = new ConnectionParameters
                {
                    Port = 4001
                };

                return connectionParameters.Serialize();
            }
        }
    }
}
