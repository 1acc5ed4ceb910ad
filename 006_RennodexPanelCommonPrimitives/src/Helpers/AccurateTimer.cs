/*
 * Calls an action repeatedly on its own thread at a fixed interval timed by a Stopwatch, so marks
 * fall on multiples of the interval since start instead of drifting by each call's duration. Start
 * launches a run that owns its stop event, and calling it again restarts the timer; Stop sets that
 * event and waits briefly for the thread. The interval may change while the timer runs and applies
 * from the next mark.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Rennodex.Panel.Common.Primitives.Helpers
{
    public class AccurateTimer
    {

        private const int LagToleranceMs = 50;
        private const int StopTimeoutMs = 1000;

        private readonly object _sync = new object();

        private readonly Action _todo;
        private readonly string _name;

        private ManualResetEvent _stopEvent;
        private Thread _thread;
        /// <summary>
        /// Kept as long ticks so Interlocked gives atomic reads and writes across threads; the
        /// default is one second.
        /// </summary>
        private long _intervalTicks = TimeSpan.FromSeconds(1).Ticks;

        public TimeSpan Interval
        {
            get => TimeSpan.FromTicks(Interlocked.Read(ref _intervalTicks));
            set
            {
                if (value <= TimeSpan.Zero)
                    throw new ArgumentOutOfRangeException(nameof(value), value, "Интервал таймера должен быть больше нуля.");
                Interlocked.Exchange(ref _intervalTicks, value.Ticks);
            }
        }

        public void SetFrequency(double freq)
        {
            // The negated test also rejects NaN; for example, freq 4 gives an interval of 250 ms.
            if (!(freq > 0) || double.IsInfinity(freq))
                throw new ArgumentOutOfRangeException(nameof(freq), freq, "Частота таймера должна быть конечной и больше нуля.");
            Interval = TimeSpan.FromSeconds(1 / freq);
        }

        public Action<object, Exception, string> OnError { get; set; }

        public Action<object, string, object> OnInfo { get; set; }

        public AccurateTimer(Action todo, string name)
        {
            _todo = todo;
            _name = name;

            OnInfo = (o, s, p) => { };
            OnError = (o, e, m) => { };
        }

        public void Start()
        {
            // Start stops any running timer first, and the re-check under the lock keeps a
            // concurrent Start from adding a second thread.
            StopAndWait();

            lock (_sync)
            {
                if (_stopEvent != null)
                    return;

                var stopEvent = new ManualResetEvent(false);
                _stopEvent = stopEvent;
                _thread = PanelThreadHelper.StartThread(() => Run(stopEvent), _name, true);
            }
        }

        public void Stop()
        {
            OnInfo(this, "Принудительная остановка таймера {0}.", _name);
            StopAndWait();
        }

        private void StopAndWait()
        {
            Thread thread;
            lock (_sync)
            {
                if (_stopEvent == null)
                    return;
                _stopEvent.Set();
                _stopEvent = null;
                thread = _thread;
                _thread = null;
            }

            // The join runs outside the lock and never on the timer thread itself, which would
            // wait on itself if the action calls Stop.
            if (thread != null && !ReferenceEquals(thread, Thread.CurrentThread) && !thread.Join(StopTimeoutMs))
                OnInfo(this, "Таймер {0}: задача не завершилась за время ожидания остановки, поток завершится после неё.", _name);
        }

        private void Run(ManualResetEvent stopEvent)
        {
            OnInfo(this, "Таймер {0} запущен.", _name);

            try
            {
                var stopwatch = Stopwatch.StartNew();
                var next = Interval;
                var lagging = false;

                // After a slow action the loop catches up with zero waits. With an interval of 100
                // ms, a 350 ms action at mark 100 leaves next at 200 with 450 ms elapsed, so marks
                // 200, 300 and 400 fire at once.
                while (!stopEvent.WaitOne(ToWaitMs(next - stopwatch.Elapsed)))
                {
                    var lag = stopwatch.Elapsed - next;
                    // An early wake just waits out the remainder.
                    if (lag < TimeSpan.Zero)
                        continue;

                    var step = Interval;
                    next += step;

                    // Lag over 50 ms is reported once per lagging streak, with the number of whole
                    // intervals behind.
                    if (lag.TotalMilliseconds > LagToleranceMs)
                    {
                        if (!lagging)
                            OnInfo(this, $"Таймер {{0}} отстал от метки на {lag.TotalMilliseconds:F0} мс, догоняет тактов: {lag.Ticks / step.Ticks}.", _name);
                        lagging = true;
                    }
                    else
                    {
                        lagging = false;
                    }

                    try
                    {
                        _todo();
                    }
                    catch (Exception err)
                    {
                        OnError(this, err, "{15aa2f05-83bd-4702-81eb-f00680028bde}");
                    }
                }
            }
            finally
            {
                stopEvent.Close();
            }

            OnInfo(this, "Таймер {0} остановлен.", _name);
        }

        private static int ToWaitMs(TimeSpan remaining)
        {
            if (remaining <= TimeSpan.Zero)
                return 0;
            // Rounds up so the wait never ends before the mark, e.g. 12.3 ms becomes 13.
            return (int)Math.Min(Math.Ceiling(remaining.TotalMilliseconds), int.MaxValue);
        }
    }
}
