/*
 * Keeps the latest sample info for each start channel in a fixed array of 10 slots and notifies
 * subscribers whenever a slot is set.
 */
using System;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;

namespace Rennodex.Panel.Instrument.Aggregator.Helpers
{
    public static class SampleInfoCache
    {
        private static readonly IAnalysisSampleInfo[] SampleInfos = new IAnalysisSampleInfo[10];
        public static event Action<IAnalysisSampleInfo, int> SampleInfoChanged;

        private static void RaiseSampleInfoChanged(IAnalysisSampleInfo sampleInfo, int startChannel)
        {
            SampleInfoChanged?.Invoke(sampleInfo, startChannel);
        }

        /// <summary>
        /// Channels outside 0 to 9 throw IndexOutOfRangeException. The event fires synchronously on
        /// every set, even when the value is unchanged or null.
        /// </summary>
        public static void SetSampleInfo(int startChannel, IAnalysisSampleInfo sampleInfo)
        {
            SampleInfos[startChannel] = sampleInfo;
            RaiseSampleInfoChanged(sampleInfo, startChannel);
        }

        public static IAnalysisSampleInfo GetSampleInfo(int startChannel)
        {
            return SampleInfos[startChannel];
        }
    }
}
