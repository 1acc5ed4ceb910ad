/*
 * Runs an action once after dueTime milliseconds on a timer callback, logging any exception it
 * throws.
 */
using Rennodex.Converter.Logger;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Rennodex.Panel.Common.Helpers
{
    public static class DelayHelper
    {
        public static void Run(int dueTime, Action action)
        {
            // The timer starts stopped and is stored in holder before Change arms it, so the
            // callback can dispose its own timer.
            var holder = new Timer[1];
            var timer = new Timer(state =>
            {
                lock (Pending) { Pending.Remove(holder[0]); }
                holder[0].Dispose();
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(nameof(DelayHelper), ex, nameof(Run));
                }
            }, null, Timeout.Infinite, Timeout.Infinite);

            holder[0] = timer;
            // Pending keeps each timer referenced until it fires, so it cannot be collected early.
            lock (Pending) { Pending.Add(timer); }
            timer.Change(dueTime, Timeout.Infinite);
        }

        private static readonly HashSet<Timer> Pending = new HashSet<Timer>();
    }
}
