/*
 * Holds one process-wide emulator speed behind a lock and converts emulated intervals into real
 * ones by dividing by that speed.
 */
using System;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    /// <summary>Ускорение эмулятора.
    /// Время анализа остаётся настоящим,
    /// меняется только сколько оно длится на самом деле</summary>
    public static class EmulatorClock
    {
        public const double MinSpeed = 0.25;

        public const double MaxSpeed = 16;

        public static double Speed
        {
            get
            {
                lock (Sync)
                {
                    return _speed;
                }
            }
            set
            {
                // NaN, zero or negative input resets the speed to 1; other values are clamped, so
                // 20 becomes 16 and 0.1 becomes 0.25.
                var speed = double.IsNaN(value) || value <= 0 ? 1 : Math.Max(MinSpeed, Math.Min(MaxSpeed, value));
                lock (Sync)
                {
                    _speed = speed;
                }
            }
        }

        /// <summary>Сколько займёт в реальности указанный интервал эмуляции</summary>
        public static TimeSpan ToReal(TimeSpan emulatorTime)
        {
            // At speed 4, ten seconds take 2.5 real seconds; positive intervals never shrink below
            // one tick, and zero or negative ones come back unchanged.
            return emulatorTime.Ticks <= 0
                ? emulatorTime
                : TimeSpan.FromTicks(Math.Max(1, (long) (emulatorTime.Ticks / Speed)));
        }

        private static readonly object Sync = new object();

        private static double _speed = 1;
    }
}
