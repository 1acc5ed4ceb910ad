/*
 * Null tests on any object, and clamping of a double.
 */
namespace Rennodex.Analytic31.CommonClasses
{
    public static partial class Common
    {
        /// <summary>
        /// ReferenceEquals bypasses any overloaded == operator, and as an extension this can be
        /// called on a null reference.
        /// </summary>
        public static bool IsNull(this object value)
        {
            return ReferenceEquals(value, null);
        }

        public static bool IsNotNull(this object value)
        {
            return !ReferenceEquals(value, null);
        }

        /// <summary>The value limited to min..max.</summary>
        public static double MakeInRange(this double value, double min, double max)
        {
            return value < min ? min : value > max ? max : value;
        }
    }
}
