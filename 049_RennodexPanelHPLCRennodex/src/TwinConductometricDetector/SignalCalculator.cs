/*
 * Converts a signed ADC reading into a scaled signal for the selected range.
 */
using System;

namespace Rennodex.Panel.HPLC.Rennodex.TwinConductometricDetector
{
    internal static class SignalCalculator
    {
        private const int AdcPerRange = 30000;

        private static readonly double[] Ranges =
            {
                0.05, 0.1, 0.2, 0.5, 1, 2, 5, 10, 20, 50, 100,
                200, 500, 1000, 2000, 5000, 10000
            };

        /// <summary>
        /// Range indices past the table are clamped to the last entry. For example, range 3 gives
        /// 0.5 * 15000 / 30000 = 0.25, and range 20 uses 10000.
        /// </summary>
        public static double Calc(int range, short adc)
        {
            range = Math.Min(range, Ranges.Length - 1);
            return Ranges[range] * adc / AdcPerRange;
        }
    }
}
