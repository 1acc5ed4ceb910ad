using System;
using System.Collections.Generic;

namespace Rennodex.Panel.MelsaNia.Helpers
{
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action on every item; an item that throws is handed to onError and the rest still
        /// run.
        /// </summary>
        public static void ProcessAll<T>(this IEnumerable<T> items, Action<T> action, Action<Exception> onError)
        {
            foreach (var item in items)
            {
                try
                {
                    action(item);
                }
                catch (Exception e)
                {
                    onError(e);
                }
            }
        }
    }
}
