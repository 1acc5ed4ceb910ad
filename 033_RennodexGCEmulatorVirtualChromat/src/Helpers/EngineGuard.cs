using System;
using System.Collections.Generic;
using Rennodex.Converter.Logger;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    /// <summary>Единая точка защиты драйверов эмулятора</summary>
    public static class EngineGuard
    {
        public static event Action<string, Exception> Failed;

        /// <summary>Записать ошибку в журнал и сообщить подписчикам.
        /// Одинаковая ошибка от того же источника повторно записывается не чаще раза в RepeatInterval</summary>
        public static void Report(object source, Exception e, string id)
        {
            // source may be a string name. Otherwise its type name is used, and a null source
            // throws here.
            var name = source as string ?? source.GetType().Name;
            var key = name + "|" + e.GetType().Name + "|" + e.Message;
            lock (Reported)
            {
                var now = DateTime.UtcNow;
                if (Reported.TryGetValue(key, out var last) && (now - last).TotalMilliseconds < RepeatInterval) return;
                // The whole table is cleared at 200 keys, so after that, repeats may be logged
                // again early.
                if (Reported.Count >= MaxReported) Reported.Clear();
                Reported[key] = now;
            }
            // Logging and notification run outside the lock.
            EventsLogger.Error(name, e, id);
            try
            {
                // Subscriber exceptions are swallowed so reporting never throws back into the
                // driver.
                Failed?.Invoke(name, e);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Выполнить действие, передав возникшее исключение в <seealso cref="Report"/>
        /// </summary>
        /// <param name="source">Источник ошибки</param>
        /// <param name="id">Идентификатор записи в журнале</param>
        /// <param name="action">Выполняемое действие</param>
        public static void Run(object source, string id, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Report(source, e, id);
            }
        }

        /// <summary>Интервал подавления повторов, мс</summary>
        private const int RepeatInterval = 10000;

        private const int MaxReported = 200;

        private static readonly Dictionary<string, DateTime> Reported = new Dictionary<string, DateTime>();
    }
}
