/*
 * Extension methods compare doubles within an absolute tolerance, 1e-10 by default; a NaN is never
 * equal or zero, except in IsZeroOrNan.
 */
using System;

namespace Rennodex.Analytic31.Combine.Base
{
    public static class NumericExtension
    {
        public const double Epsilon = 1e-10;

        public static bool IsEqual(this double a, double b, double epsilon = Epsilon)
        {
            // The tolerance is absolute, so 1e6 and 1e6 + 1e-11 count as equal.
            return Math.Abs(a - b) <= epsilon;
        }

        public static bool IsZeroOrNan(this double a, double epsilon = Epsilon)
        {
            return double.IsNaN(a) || a.IsZero(epsilon);
        }

        public static bool IsZero(this double a, double epsilon = Epsilon)
        {
            return Math.Abs(a) <= epsilon;
        }
    }
}
