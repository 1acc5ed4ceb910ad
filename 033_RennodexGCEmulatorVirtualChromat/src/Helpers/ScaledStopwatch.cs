/*
 * Wraps a real Stopwatch and reports emulated time by multiplying real time by the emulator speed.
 * Speed changes are folded in lazily: when a read of Elapsed sees a new speed, the real time since
 * the last change is scaled by the old speed and a new segment begins. A speed change therefore
 * counts only from the first read after it. Every member locks one object.
 */
using System;
using System.Diagnostics;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    /// <summary>Секундомер эмуляции. Идёт в реальном времени, но возвращает эмулируемое:
    /// он обгоняет в EmulatorClock.Speed раз и меняет скорость на ходу</summary>
    public class ScaledStopwatch
    {
        private readonly Stopwatch _watch = new Stopwatch();

        private readonly object _sync = new object();

        /// <summary>Суммарная эмуляция, набранная с учётом смен скорости</summary>
        private TimeSpan _elapsed;

        /// <summary>Скорость текущего отрезка измерения</summary>
        private double _speed = EmulatorClock.Speed;

        public static ScaledStopwatch StartNew()
        {
            var watch = new ScaledStopwatch();
            watch.Start();
            return watch;
        }

        /// <summary>
        /// Start resumes without clearing the emulated time already gathered.
        /// </summary>
        public void Start()
        {
            lock (_sync)
            {
                _watch.Start();
            }
        }

        /// <summary>
        /// Reset stops the watch and clears everything, while Restart below clears everything and
        /// keeps running.
        /// </summary>
        public void Reset()
        {
            lock (_sync)
            {
                _watch.Reset();
                _elapsed = TimeSpan.Zero;
                _speed = EmulatorClock.Speed;
            }
        }

        public void Restart()
        {
            lock (_sync)
            {
                _elapsed = TimeSpan.Zero;
                _speed = EmulatorClock.Speed;
                _watch.Restart();
            }
        }

        /// <summary>Эмулируемое время: реальное, умноженное на скорость</summary>
        public TimeSpan Elapsed
        {
            get
            {
                lock (_sync)
                {
                    var speed = EmulatorClock.Speed;
                    if (speed != _speed)
                    {
                        // For example, 10 real seconds at speed 2 give 20. If the speed then
                        // becomes 4 and 5 more real seconds pass, the next read returns 20 + 20 =
                        // 40 seconds.
                        _elapsed += Scale(_watch.Elapsed, _speed);
                        // A stopped watch is reset rather than restarted, so it stays stopped.
                        if (_watch.IsRunning) _watch.Restart();
                        else _watch.Reset();
                        _speed = speed;
                    }
                    return _elapsed + Scale(_watch.Elapsed, _speed);
                }
            }
        }

        private static TimeSpan Scale(TimeSpan time, double speed)
        {
            // Fractional ticks are truncated.
            return TimeSpan.FromTicks((long) (time.Ticks * speed));
        }
    }
}
