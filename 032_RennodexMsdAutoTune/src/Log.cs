using System;
using Rennodex.Logger;

namespace Rennodex.Msd.AutoTune
{
    internal static class Log
    {
        private const string Source = "MSD AutoTune";
        private static readonly Lazy<ILogWriter> LazyLog = new Lazy<ILogWriter>(() =>
        {
            return LogManager.GetLogWriter(Source, Communication.Log.Suffix);
        });
        public static ILogWriter Instance => LazyLog.Value;

        static Log()
        {
            // Old logs are swept on exit only if the log was used during this process.
            AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
            {
                if (LazyLog.IsValueCreated)
                {
                    LogManager.Sweep(Source, false, Communication.Log.DaysToKeep);
                }
            };
        }
    }
}
