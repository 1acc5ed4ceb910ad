/*
 * Provides the MSD log writer, created on first use, with settings for log naming, how many days
 * of logs to keep, and which readable frame ids stay out of the log. At process exit, old logs are
 * swept only if the writer was ever created.
 */
using Rennodex.Logger;
using Rennodex.Msd.Communication.Frames;
using System;
using System.Collections.Generic;

using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;

namespace Rennodex.Msd.Communication
{
    public static class Log
    {
        private const string Source = "MSD";
        /// <summary>
        /// Suffix is read when the writer is first created, so it has to be set before Default is
        /// first used.
        /// </summary>
        private static readonly Lazy<ILogWriter> LazyLog = new Lazy<ILogWriter>(() => LogManager.GetLogWriter(Source, Log.Suffix));

        public static string Suffix { get; set; }
        public static int DaysToKeep { get; set; }
        public static List<byte> ExcludedReadableFrameIds { get; private set; }

        internal static ILogWriter Default
        {
            get { return LazyLog.Value; }
        }

        static Log()
        {
            DaysToKeep = 30;

            // Ids 3, 16 and 6 are excluded unless the command line has the key log_all_msd_frames.
            ExcludedReadableFrameIds = new List<byte>(CommandLineParser.HasKey("log_all_msd_frames") ? new byte[0] : new byte[] { 3, 16, 6 });

            AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
            {
                // DaysToKeep is read at exit, so a change made any time before then applies.
                if (LazyLog.IsValueCreated)
                {
                    LogManager.Sweep(Source, false, DaysToKeep);
                }
            };
        }
    }
}
