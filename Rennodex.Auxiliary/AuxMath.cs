using System;
using System.Globalization;

namespace Rennodex.Auxiliary.Mathematic
{
    /// <summary>
    /// Rounding helpers of the natural-gas calculations (significant digits, GOST 31371.7 rounding).
    /// </summary>
    public static class AuxMath
    {
        /// <summary>
        /// Set by a calculation that formats its numbers with a decimal point.
        /// </summary>
        public static bool IsPoint { get; set; }

        /// <summary>
        /// y when x is a number; a NaN x stays NaN.
        /// </summary>
        public static double SwapNoNaN(double x, double y)
        {
            return !double.IsNaN(x) ? y : x;
        }

        /// <summary>
        /// Halves round away from zero.
        /// </summary>
        public static double Round(double number, int length)
        {
            return Math.Round(number, length, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Decimals needed to show length significant digits of number (0 for zero).
        /// </summary>
        public static int SDRoundLen(double number, int length)
        {
            number = Math.Abs(number);
            double p = Math.Pow(10, length - 1);
            for (int i = 0; i < 12; i++)
            {
                if (number == 0 || number >= p / Math.Pow(10, i))
                    return i;
            }
            return 8;
        }

        /// <summary>
        /// GOST 31371.7 rounding length of an uncertainty: the first decimal at which it reaches 3·10^-i,
        /// less trailing zeros not preceded by 1 or 2.
        /// </summary>
        public static int Gost71RoundLenFint(double number)
        {
            int l = 0;
            for (int i = 0; i < 8; i++)
            {
                if (number >= 3 / Math.Pow(10, i)) { l = i; break; }
            }
            string s = Round(number, l).ToString("f" + l);
            while (s.EndsWith("0") && l > 0 && s.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
                && s[s.Length - 2] != '1' && s[s.Length - 2] != '2')
            {
                --l;
                s = Round(number, l).ToString("f" + l);
            }
            return l;
        }
    }
}
