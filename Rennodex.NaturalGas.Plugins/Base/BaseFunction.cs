using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Rennodex.IO.ProjectAccess;

namespace Rennodex.NaturalGas.Plugins.Base
{
    /// <summary>
    /// Significant digits of the coefficients in BaseFunction.FunctionToString.
    /// </summary>
    public static class FunctionToStr
    {
        public static int CountDigit = 6;
    }

    /// <summary>
    /// Calibration-function helpers: least-squares line, equality to digits, text of a function,
    /// carbon count of a formula.
    /// </summary>
    public static class BaseFunction
    {
        /// <summary>
        /// Least-squares line through (x, y): PointD(slope, intercept).
        /// </summary>
        public static PointD CalcLinear(IList<double> x, IList<double> y)
        {
            int n = x.Count;
            double sx = 0, sy = 0, sxx = 0, sxy = 0;
            for (int i = 0; i < n; i++)
            {
                sx += x[i];
                sy += y[i];
                sxx += x[i] * x[i];
                sxy += x[i] * y[i];
            }
            double k = (n * sxy - sx * sy) / (n * sxx - sx * sx);
            return new PointD(k, (sy - k * sx) / n);
        }

        /// <summary>
        /// Least-squares line through the values against their indexes.
        /// </summary>
        public static PointD CalcLinear(IList<double> y)
        {
            var x = new List<double>();
            for (int i = 0; i < y.Count; i++) x.Add(i);
            return CalcLinear(x, y);
        }

        /// <summary>
        /// Equal when rounded to digits decimals.
        /// </summary>
        public static bool Same(double a, double b, int digits)
        {
            return Math.Round(a, digits, MidpointRounding.AwayFromZero) == Math.Round(b, digits, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The calibration function with its coefficients (factors[0] free term, factors[1] first
        /// order, factors[2] second order), C the amount and R the response.
        /// </summary>
        public static string FunctionToString(TypeFunction function, double[] factors)
        {
            Func<int, string> f = i => factors != null && i < factors.Length ? factors[i].ToString("G" + FunctionToStr.CountDigit, CultureInfo.InvariantCulture) : "NaN";
            switch (function)
            {
                case TypeFunction.Function_LinearThroughZero:
                case TypeFunction.SD:
                    return string.Format("C = {0}·R", f(1));
                case TypeFunction.Power:
                    return string.Format("lg C = {0} + {1}·lg R", f(0), f(1));
                case TypeFunction.Function_SecondOrderPolynomial:
                    return string.Format("C = {0} + {1}·R + {2}·R²", f(0), f(1), f(2));
                default:
                    return string.Format("C = {0} + {1}·R", f(0), f(1));
            }
        }

        public static string FunctionToString(int function, double[] factors)
        {
            return FunctionToString((TypeFunction)function, factors);
        }

        /// <summary>
        /// Number of carbon atoms in a formula such as C3H8 (0 without carbon).
        /// </summary>
        public static uint GetCountC(string formula)
        {
            uint count = 0;
            if (formula == null) return 0;
            foreach (Match m in Regex.Matches(formula, "C(?![a-z])([0-9]*)"))
                count += m.Groups[1].Value.Length > 0 ? uint.Parse(m.Groups[1].Value) : 1;
            return count;
        }
    }
}
