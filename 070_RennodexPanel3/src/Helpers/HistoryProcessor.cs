/*
 * Once a second, samples the measured value of each registered chart parameter into its own
 * HistoryChannel, then raises Updated after the pass. AddParam and RemoveParam accept only
 * parameters flagged ChartChannel. The timer callback iterates a snapshot of the concurrent
 * dictionary while other threads may add or remove entries.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator;

namespace Rennodex.Panel3.Helpers
{
    public class HistoryProcessor
    {
        /// <summary>
        /// Held in a field so the timer stays referenced for as long as the processor exists.
        /// </summary>
        private readonly Timer _updateTimer;

        public HistoryProcessor()
        {
            Channels = new ConcurrentDictionary<Param, HistoryChannel>();
            _updateTimer = new Timer(Update);
            // The first tick runs at once, then every 1000 ms on a thread-pool thread. Updated is
            // raised on that thread, even when no channels are registered.
            _updateTimer.Change(0,1000);
        }

        private void Update(object state)
        {
            foreach (var channel in Channels.ToArray())
            {
                var value = ParamValueHelper.GetValue<double>(channel.Value.GetParam(), p => p.Measured);
                channel.Value.ChannelHistory.Add(value);
            }

            RaiseUpdated(this);
        }

        public void AddParam(Param param)
        {
            if (!ParamsFilter(param))
                return;

            SubscribeParam(param);
        }

        public void RemoveParam(Param param)
        {
            if (!ParamsFilter(param))
                return;

            UnSubscribeParam(param);

        }

        private void SubscribeParam(Param param)
        {
            // A repeated add keeps the existing channel and its recorded history.
            Channels.TryAdd(param, new HistoryChannel(new ChannelHistory(), param));
        }

        private void UnSubscribeParam(Param param)
        {
            Channels.TryRemove(param, out var chanell);
        }

        private bool ParamsFilter(Param param)
        {
            return param.Info.Category.HasFlag(ParamCategory.ChartChannel);
        }

        public ConcurrentDictionary<Param, HistoryChannel> Channels { get; private set; }
        public event Action<HistoryProcessor> Updated;

        protected virtual void RaiseUpdated(HistoryProcessor obj)
        {
            Updated?.Invoke(obj);
        }

        public HistoryChannel GetChannelHistory(Param param)
        {
            Channels.TryGetValue(param, out var channel);
            return channel;
        }
    }
}
