using System;
using System.Collections.Generic;

namespace Rennodex.Auxiliary.Collections
{
    /// <summary>
    /// Folds over sequences and get-or-add on dictionaries.
    /// </summary>
    public static class AuxCont
    {
        public static double Summ(this IEnumerable<double> enumerable)
        {
            double result = 0;
            foreach (double e in enumerable) result += e;
            return result;
        }

        public static double Summ<T>(this IEnumerable<T> enumerable, Converter<T, double> converter)
        {
            double result = 0;
            foreach (T e in enumerable) result += converter(e);
            return result;
        }

        /// <summary>
        /// Double.MaxValue for an empty sequence.
        /// </summary>
        public static double Minimum(this IEnumerable<double> enumerable)
        {
            double result = double.MaxValue;
            foreach (double e in enumerable) result = Math.Min(result, e);
            return result;
        }

        /// <summary>
        /// Double.MinValue for an empty sequence.
        /// </summary>
        public static double Maximum(this IEnumerable<double> enumerable)
        {
            double result = double.MinValue;
            foreach (double e in enumerable) result = Math.Max(result, e);
            return result;
        }

        /// <summary>
        /// The value under key; a missing one is made by initnew and stored first.
        /// </summary>
        public static TValue Provide<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> initnew)
        {
            TValue value;
            if (!dictionary.TryGetValue(key, out value))
                dictionary.Add(key, value = initnew(key));
            return value;
        }
    }
}
