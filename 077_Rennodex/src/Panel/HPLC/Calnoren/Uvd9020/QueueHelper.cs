/*
 * Adds batch dequeue and batch enqueue extensions for Queue<T>.
 */
using System.Collections.Generic;

namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020
{
    internal static class QueueHelper
    {
        public static T[] Take<T>(this Queue<T> queue, int count)
        {
            // All or nothing: with too few items, nothing is dequeued and an empty array comes
            // back.
            if (queue.Count < count)
            {
                return new T[0];
            }
            var buf = new T[count];
            for (int idx = 0; idx < count; idx++)
            {
                buf[idx] = queue.Dequeue();
            }
            return buf;
        }

        public static Queue<T> Put<T>(this Queue<T> queue, IEnumerable<T> source)
        {
            foreach (T item in source)
            {
                queue.Enqueue(item);
            }
            // Returns the same queue so calls can be chained.
            return queue;
        }
    }
}
