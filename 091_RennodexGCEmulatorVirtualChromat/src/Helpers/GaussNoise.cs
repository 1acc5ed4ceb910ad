/*
 * Produces roughly normal random noise by summing twelve uniform samples.
 */
using System;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    class GaussNoise
    {
        public double Range { get; set; }

        readonly Random _random = new Random();

        public GaussNoise(double range)
        {
            Range = range;
        }

        public double NextValue()
        {
            double value = 0;
            // The sum of 12 uniforms in [0,1) has mean 6 and variance 1. Subtracting 6 and
            // dividing by 6 gives a value in [-1,1), which is then scaled by Range.
            for (int i = 0; i < 12; i++)
            {
                value += _random.NextDouble();
            }
            return (value - 6.0) / 6.0 * Range;
        }
    }
}
