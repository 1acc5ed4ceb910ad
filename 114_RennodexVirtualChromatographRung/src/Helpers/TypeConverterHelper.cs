/*
 * Small extension helpers that clamp an int and convert strings with Convert.
 */
namespace Rennodex.VirtualChromatograph.Runge.Helpers
{
    internal static class Range
    {
        public static int ToRange(this int value, int min, int max)
        {
            // Example: 15.ToRange(0, 10) gives 10, and -3 gives 0.
            return System.Math.Max(System.Math.Min(max, value), min);
        }
    }

    internal static class ValueConverter
    {
        public static int ToInt(this string source)
        {
            return System.Convert.ToInt32(source);
        }

        public static double ToDouble(this string source)
        {
            return System.Convert.ToDouble(source);
        }
    }
}
