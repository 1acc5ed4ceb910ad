using System;
using System.Collections.Generic;

namespace Rennodex.Auxiliary.Text
{
    /// <summary>
    /// Joins values taken from items into one line.
    /// </summary>
    public static class Formatter
    {
        /// <summary>
        /// The selected strings joined by separator; with distinct each value appears once.
        /// </summary>
        public static string Format<T>(IEnumerable<T> items, string separator, Func<T, string> selector, bool distinct)
        {
            var values = new List<string>();
            foreach (T item in items)
            {
                string value = selector(item);
                if (!distinct || !values.Contains(value)) values.Add(value);
            }
            return string.Join(separator, values);
        }
    }
}
