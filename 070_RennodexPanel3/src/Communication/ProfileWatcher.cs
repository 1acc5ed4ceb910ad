/*
 * Debounces profile changes: each Changed event from the ChangeTracker restarts a one-shot 300 ms
 * timer, so a burst of edits ends in a single call of the send action 300 ms after the last one.
 */
using System;
using System.Threading;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel3.Communication
{
    /// <summary>
    /// Следит за профилем приборов с задержкой и отправляет обновление на фронт,
    /// задержка отсчитывается заново при появлении нового изменения.
    /// </summary>
    internal class ProfileWatcher : IDisposable
    {
        private readonly Rennodex.Panel.Instrument.Aggregator.AggregatorProfile _profile;
        private readonly Action<Rennodex.Panel.Instrument.Aggregator.AggregatorProfile> _sendAction;
        private readonly Timer _timer;
        private readonly ChangeTracker _tracker;

        public ProfileWatcher(Rennodex.Panel.Instrument.Aggregator.AggregatorProfile profile,
            Action<Rennodex.Panel.Instrument.Aggregator.AggregatorProfile> sendAction)
        {
            _profile = profile;
            _sendAction = sendAction;

            // Created without a due time, so it stays idle until the first change arms it.
            _timer = new Timer(TimerTick);
            _tracker = new ChangeTracker(profile, null, null, 50);

            _tracker.Changed += ProfileChanged;
        }

        private void ProfileChanged(object sender, EventArgs e)
        {
            // Period 0 makes the timer fire once. For example, changes at 0 ms and 200 ms produce
            // a single send at 500 ms.
            _timer.Change(dueTime: 300, period: 0);
        }

        private void TimerTick(object state)
        {
            // Failures are logged rather than thrown out of the timer callback.
            try
            {
                _sendAction?.Invoke(_profile);
            }
            catch (Exception ex)
            {
                Converter.Logger.EventsLogger.Error(this, ex, "{3C0E5A41-7F0B-4C8E-9D52-6A1B2E9F4D17}");
            }
        }

        public void Dispose()
        {
            _timer.Dispose();

            _tracker.Changed -= ProfileChanged;
            _tracker.Dispose();
        }
    }
}
