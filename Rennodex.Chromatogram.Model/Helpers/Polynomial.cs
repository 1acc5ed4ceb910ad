using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Chromatogram.Model.Helpers
{
    /// <summary>Least-squares polynomial calibration y = c0 + c1·x + ... through the calibration points.</summary>
    public static class Polynomial
    {
        /// <summary>
        /// Coefficients c0..c(degree) (ascending powers). With throughZero c0 is 0 and the rest are
        /// fitted without a free term. Fewer points than unknowns gives NaN coefficients.
        /// </summary>
        public static double[] CalcCoeffs(IEnumerable<CalPoint> points, PeakWeight weight, int degree, bool throughZero)
        {
            var list = points.ToList();
            var first = throughZero ? 1 : 0;
            var n = degree + 1 - first;
            var coeffs = new double[degree + 1];
            if (list.Count < n || n <= 0)
            {
                for (var i = first; i <= degree; i++) coeffs[i] = double.NaN;
                return coeffs;
            }
            // Normal equations: sum(x^(i+j)) * c_j = sum(y * x^i), i, j over the fitted powers.
            var a = new double[n, n + 1];
            foreach (var p in list)
            {
                for (var i = 0; i < n; i++)
                {
                    var xi = Math.Pow(p.X, i + first);
                    for (var j = 0; j < n; j++) a[i, j] += xi * Math.Pow(p.X, j + first);
                    a[i, n] += xi * p.Y;
                }
            }
            var solution = Solve(a, n);
            for (var i = 0; i < n; i++) coeffs[i + first] = solution[i];
            return coeffs;
        }

        /// <summary>Coefficient of determination R² of the fit over the points.</summary>
        public static double Determination(IEnumerable<CalPoint> points, IEnumerable<double> coeffs)
        {
            var list = points.ToList();
            if (list.Count == 0) return 0;
            var c = coeffs.ToArray();
            var avgY = list.Average(p => p.Y);
            var all = list.Sum(p => Math.Pow(p.Y - avgY, 2));
            var residual = list.Sum(p => Math.Pow(p.Y - c.Select((k, i) => k * Math.Pow(p.X, i)).Sum(), 2));
            return 1 - residual / all;
        }

        private static double[] Solve(double[,] a, int n)
        {
            for (var col = 0; col < n; col++)
            {
                var pivot = col;
                for (var row = col + 1; row < n; row++)
                    if (Math.Abs(a[row, col]) > Math.Abs(a[pivot, col])) pivot = row;
                for (var k = 0; k <= n; k++)
                {
                    var t = a[col, k];
                    a[col, k] = a[pivot, k];
                    a[pivot, k] = t;
                }
                for (var row = 0; row < n; row++)
                {
                    if (row == col) continue;
                    var f = a[row, col] / a[col, col];
                    for (var k = col; k <= n; k++) a[row, k] -= f * a[col, k];
                }
            }
            var x = new double[n];
            for (var i = 0; i < n; i++) x[i] = a[i, n] / a[i, i];
            return x;
        }
    }
}
