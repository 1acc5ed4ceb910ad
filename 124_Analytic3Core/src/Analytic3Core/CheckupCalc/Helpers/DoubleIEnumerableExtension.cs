/*
 * Computes the minimum and maximum of a sequence of doubles in one pass, after an emptiness check.
 */
using System.Collections.Generic;
using System.Linq;

namespace Analytic3Core.CheckupCalc.Helpers
{
    static public class DoubleIEnumerableExtension
    {
        public static void MinMax(this IEnumerable<double> source, out double min, out double max)
        {
            // Empty input yields NaN for both; otherwise {3, -1, 7} gives min -1 and max 7. The
            // sequence is enumerated twice.
            if (!source.Any())
            {
                min = double.NaN;
                max = double.NaN;
                return;
            }
            min = double.MaxValue;
            max = double.MinValue;
            double currentItem;
            foreach (var item in source)
            {
                currentItem = item;
                if (min > currentItem)
                {
                    min = currentItem;
                }
                if (max < currentItem)
                {
                    max = currentItem;
                }
            }
        }
    }
}
