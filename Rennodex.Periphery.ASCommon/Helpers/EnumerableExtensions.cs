namespace Rennodex.Periphery.ASCommon.Helpers
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action on every item at once and returns the items, so the call can be
        /// returned or chained.
        /// </summary>
        public static IEnumerable<T> ProcessAll<T>(this IEnumerable<T> items, Action<T> action)
        {
            var list = items.ToList();
            foreach (var item in list)
            {
                action(item);
            }

            return list;
        }
    }
}
