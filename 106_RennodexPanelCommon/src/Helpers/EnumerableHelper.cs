using System;
using System.Collections.Generic;

namespace Rennodex.Panel.Common.Helpers
{
    public static class EnumerableHelper
    {
        /// <summary>
        /// Runs the action on every item. With an error handler, an item that throws is handed to
        /// it and the rest still run; without one the exception ends the loop.
        /// </summary>
        public static void ProcessAll<T>(this IEnumerable<T> items, Action<T> action, Action<T, Exception> onError = null)
        {
            foreach (var item in items)
            {
                if (onError == null)
                {
                    action(item);
                    continue;
                }
                try
                {
                    action(item);
                }
                catch (Exception e)
                {
                    onError(item, e);
                }
            }
        }
    }
}
