/*
 * Exposes a parameter's recorded values as a ChannelProxy whose History comes from a
 * ChannelHistory. It keeps the original Param next to its proxy form so HistoryProcessor can
 * sample it.
 */
using System.Linq;
using Rennodex.Panel.Common;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.ProxyModel;
using Rennodex.Panel3.Model;
using Param = Rennodex.Panel.Common.Param;

namespace Rennodex.Panel3.Helpers
{
    public class HistoryChannel : ChannelProxy
    {
        public ChannelHistory ChannelHistory { get; }
        private Param RealParam { get; }

        public HistoryChannel(ChannelHistory history, Param param)
        {
            ChannelHistory = history;
            Param = ParamHelper.ToParamProxy(param);
            RealParam = param;
        }

        public override double[] History
        {
            get => ChannelHistory.ToArray();
            // Assignments are discarded, so History always returns a fresh array from
            // ChannelHistory.
            set
            {
            }
        }

        public Param GetParam()
        {
            return RealParam;
        }
    }
}
