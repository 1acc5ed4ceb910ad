using System;
using System.Threading;
using Rennodex.Converter.Logger;
using P = Rennodex.Panel.Common.Primitives;

namespace Rennodex.Panel.Instrument.Aggregator.Helpers
{
    /// <summary>
    /// Высокоточные часы
    /// </summary>
    public static class PrecisionTimeHelper
    {
        /// <summary>
        /// Частота синхронизации (раз в 5 минут)
        /// </summary>
        private static readonly double SynchronizeInterval = TimeSpan.FromMinutes(5).TotalMilliseconds;

        /// <summary>
        /// Таймер
        /// </summary>
        private static readonly Timer SynchronizeTimer;

        /// <summary>
        /// С какого времени пошел отсчет
        /// </summary>
        private static readonly System.Diagnostics.Stopwatch Clock;

        /// <summary>
        /// Синхронизация доступа к переменнным
        /// </summary>
        private static readonly object Sync;

        /// <summary>
        /// При синхронизации последний раз полученное время
        /// </summary>
        private static DateTime _syncTime;

        /// <summary>
        /// При синхронизации сколько тиков прошло с начала работы
        /// </summary>
        private static TimeSpan _syncElapsed;

        /// <summary>
        /// Until the first successful synchronisation the clock starts from the local UTC time. The
        /// timer's zero due time triggers a synchronisation attempt immediately, then one every
        /// five minutes.
        /// </summary>
        static PrecisionTimeHelper()
        {
            Clock = System.Diagnostics.Stopwatch.StartNew();
            Sync = new object();

            _syncTime = DateTime.UtcNow;
            _syncElapsed = TimeSpan.Zero;
            SynchronizeTimer = P.Helpers.PanelThreadHelper.CreateTimer(Synchronize);
            SynchronizeTimer.Change(0, (int)SynchronizeInterval);
        }

        /// <summary>
        /// Синхронизация
        /// </summary>
        private static void Synchronize()
        {
            // With no handler, or a handler returning null, the previous base time stays in use.
            // With several handlers, only the last handler's result is used.
            var currentTime = OnSynchronize?.Invoke();
            if (!currentTime.HasValue)
                return;

            // Logs how far the local UTC time is from this clock, measured before the new base
            // time is applied.
            EventsLogger.Info(nameof(PrecisionTimeHelper), $"Время синхронизировано delta={DateTime.UtcNow - Now}");

            // Time and stopwatch reading are updated together under the lock so Now never combines
            // a new base time with an old offset.
            lock (Sync)
            {
                _syncTime = currentTime.Value;
                _syncElapsed = Clock.Elapsed;
            }
        }

        public static event Func<DateTime?> OnSynchronize;

        /// <summary>
        /// Текущее время
        /// </summary>
        public static DateTime Now
        {
            get
            {
                // Current time is the last synchronised time plus the stopwatch time elapsed since
                // then, so it moves forward smoothly between synchronisations.
                lock (Sync)
                    return _syncTime + (Clock.Elapsed - _syncElapsed);
            }
        }

        /// <summary>
        /// Остановка часов
        /// </summary>
        public static void Stop()
        {
            // Only stops further synchronisations; Now keeps running from the last base time.
            SynchronizeTimer.Dispose();
        }
    }
}
