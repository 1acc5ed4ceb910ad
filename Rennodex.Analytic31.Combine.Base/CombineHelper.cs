using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;

namespace Rennodex.Analytic31.Combine.Base
{
    public static class CombineHelper
    {
        /// <summary>Average of the nonzero values; 0 when there are none.</summary>
        public static double AverageNonZero<T>(IEnumerable<T> items, Func<T, double> selector)
        {
            var values = items.Select(selector).Where(v => !v.IsZero()).ToArray();
            return values.Length == 0 ? 0 : values.Average();
        }

        /// <summary>
        /// Average of the values; of the nonzero ones only when isNonZeroOnly (0 when there are none).
        /// </summary>
        public static double AverageBySettings<T>(IEnumerable<T> items, bool isNonZeroOnly, Func<T, double> selector)
        {
            if (isNonZeroOnly) return AverageNonZero(items, selector);
            var values = items.Select(selector).ToArray();
            return values.Length == 0 ? 0 : values.Average();
        }

        /// <summary>The report's verdict text for an acceptability check.</summary>
        public static string GetAcceptability(bool isAcceptable)
        {
            return isAcceptable ? Properties.Resources.CommonAcceptable : Properties.Resources.CommonUnacceptable;
        }

        public static void AddOrSet(Extras extras, string key, object value)
        {
            extras.AddOrSet(key, value);
        }

        public static bool IsExtraExist(Extras extras, string key)
        {
            return extras.IsExtraExist(key);
        }
    }
}
