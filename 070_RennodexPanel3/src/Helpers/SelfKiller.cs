using System;
using System.Threading;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel3.Helpers
{
    /// <summary>
    /// Watchdog of a profile process: when no client has connected to it within
    /// <see cref="Timeout"/> after the profile was started, the process closes itself the way an
    /// idle panel does (<see cref="CloseAppHelper"/>). A client connecting cancels it.
    /// </summary>
    public static class SelfKiller
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromMinutes(1);

        private static Timer _timer;

        public static void Start()
        {
            Cancel();
            _timer = new Timer(_ =>
            {
                EventsLogger.Info(nameof(SelfKiller), $"За {Timeout} к профилю никто не подключился.");
                CloseAppHelper.Close(() => false);
            }, null, Timeout, System.Threading.Timeout.InfiniteTimeSpan);
        }

        public static void Cancel()
        {
            Interlocked.Exchange(ref _timer, null)?.Dispose();
        }
    }
}
