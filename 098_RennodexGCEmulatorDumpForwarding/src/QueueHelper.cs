using System.Collections.Concurrent;

namespace Rennodex.GCEmulator.DumpForwarding
{
    /// <summary>
    /// Класс расширения библиотеки для упрощения проведения операций
    /// </summary>
    internal static class QueueHelper
    {
        /// <summary>
        /// Метод расширения очистки конкурентной очереди
        /// </summary>
        /// <typeparam name="T">Тип данных, хранимых в очереди</typeparam>
        /// <param name="queue">Очередь</param>
        public static void Clear<T>(this ConcurrentQueue<T> queue)
        {
            // Drains by repeated TryDequeue; items enqueued by another thread during the loop may
            // also be removed, and an empty queue returns at once.
            T item;
            while (queue.TryDequeue(out item)) ;
        }
    }
}
