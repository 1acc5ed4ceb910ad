/*
 * Produces roughly normal random noise that stays within plus or minus Range.
 */
using System;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    internal class GaussNoise
    {
        private readonly Random _random = new Random();

        public double Range { get; set; }

        public GaussNoise(double range)
        {
            Range = range;
        }

        public double NextValue()
        {
            double result = 0;
            // Twelve uniform draws sum to mean 6 and variance 1, so subtracting 6 and dividing by
            // 6 bounds the result to ±1, with standard deviation 1/6.
            for (int i = 0; i < 12; i++)
                result += _random.NextDouble();
            result -= 6;
            result /= 6;
            return result * Range;
        }
    }
}
