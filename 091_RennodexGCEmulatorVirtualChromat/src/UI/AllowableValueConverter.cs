/*
 * Converts between a collection of integers and its comma-separated text for a WPF binding. For
 * example, the list 1, 2, 3 shows as "1,2,3" and edits back to the same list.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

#endregion

namespace Rennodex.GCEmulator.VirtualChromatograph.UI
{
    public class AllowableValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var xs = value as IEnumerable;

            if (xs == null)
                return null;

            // Items that aren't boxed ints are dropped, so a collection of strings yields an empty
            // string.
            IEnumerable<int> ys = xs.OfType<int>();
            return string.Join(",", ys);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {

            try
            {
                var s = value as string;
                if (s == null)
                    return Binding.DoNothing;
                var xs = s.Split(',');
                // Any part that doesn't parse, such as an empty input or "1,a", throws into the
                // catch and returns Binding.DoNothing, which leaves the source value unchanged.
                return xs.Select(i => System.Convert.ToInt32(i)).ToList();
            }
            catch
            {
            }
            return Binding.DoNothing;
        }
    }
}
