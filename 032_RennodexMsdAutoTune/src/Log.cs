/*
 * Gives the AutoTune code one shared log writer, which is created only on first use, under a fixed
 * source name and the communication layer's suffix. When the process exits, old logs of that
 * source are swept, keeping the communication layer's number of days. This happens only if the
 * writer was ever created. Extension methods log an object's public properties and open
 * timestamped text files in a log folder under the data root.
 */
using System;
using System.IO;
using Rennodex.Logger;

namespace Rennodex.Msd.AutoTune
{
    internal static class Log
    {
        private const string Source = "MSD AutoTune";
        /// <summary>
        /// Lazy, so no log writer exists until something first reads Instance.
        /// </summary>
        private static readonly Lazy<ILogWriter> LazyLog = new Lazy<ILogWriter>(() =>
        {
            return LogManager.GetLogWriter(Source, Communication.Log.Suffix);
        });
        public static ILogWriter Instance => LazyLog.Value;

        static Log()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
            {
                // Checking IsValueCreated instead of Instance means a process that never logged
                // does not create a writer just to sweep at exit.
                if (LazyLog.IsValueCreated)
                {
                    LogManager.Sweep(Source, false, Communication.Log.DaysToKeep);
                }
            };
        }
    }

    internal static class LogWriterExtension
    {
        /// <summary>
        /// The object's properties as "name = value" lines.
        /// </summary>
        private static string Format(object item)
        {
            if (item == null) return string.Empty;
            var result = new System.Text.StringBuilder();
            foreach (var property in item.GetType().GetProperties())
            {
                var value = property.GetValue(item);
                // Collections are joined with ", ", so a list of 1, 2, 3 gives "Items = 1, 2, 3".
                // Strings are excluded from this because they are enumerable too and would
                // otherwise print as separate characters.
                result.AppendLine(property.Name + " = " + (value is System.Collections.IEnumerable items && !(value is string)
                    ? string.Join(", ", System.Linq.Enumerable.Cast<object>(items))
                    : value));
            }
            return result.ToString();
        }

        public static void Info(this ILogWriter log, object item)
        {
            log.Info("{0}", Format(item));
        }

        public static void Info(this ILogWriter log, string text, object item)
        {
            // Writes the caption, then a line break, then one "name = value" line for each
            // property.
            log.Info("{0}{1}{2}", text, Environment.NewLine, Format(item));
        }

        /// <summary>
        /// A new text file beside the logs, named after the step and the time.
        /// </summary>
        public static TextWriter CreateText(this ILogWriter log, string name, string extension)
        {
            var folder = Path.Combine(Communication.Helpers.Analytic3DataPath.Root, "Logs", "MSD AutoTune");
            // The path goes through TextWriterExtension.Create, so without the debug_tune key this
            // returns a null writer and no file is made.
            return TextWriterExtension.Create(Path.Combine(folder, name + " " + Communication.Helpers.Timestamp.Create(DateTime.Now) + extension));
        }
    }
}
