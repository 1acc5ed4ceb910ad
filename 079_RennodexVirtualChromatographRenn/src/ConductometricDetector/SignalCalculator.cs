/*
 * Scales a raw ADC count by a full-scale value picked by range index, clamped to the last table
 * entry.
 */
using System;

namespace Rennodex.VirtualChromatograph.Rennodex.ConductometricDetector
{
	internal static class SignalCalculator
	{
		private static readonly Double[] Ranges = { 0.05, 0.1, 0.2, 0.5, 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000 };
		private const int AdcPerRange = 30000;

		public static double Calc(int range, short adc)
		{
			range = Math.Min(range, Ranges.Length - 1);
			// Range 4, ADC 15000: 1 * 15000 / 30000 = 0.5.
			return Ranges[range] * adc / AdcPerRange;
		}
	}
}
