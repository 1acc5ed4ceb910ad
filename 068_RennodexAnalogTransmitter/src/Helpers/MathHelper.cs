/*
 * Clamps a comparable value into [min, max]; for example, 12.ToRange(0, 10) gives 10 and -3 gives
 * 0.
 */
using System;
// ReSharper disable UnusedMember.Global

namespace Rennodex.AnalogTransmitter.Helpers
{
    public static class MathHelper
    {
        public static T ToRange<T>(this T source, T min, T max) where T : IComparable
        {
            return source.CompareTo(min) < 0 ? min : source.CompareTo(max) > 0 ? max : source;
        }
    }
}
