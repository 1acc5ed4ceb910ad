using System;
using System.Diagnostics;
using System.Threading;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Blocking waits for a condition, polled on the calling thread.
    /// </summary>
    public static class WaitHelper
    {
        private const int PollPeriod = 10;

        /// <summary>
        /// Polls condition until it holds (true). With breakDelegate the wait has no time limit:
        /// condition is checked every timeout milliseconds and the wait gives up (false) as soon as
        /// breakDelegate holds. Without it the wait gives up once timeout milliseconds have passed.
        /// </summary>
        public static bool Wait(Func<bool> condition, int timeout, Func<bool> breakDelegate = null)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (breakDelegate != null)
                {
                    if (breakDelegate())
                    {
                        return false;
                    }
                    Thread.Sleep(timeout);
                }
                else
                {
                    if (watch.ElapsedMilliseconds >= timeout)
                    {
                        return false;
                    }
                    Thread.Sleep(PollPeriod);
                }
            }
            return true;
        }

        /// <summary>
        /// Waits the given number of minutes: true once they have passed, false as soon as
        /// isInterrupted holds.
        /// </summary>
        public static bool WaitForTime(double minutes, Func<bool> isInterrupted)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalMinutes < minutes)
            {
                if (isInterrupted())
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// Polls while condition holds, every period milliseconds and at most count times, calling
        /// onTick each round; stops early when breakDelegate holds. True when the condition cleared.
        /// </summary>
        public static bool WaitWhile(Func<bool> condition, int period, int count, Action onTick, Func<bool> breakDelegate)
        {
            for (int i = 0; i < count; i++)
            {
                if (!condition())
                {
                    return true;
                }
                if (breakDelegate != null && breakDelegate())
                {
                    return false;
                }
                onTick?.Invoke();
                Thread.Sleep(period);
            }
            return !condition();
        }
    }
}
