/*
 * A serializable record of one instrument's share in a method: the instrument, its plugin, its
 * index and its mode XML.
 */
using Rennodex.Panel.Common.Primitives.Helpers;
using System;

namespace Rennodex.Panel.Instrument.Aggregator
{
    [Serializable]
    public class MethodItem
    {
        public string InstrumentId { get; set; }

        public string PluginId { get; set; }

        public string ModeXml { get; set; }

        public int InstrumentIndex { get; set; }
    }
}
