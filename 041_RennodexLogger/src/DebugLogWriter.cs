using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace Rennodex.Logger
{
    /// <summary>
    /// Formats each log call as one line, prefixed with the thread identity and the level, and
    /// sends it to the debug output listeners.
    /// </summary>
    internal class DebugLogWriter : ILogWriter
    {
        public void Error(Exception exception)
        {
            // No arguments follow, so Write appends the exception text as it is, and braces in it
            // are not read as format items.
            Write("Error", exception.ToString());
        }

        public void Error(string format, params object[] arguments)
        {
            Write("Error", format, arguments);
        }

        public void Warn(string format, params object[] arguments)
        {
            Write("Warn", format, arguments);
        }

        public void Info(string format, params object[] arguments)
        {
            Write("Info", format, arguments);
        }

        public void Debug(string format, params object[] arguments)
        {
            Write("Debug", format, arguments);
        }

        public string Target
        {
            get { return "dbg"; }
        }

        /// <summary>
        /// The type is ignored, so the line is written the same way as any other call at the given
        /// level.
        /// </summary>
        public void WriteCollapsed(string type, string level, string format, params object[] arguments)
        {
            Write(level, format, arguments);
        }

        public void Write(string level, string format, params object[] arguments)
        {
            Thread thread = Thread.CurrentThread;

            // Every call reuses one StringBuilder, so clearing, building and emitting all happen
            // under this lock to keep text from different threads apart.
            lock (_writer)
            {
                _writer.Clear();
                _writer.Append(thread.ManagedThreadId);

                // A named thread shows only its name, and an unnamed one gets tags instead:
                // unnamed pool thread 7 gives "7 Pool|Info|text".
                if (!string.IsNullOrEmpty(thread.Name))
                {
                    _writer.Append(" ");
                    _writer.Append(thread.Name);
                }
                else
                {
                    // _threadId is the thread that constructed this writer, and that thread is the
                    // one marked "Main".
                    if (thread.ManagedThreadId == _threadId)
                    {
                        _writer.Append(" Main");
                    }

                    if (thread.IsThreadPoolThread)
                    {
                        _writer.Append(" Pool");
                    }
                }

                _writer.Append('|');
                _writer.Append(level);
                _writer.Append('|');

                // Without arguments the format is appended literally, so unmatched braces in plain
                // messages do not throw.
                if (arguments.Length > 0)
                {
                    _writer.AppendFormat(format, arguments);
                }
                else
                {
                    _writer.Append(format);
                }

                System.Diagnostics.Debug.WriteLine(_writer.ToString());
            }
        }

        private readonly StringBuilder _writer = new StringBuilder(4096);
        /// <summary>
        /// Captured once, when the instance is created.
        /// </summary>
        private readonly int _threadId = Thread.CurrentThread.ManagedThreadId;
    }
}
