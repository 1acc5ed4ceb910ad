using System;

namespace Rennodex.Panel.Common.Helpers
{
    public static class RangeHelper
    {
        /// <summary>
        /// The value brought into [min, max].
        /// </summary>
        public static T ToRange<T>(this T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
                return min;
            return value.CompareTo(max) > 0 ? max : value;
        }
    }
}
