/*
 * Checks a double against an inclusive range; NaN anywhere yields false.
 */
namespace Rennodex.Panel.Common.Primitives.Helpers
{
    public static class RangeHelper
    {
        public static bool IsInRange(this double value, double min, double max)
        {
            return value >= min && value <= max;
        }
    }
}
