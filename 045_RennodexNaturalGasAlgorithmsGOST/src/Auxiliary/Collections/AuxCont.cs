//=====================================================================================================================

using System;
using System.Collections.Generic;

//=====================================================================================================================

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Auxiliary.Collections
{
    /// <summary>
    /// Provides folding helpers over sequences. Sum, minimum, maximum and count are each written as
    /// a Compute call, which carries an accumulator through every element starting from a seed
    /// chosen for that operation. Split groups items into lists under keys taken from each item.
    /// Provide returns a dictionary entry and creates and stores it on first access.
    /// </summary>
    internal static class AuxCont
    {
        /// <summary>
        /// The type parameters are in the reverse order from System.Func: the result type comes
        /// first, then the argument type.
        /// </summary>
        public delegate TResult Func<TResult, TArg>(TArg obj);
        /// <summary>
        /// Receives the running accumulator and the current element, and returns the new
        /// accumulator.
        /// </summary>
        public delegate TResult FuncX<TResult, TArg>(TResult result, TArg obj);

        //=======================================================================================

        public static Double Summ(IEnumerable<Double> enumerable)
        {
            return Compute(enumerable, (result, element) => result + element, 0.0);
        }
        public static Double Summ<T>(IEnumerable<T> enumerable, Func<Double, T> converter)
        {
            return Compute(enumerable, (result, element) => result + converter(element), 0.0);
        }

        public static Double Minimum(IEnumerable<Double> enumerable)
        {
            // An empty sequence returns the seed Double.MaxValue. Math.Min returns NaN if either
            // input is NaN, so one NaN element makes the whole result NaN.
            return Compute(enumerable, (r, e) => Math.Min(r, e), Double.MaxValue);
        }
        public static Double Minimum<T>(IEnumerable<T> enumerable, Func<Double, T> converter)
        {
            return Compute(enumerable, (r, e) => Math.Min(r, converter(e)), Double.MaxValue);
        }

        public static Double Maximum(IEnumerable<Double> enumerable)
        {
            // Double.MinValue is the most negative double, so an empty sequence returns that
            // value, not zero.
            return Compute(enumerable, (r, e) => Math.Max(r, e), Double.MinValue);
        }
        public static Double Maximum<T>(IEnumerable<T> enumerable, Func<Double, T> converter)
        {
            return Compute(enumerable, (r, e) => Math.Max(r, converter(e)), Double.MinValue);
        }

        public static Int32 Length<T>(IEnumerable<T> enumerable)
        {
            // The prefix increment returns the updated count, which becomes the new accumulator.
            return Compute(enumerable, (result, element) => ++result, 0);
        }

        //=======================================================================================

        public static T Compute<T, E>(IEnumerable<E> enumerable, FuncX<T, E> function)
        {
            // The seed is default(T): 0 for numeric types and null for reference types.
            return Compute(enumerable, function, default(T));
        }
        /// <summary>
        /// The caller's seed is reused as the running accumulator. An empty sequence returns it
        /// unchanged.
        /// </summary>
        public static T Compute<T, E>(this IEnumerable<E> enumerable, FuncX<T, E> function, T result)
        {
            foreach (E element in enumerable) result = function(result, element);
            return result;
        }

        public static Dictionary<TKey, List<TValue>> Split<TKey, TValue, TItem>(
            IEnumerable<TItem> enumerable, Func<TKey, TItem> keyfunc, Func<TValue, TItem> valuefunc)
        {
            Dictionary<TKey, List<TValue>> result = new Dictionary<TKey, List<TValue>>();
            List<TValue> list;
            TKey key;

            foreach (TItem item in enumerable)
            {
                key = keyfunc(item);
                // The first time a key appears, a new list is created for it. Values keep the
                // order in which they were enumerated. A null key throws inside Dictionary.
                if (!result.TryGetValue(key, out list))
                    result.Add(key, list = new List<TValue>());
                list.Add(valuefunc(item));
            }
            return result;
        }

        public static TValue Provide<TKey, TValue>(
            IDictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
        {
            // The factory ignores the key and builds a fresh TValue with its parameterless
            // constructor.
            return Provide(dictionary, key, new Func<TValue, TKey>(k => new TValue()));
        }

        public static TValue Provide<TKey, TValue>(
            IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue, TKey> initnew)
        {
            TValue value;

            // initnew runs only when the key is missing, so an existing entry is never replaced.
            if (!dictionary.TryGetValue(key, out value))
                dictionary.Add(key, value = initnew(key));
            return value;
        }
    }
}

//=====================================================================================================================
