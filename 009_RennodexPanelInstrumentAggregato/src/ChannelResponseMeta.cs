/*
 * Plain data holders for a channel response: profile id, id, start time, and zero intervals, each
 * given as an index and a count.
 */
using System;


namespace Rennodex.Panel.Instrument.Aggregator
{
    public class channelZeroInterval
    {
        public int index { get; set; }

        public int count { get; set; }
    }

    public class ChannelResponseMeta
    {
        public string profileId { get; set; }
        public string id { get; set; }
        public DateTime start { get; set; }
        public channelZeroInterval[] zeroIntervals { get; set;     }
    }
}
