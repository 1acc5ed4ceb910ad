/*
 * Maps a StartChannel to a StartChannelProxy and back; the reverse direction copies only
 * AnalysisTime, leaving stage, time and number of the target untouched.
 */
using Rennodex.Panel.Instrument.Aggregator;

namespace Rennodex.Panel.ProxyModel
{
    public static class StartChannelHelper
    {
        public static StartChannelProxy ToStartChannelProxy(this StartChannel source)
        {
            StartChannelProxy target = new StartChannelProxy();
            source.CopyToStartChannelProxy(target);
            return target;
        }

        private static void CopyToStartChannelProxy(this StartChannel source, StartChannelProxy target)
        {
            target.Stage = source.Stage;
            target.AnalysisTime = source.AnalysisTime;
            // The TimeSpan is flattened to minutes, so 90 seconds becomes 1.5.
            target.Time = source.Time.TotalMinutes;
            target.Number = source.Number;
        }

        public static void ToStartChannel(this StartChannelProxy source, StartChannel target)
        {
            target.AnalysisTime = source.AnalysisTime;
        }
    }
}
