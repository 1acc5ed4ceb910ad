using System;
using System.Collections.Generic;

namespace Rennodex.Auxiliary.Text
{
    /// <summary>
    /// Lists kept in one string with a separator.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// The non-empty, trimmed elements of text split by separator (none for null).
        /// </summary>
        public static string[] ToElements(string text, string separator)
        {
            var result = new List<string>();
            if (text != null)
                foreach (string e in text.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries))
                    if (e.Trim().Length > 0) result.Add(e.Trim());
            return result.ToArray();
        }

        /// <summary>
        /// The items joined by separator, each as selector gives it (ToString when null).
        /// </summary>
        public static string ToString<T>(IEnumerable<T> items, Func<T, string> selector, string separator)
        {
            var values = new List<string>();
            foreach (T item in items)
                values.Add(selector != null ? selector(item) : Convert.ToString(item));
            return string.Join(separator, values);
        }
    }
}
