/*
 * Writes colored log lines to the console, either on the calling thread or, when asynchronous
 * output is requested and stdout is a real Windows console, through a bounded queue drained by one
 * background thread. Write formats and timestamps each line, then prints it or enqueues it. The
 * counters _queued and _dropped are shared with the writer loop and Flush through Interlocked
 * calls. On process exit or an unhandled exception, Flush gives the queue up to one second to
 * drain.
 */
using Rennodex.Converter.Logger;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace Rennodex.Panel.Common.Helpers
{
    public class ConsoleLogger : IDirectLoggerAux
    {
        public ConsoleLogger() : this(false) { }

        public ConsoleLogger(bool asyncOutput)
        {
            // Redirected or non-Windows output stays synchronous; _queue and _signal then stay
            // null, and the _async check in Write keeps them unused.
            _async = asyncOutput && IsWindowsConsole();
            if (!_async)
                return;

            _queue = new ConcurrentQueue<Line>();
            _signal = new AutoResetEvent(false);
            new Thread(WriteLoop) { Name = "ConsoleLogger", IsBackground = true }.Start();

            // Background threads die with the process, so these handlers block briefly to let
            // queued lines reach the console.
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => Flush(ExitFlushTimeout);
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => Flush(ExitFlushTimeout);
        }

        public void Debug(string message, params Object[] parameters) => Write("[DEB]", ConsoleColor.DarkGray, message, parameters);

        public void Info(string message, params Object[] parameters) => Write("[INF]", ConsoleColor.Cyan, message, parameters);

        public void Warning(string message, params Object[] parameters) => Write("[WAR]", ConsoleColor.Yellow, message, parameters);

        public void Error(string message, params Object[] parameters) => Write("[ERR]", ConsoleColor.Red, message, parameters);

        public void Direct(string message) => Write(null, ConsoleColor.Green, message, null);

        private void Write(string prefix, ConsoleColor color, string message, Object[] parameters)
        {
            // Text is formatted only when arguments exist, so literal braces pass untouched;
            // Info("a {0}", 5) becomes "[<time>] [INF] a 5", while Direct gets no timestamp or
            // tag.
            var text = parameters == null || parameters.Length == 0 ? message : String.Format(message, parameters);
            if (prefix != null)
                text = String.Format("[{0:yyyy-MM-dd HH:mm:ss.fff}] {1} {2}", DateTime.Now, prefix, text);

            if (!_async)
            {
                WriteLine(color, text);
                return;
            }

            // The oldest line is dropped on overflow: with 5000 queued, the counter goes to 5001,
            // one old line is removed, the counter returns to 5000, one drop is counted, and the
            // new line is enqueued.
            if (Interlocked.Increment(ref _queued) > MaxQueuedLines && _queue.TryDequeue(out _))
            {
                Interlocked.Decrement(ref _queued);
                Interlocked.Increment(ref _dropped);
            }
            _queue.Enqueue(new Line { Color = color, Text = text });
            _signal.Set();
        }

        private void WriteLine(ConsoleColor color, String text)
        {
            // The lock pairs the color change with the write so the writer thread and synchronous
            // callers cannot mix colors; finally restores the color even if writing throws.
            lock (_lock)
            {
                var original = Console.ForegroundColor;
                Console.ForegroundColor = color;
                try
                {
                    Console.WriteLine(text);
                }
                finally
                {
                    Console.ForegroundColor = original;
                }
            }
        }

        private void WriteLoop()
        {
            while (true)
            {
                // Several Set calls can merge into one wake-up, so the inner loop drains
                // everything queued rather than one line per signal.
                _signal.WaitOne();
                try
                {
                    // The drop count is read and reset in one atomic step and reported before the
                    // surviving lines.
                    var dropped = Interlocked.Exchange(ref _dropped, 0);
                    if (dropped > 0)
                        WriteLine(ConsoleColor.Yellow, String.Format("[ConsoleLogger] очередь вывода переполнена, пропущено строк: {0}", dropped));

                    while (_queue.TryDequeue(out var line))
                    {
                        Interlocked.Decrement(ref _queued);
                        WriteLine(line.Color, line.Text);
                    }
                }
                catch
                {
                    // лог не должен уронить приложение
                }
            }
        }

        // Дожидается, пока фоновый поток разберёт очередь. Вызывается
        // синхронно на ProcessExit/падении – иначе последние строки теряются.
        private void Flush(TimeSpan timeout)
        {
            _signal.Set();
            var sw = Stopwatch.StartNew();
            // CompareExchange with equal values is an atomic read; polling every 10 ms ends when
            // the writer has taken every line or the timeout passes.
            while (Interlocked.CompareExchange(ref _queued, 0, 0) > 0 && sw.Elapsed < timeout)
                Thread.Sleep(10);
        }

        // GetConsoleMode успешен только на настоящей консоли Windows, поэтому
        // на unix он не вызывается вовсе.
        private static bool IsWindowsConsole()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return false;
            try
            {
                var handle = GetStdHandle(StdOutputHandle);
                // Handle -11 is standard output; zero or -1 means no usable handle, and any
                // interop failure counts as not a console.
                return handle != IntPtr.Zero && handle != new IntPtr(-1) && GetConsoleMode(handle, out _);
            }
            catch
            {
                return false;
            }
        }

        private struct Line
        {
            public ConsoleColor Color;
            public String Text;
        }

        private const int MaxQueuedLines = 5000;
        private const int StdOutputHandle = -11;
        private static readonly TimeSpan ExitFlushTimeout = TimeSpan.FromSeconds(1);

        private readonly bool _async;
        private readonly ConcurrentQueue<Line> _queue;
        private readonly AutoResetEvent _signal;
        private int _queued;
        private int _dropped;

        private readonly Object _lock = new Object();

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetStdHandle(int nStdHandle);

        [DllImport("kernel32.dll")]
        private static extern bool GetConsoleMode(IntPtr hConsoleHandle, out uint lpMode);
    }
}
