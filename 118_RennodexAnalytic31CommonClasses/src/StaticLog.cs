/*
 * Routes log entries to subscribers of OnLog and holds them in a static buffer while nobody is
 * subscribed. Once a handler exists, the next entry first replays the buffered ones in arrival
 * order and empties the buffer, then delivers itself. The buffer keeps at most BufferCapacity
 * entries and drops later ones without notice. Logging an exception through Log also raises
 * OnOutOfMemory when the exception is an OutOfMemoryException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Rennodex.Analytic31.CommonClasses
{
    [Localizable(false)]
    public static class StaticLog
    {
        /// <summary>
        /// Captures one entry's sender and arguments so the entry can be raised later with its
        /// original values.
        /// </summary>
        internal class BufferedLog
        {
            public object Sender { get; private set; }
            public LogEventArgs Args { get; private set; }

            public BufferedLog(object sender, LogEventArgs args)
            {
                Sender = sender;
                Args = args;
            }
        }

        private static readonly List<BufferedLog> Logs = new List<BufferedLog>();

        public const int BufferCapacity = 1000;

        public static event LogEvent OnLog;

        public static event LogEvent OnOutOfMemory;

        private static void AddToBuffer(BufferedLog log)
        {
            // Entries past the thousandth are discarded; the oldest ones are kept.
            if (Logs.Count < BufferCapacity) Logs.Add(log);
        }

        public static void ClearBuffer()
        {
            if (Logs.Any())
            {
                // With a subscriber the buffer is delivered, and without one it is discarded.
                if (!TrySendBuffer()) Logs.Clear();
            }
        }

        private static bool TrySendBuffer()
        {
            // Copying the event to a local means the null check and every call use the same
            // handler list, even if subscribers change in between.
            var onLog = OnLog;
            // Leaves the buffer untouched when nobody listens.
            if (onLog == null) return false;
            foreach (var log in Logs)
            {
                onLog(log.Sender, log.Args);
            }
            Logs.Clear();
            return true;
        }

        public static void LogObject(object sender, LogEventArgs args)
        {
            var onLog = OnLog;
            if (onLog != null)
            {
                // Flushing first keeps the earlier buffered entries ahead of this one.
                if (Logs.Any()) TrySendBuffer();
                onLog(sender, args);
            }
            else
            {
                AddToBuffer(new BufferedLog(sender, args));
            }
        }

        public static void Log(Exception ex, bool isProcessing = false)
        {
            ProcessException(ex);
            LogObject(null, new LogEventArgs(ex, isProcessing));
        }

        /// <summary>
        /// Does not call ProcessException, so this overload never raises OnOutOfMemory.
        /// </summary>
        public static void LogObject(object sender, Exception ex, bool isProcessing = false)
        {
            LogObject(sender, new LogEventArgs(ex, isProcessing));
        }

        public static void LogObject(object sender, string type, string message, params object[] args)
        {
            // message is a composite format string, so any literal braces in it must be doubled.
            LogObject(sender, new LogEventArgs(string.Format(message, args), type));
        }

        public static void LogCollapsed(object sender, string collapsedGroup, string type, string message, params object[] args)
        {
            LogObject(sender, new LogEventArgs(string.Format(message, args), type) { CollapsedGroup = collapsedGroup });
        }

        public static void Log(string type, string message, params object[] args)
        {
            // A null message is formatted as an empty string.
            LogObject(null, new LogEventArgs(string.Format(message ?? string.Empty, args), type));
        }

        public static void LogDebug(string message, params object[] args)
        {
        }

        public static void LogInfo(string messsage, params object[] args)
        {
            Log("Info", messsage, args);
        }

        public static void LogError(string message, params object[] args)
        {
            Log("Error", message, args);
        }

        public static void LogWriter(string message, params object[] args)
        {
            Log("Writer", message, args);
        }

        public static void LogWriterError(string message, params object[] args)
        {
            // The entry type carries both categories joined by a pipe.
            Log("Error" + "|" + "Writer", message, args);
        }

        public static void LogCommand(string message, params object[] args)
        {
            Log("Command", message, args);
        }

        public static void ProcessException(Exception exception)
        {
            // Derived types such as InsufficientMemoryException match too. The handler receives
            // null for both sender and arguments.
            if (exception is OutOfMemoryException)
            {
                var onOutOfMemory = OnOutOfMemory;
                if (onOutOfMemory != null) onOutOfMemory(null, null);
            }
        }
    }
}
