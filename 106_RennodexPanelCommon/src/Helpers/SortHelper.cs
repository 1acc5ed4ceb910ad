using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Rennodex.Panel.Common.Helpers
{
    public static class SortHelper
    {
        /// <summary>
        /// Sorts the collection in place with Move, so bound views get move notifications instead
        /// of a reset.
        /// </summary>
        public static void SortInPlace<T>(this ObservableCollection<T> collection, Func<T, Object> keySelector)
        {
            var sorted = collection.ToList();

            sorted.Sort((a, b) =>
            {
                var ka = keySelector(a);
                var kb = keySelector(b);
                // Keys are compared through IComparable. Keys of mixed types that cannot be
                // compared with each other throw an exception.
                return Comparer<Object>.Default.Compare(ka, kb);
            });

            // Переставляем элементы, чтобы порядок совпадал с отсортированным списком
            for (var i = 0; i < sorted.Count; i++)
            {
                // The search starts at index i, so with duplicates the item already placed
                // at an earlier index is not moved again.
                var currentIndex = -1;
                for (var j = i; j < collection.Count; j++)
                {
                    if (EqualityComparer<T>.Default.Equals(collection[j], sorted[i]))
                    {
                        currentIndex = j;
                        break;
                    }
                }
                if (currentIndex != i && currentIndex != -1)
                    collection.Move(currentIndex, i);
            }
        }
    }
}
