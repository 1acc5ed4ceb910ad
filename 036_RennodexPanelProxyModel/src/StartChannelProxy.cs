/*
 * Proxy of a start channel; Time holds minutes as a double, not a TimeSpan.
 */
using Rennodex.Panel.Common.Primitives;

namespace Rennodex.Panel.ProxyModel
{
    public class StartChannelProxy
    {
        public InstrumentStage Stage { get; set; }

        public double Time { get; set; }

        public double AnalysisTime { get; set; }

        public int Number { get; set; }
    }
}
