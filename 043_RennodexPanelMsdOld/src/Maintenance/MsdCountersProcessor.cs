using System;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Msd.Communication;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.MsdOld.Maintenance
{
    /// <summary>
    /// Координатор между протором прибора и потоком UI
    /// Поддерживает актуальное состояние внутренних счетчиков
    /// </summary>
    internal class MsdCountersProcessor : IDisposable
    {
        /// <summary>
        /// One hour in milliseconds, which is 3,600,000. It fits in int, as the Timer overload
        /// requires.
        /// </summary>
        private static readonly int UpdateInterval = (int)TimeSpan.FromHours(1).TotalMilliseconds;
        private readonly global::Rennodex.Msd.Communication.Msd _msd;
        private readonly MsdCounters _counters;
        private readonly Timer _updateTimer;
        /// <summary>
        /// These start as empty instances, so the counters have an object to bind to even when the
        /// instrument cannot be queried.
        /// </summary>
        private VacuumCounters _vacuumCounters = new VacuumCounters();
        private FlashCounters _flashCounters = new FlashCounters();

        public MsdCountersProcessor(global::Rennodex.Msd.Communication.Msd msd)
        {
            _msd = msd;

            // The query must run before the MsdCounters are built, because the wrappers capture
            // the _flashCounters instance that exists at this point.
            QueryCounters();

            _counters = new MsdCounters (_flashCounters);
            _counters.Items.ProcessAll (c => c.OnReset += OnCounterReset);

            // Timer callbacks run on thread-pool threads, so updates can overlap with resets
            // coming from the UI.
            _updateTimer = new Timer (state => { UpdateCounters(); });

            // The first update runs after 10 seconds, and later updates run once per interval.
            _updateTimer.Change (10000, UpdateInterval);
        }

        private void OnCounterReset (FlashCounters flashCounters)
        {
            // The reset and the follow-up query share one lock with QueryCounters, so device
            // access is serialized.
            lock (this)
            {
                try
                {
                    // The vacuum counters are passed along with the flash counters so the device
                    // can use them during the reset.
                    _msd.Flash.ResetCounters (flashCounters, _vacuumCounters);
                    UpdateCounters();
                }
                catch (Exception e)
                {
                    EventsLogger.Error (this, e, "{6AB15251-F322-47FA-A68F-88C1702DE3EC}");
                }
            }
        }

        private void QueryCounters()
        {
            // Nothing is queried while the instrument is undefined or disconnected, and the last
            // known values are kept.
            if (_msd.Status.Stage == Stage.Undefined || _msd.Status.Stage == Stage.Disconnected)
            {
                return;
            }

            lock (this)
            {
                try
                {
                    // A null reply keeps the previous value, so a failed query never clears the
                    // counters.
                    _vacuumCounters = _msd.Connection.QueryCounters() ?? _vacuumCounters;
                    _flashCounters = _msd.Flash.QueryCounters (_vacuumCounters) ?? _flashCounters;
                }
                catch (Exception e)
                {
                    EventsLogger.Error (this, e, "{32705BA4-C4AC-485F-9240-52F1F2474B7A}");
                }
            }
        }

        public void UpdateCounters()
        {
            QueryCounters();

            // The previous counters are pushed into every wrapper, which can be a newer object
            // than the one bound at construction.
            if (_flashCounters == null)
            {
                return;
            }

            foreach (var c in _counters.Items)
            {
                c.Update (_flashCounters);
            }
        }

        public MsdCounters Counters => _counters;


        public void Dispose()
        {
            _updateTimer.Dispose();
            // Reset handlers are detached only after the timer is disposed, so a pending update
            // can still run once.
            _counters.Items.ProcessAll (c => c.OnReset -= OnCounterReset);
        }
    }
}
