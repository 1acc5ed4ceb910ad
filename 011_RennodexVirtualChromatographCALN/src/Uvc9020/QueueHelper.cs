/*
 * Adds an all-or-nothing batch dequeue and a bulk enqueue as extensions on Queue<T>.
 */
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.VirtualChromatograph.CALNOREN.Uvc9020
{
    internal static class QueueHelper
    {
        public static T[] Take<T>(this Queue<T> queue, int count)
        {
            // When fewer than count items are queued, nothing is dequeued and an empty array is
            // returned, so a partial batch stays in the queue.
            if (queue.Count < count)
                return new T[] {};
          
            var result = new T[count];

            for (var i = 0; i < count; i++)
                result[i] = queue.Dequeue();

            return result;
        }

        public static Queue<T> Put<T>(this Queue<T> queue, IEnumerable<T> source)
        {
            foreach (var t in source)
            {
                queue.Enqueue(t);
            }

            // Returns the same queue so calls can be chained.
            return queue;
        }
    }
}
