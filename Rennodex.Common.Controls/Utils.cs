using System;
using System.Globalization;

namespace Rennodex.Controls.Common
{
    public static class Utils
    {
        /// <summary>The value kept within min..max.</summary>
        public static T MakeInRange<T>(T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0) return min;
            if (value.CompareTo(max) > 0) return max;
            return value;
        }

        /// <summary>The number in the text (invariant culture); defValue when there is none.</summary>
        public static double ToDouble(string value, double defValue)
        {
            double result;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defValue;
        }

        /// <summary>The whole number in the text; defValue when there is none.</summary>
        public static int ToInt(string value, int defValue)
        {
            int result;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defValue;
        }
    }
}
