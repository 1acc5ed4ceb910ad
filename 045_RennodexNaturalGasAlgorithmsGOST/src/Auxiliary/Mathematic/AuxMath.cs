/*
 * Rounding helpers for analysis results. Round rounds midpoints away from zero. The other methods
 * first choose a number of decimal places, either by significant digits or by the Gost71 rule, and
 * then round or format the value to that many places.
 */
using System;
using System.Globalization;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Auxiliary.Mathematic 
{
    static class AuxMath
    {
	    /// <summary>
	    /// Returns x unless it is NaN, in which case y is returned.
	    /// </summary>
	    public static double SwapNaN( this double x, double y )
		{
			return !double.IsNaN( x ) ? x : y ;
		}

		/// <summary>
		/// Returns y whenever x is a number; a NaN x is returned unchanged.
		/// </summary>
		public static double SwapNoNaN( double x, double y )
		{
			return !double.IsNaN( x ) ? y : x ;
		}

        public static double Round(double number, int length)
        {
            return Math.Round(number, length, MidpointRounding.AwayFromZero);
        }

        public static string RoundStr(double number, int length)
        {
            // NaN prints as "-". Any other value becomes a fixed-point string with exactly length
            // decimals, formatted in the current culture.
            return !double.IsNaN( number ) ? Round( number, length ).ToString( "f" + length.ToString() ) : "-" ;
        }

        public static string SDRoundStr(double number, int length)
        {
            return RoundStr(number, SDRoundLen(number, length));
        }

        public static double SDRound(double number, int length)
        {
            return Round(number, SDRoundLen(number, length));
        }

        public static double SDRoundedCompare(double aval, double bval, int length)
        {
            // Both values are rounded to the places derived from bval, so the difference compares
            // them at the same precision.
            int k = SDRoundLen(bval, length); // Нельзя использовать минимальный len, потому что при измерениях годовой и часовой погрешностей от лен есть зависимость результатов
            return Round(aval, k) - Round(bval, k);
        }        

        public static double Gost71Round(double number)
        {
            return Round(number, Gost71RoundLen(number));
        }

        public static double Gost71RoundFint(double number)
        {
            return Round(number, Gost71RoundLenFint(number));
        }

        public static string Gost71RoundFintString(double number)
        {
            return RoundStr(number, Gost71RoundLenFint(number));
        }

        
        /// <summary>
        /// Finds the decimal places that leave length significant digits. For example, 0.0123 with
        /// length 3 gives p = 100, and the first i where 0.0123 &gt;= 100/10^i is 4, so the result
        /// is 0.0123. Zero gives 0 places; a value needing more than 11 places falls back to 8.
        /// </summary>
        public static int SDRoundLen(double number, int length)
        {
            number = Math.Abs(number);
            double p = Math.Pow(10, length - 1);
            for (int i = 0; i < 12; i++)
            {
                if (number == 0 || (number >= p / Math.Pow(10, i)))
                {
                    return i;
                }
            }
            return 8;
        }

        /// <summary>
        /// Returns the first i where number &gt;= 3/10^i: 0.5 gives 1 and 0.1 gives 2. Numbers of 3
        /// or more, and all negatives, give 0.
        /// </summary>
        public static int Gost71RoundLen(double number)
        {
            for (int i = 0; i < 8; i++)
            {
                if (number >= 3 / Math.Pow(10, i))
                {
                    return i;
                }
            }
            return 0;
        }


        /// <summary>
        /// Drops one place at a time while the string ends in 0, unless the digit before that 0 is
        /// 1 or 2. For example, 0.297 rounds to "0.30" and then "0.3" (1 place), while 0.1 stays
        /// "0.10". The loop needs the current culture's decimal separator to be present, so
        /// integers are left alone.
        /// </summary>
        public static int Gost71RoundLenFint(double number)
        {
            int l = Gost71RoundLen(number);
            string s = RoundStr(number, l);

            while(s.EndsWith("0") && l > 0 && s.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
		        && (s[s.Length-2] != '1') && (s[s.Length - 2] != '2'))
            {
                --l;
                s = RoundStr(number, l);
            }
            return l;
        }
    }
}
