using System.Collections.Generic;

namespace Rennodex.Msd.Communication.Helpers
{
    public static class Line
    {
        /// <summary>
        /// X where the line through (x1, y1) and (x2, y2) reaches y.
        /// </summary>
        public static double Y2X(double x1, double y1, double x2, double y2, double y)
        {
            return y2 == y1 ? x1 : x1 + (y - y1) * (x2 - x1) / (y2 - y1);
        }
    }

    public static class ListExtension
    {
        /// <summary>
        /// Index of the first largest value; -1 for an empty list.
        /// </summary>
        public static int IndexMax(this IList<double> values)
        {
            var index = -1;
            for (var i = 0; i < values.Count; i++)
            {
                if (index < 0 || values[i] > values[index]) index = i;
            }
            return index;
        }
    }
}

namespace Rennodex.Msd.Communication.Helpers
{
    public static class DoubleExtension
    {
        private const double Epsilon = 1e-12;

        public static bool IsFinite(this double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        public static bool IsZero(this double value)
        {
            return System.Math.Abs(value) < Epsilon;
        }

        /// <summary>
        /// Within min..max, both ends included.
        /// </summary>
        public static bool IsInRange(this double value, double min, double max)
        {
            return min <= value && value <= max;
        }

        /// <summary>
        /// Index of the first largest value; -1 for an empty list.
        /// </summary>
        public static int IndexOfMax(this IList<double> values)
        {
            return values.IndexMax();
        }

        /// <summary>
        /// Adds the values item by item, growing the list to their length.
        /// </summary>
        public static void SumEach(this List<double> sums, IList<double> values)
        {
            for (var i = 0; i < values.Count; i++)
            {
                if (i < sums.Count) sums[i] += values[i];
                else sums.Add(values[i]);
            }
        }

        public static IEnumerable<double> DivideEach(this IEnumerable<double> values, double divisor)
        {
            foreach (var value in values) yield return value / divisor;
        }
    }

    /// <summary>
    /// Polynomials as their coefficients from the constant term up.
    /// </summary>
    public static class Polynomial
    {
        public static double CalcValue(IList<double> coeffs, double x)
        {
            double result = 0;
            for (var i = coeffs.Count - 1; i >= 0; i--) result = result * x + coeffs[i];
            return result;
        }

        private static double CalcDerivative(IList<double> coeffs, double x)
        {
            double result = 0;
            for (var i = coeffs.Count - 1; i >= 1; i--) result = result * x + i * coeffs[i];
            return result;
        }

        /// <summary>
        /// The x where the polynomial reaches y, found by Newton's method from x0; NaN when it does not converge.
        /// </summary>
        public static double CalcInvValue(IList<double> coeffs, double y, double x0)
        {
            var x = x0;
            for (var i = 0; i < 100; i++)
            {
                var d = CalcDerivative(coeffs, x);
                if (d == 0 || double.IsNaN(d)) return double.NaN;
                var step = (CalcValue(coeffs, x) - y) / d;
                x -= step;
                if (System.Math.Abs(step) < 1e-12 * (1 + System.Math.Abs(x))) return x;
            }
            return double.NaN;
        }
    }
}
