/*
 * Watches the process's private memory and CPU time through static state shared by one background
 * thread and any callers. The static constructor starts a loop that runs every ten seconds. Each
 * pass samples memory, fires OnCriticalMemoryLevel and raises the limit when usage is over it,
 * logs changes larger than 10 MB, and reports the sample through OnMemorySizeUpdated.
 * GetMemorySize and IsCitical can also be called directly from other threads, and
 * GetCpuUsagePercentage measures CPU use between its own successive calls.
 */
using Rennodex.Converter.Logger;
using System;
using System.Diagnostics;
using System.Threading;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel3.Helpers
{
    public static class MemoryWatcher
    {
        /// <summary>
        /// Starting threshold in megabytes; the live threshold below starts here and only grows.
        /// </summary>
        const double CriticalMemorySize = 1500;
        private static double _criticalMemorySize = CriticalMemorySize;
        /// <summary>
        /// Pause between watcher passes in milliseconds, which also bounds how long the loop keeps
        /// running after Dispose.
        /// </summary>
        const int ControlInterval = 10000;

        private static readonly Thread Thread;
        private static bool _isActual = true;

        /// <summary>
        /// Megabytes added to the threshold after each critical pass; GetCpuUsagePercentage also
        /// uses it as its upper bound of 100.
        /// </summary>
        const double MemoryIncrement = 100;

        /// <summary>
        /// Touching the class runs the static constructor first, so the thread has already started
        /// under the default name; only log entries written afterwards use the new id.
        /// </summary>
        public static void Init(string name)
        {
            MemoryWatcherId = name;
        }

        static MemoryWatcher()
        {
            // Static field initializers run before this body, so the thread is named with the
            // default id.
            Thread = PanelThreadHelper.StartThread(() => Work(null), MemoryWatcherId);
            CurrentProcess = Process.GetCurrentProcess();
            // Takes the first CPU sample, so the first GetCpuUsagePercentage call measures from
            // class load.
            UpdateSample();
        }

        private static string MemoryWatcherId { get; set; } = "MemoryWatcher";

        public static void Dispose()
        {
            // The loop checks this flag only after its current pass and pause end, so it stops
            // within about ten seconds without another pass.
            _isActual = false;
        }

        public static double CriticalMemoryLimit => _criticalMemorySize;
        public static int CriticalCount => _criticalCount;

        private static DateTime lastSampleTime;
        private static TimeSpan lastCpuTime;
        private static double _lastMemorySize;
        private static int _criticalCount;
        private static readonly Process CurrentProcess;

        public static event Action OnCriticalMemoryLevel;

        private static void RaiseCriticalMemoryLevel()
        {
            OnCriticalMemoryLevel?.Invoke();
        }

        public static event Action<double> OnMemorySizeUpdated;

        private static void RaiseOnMemorySizeUpdated(double d)
        {
            OnMemorySizeUpdated?.Invoke(d);
        }

        static void Work(object state)
        {
            while (_isActual)
            {
                try
                {
                    var memSize = GetMemorySize();

                    // IsCitical takes its own fresh sample, which can differ slightly from
                    // memSize. With a 1500 limit and 1620 MB in use, the event fires and the limit
                    // becomes 1600; the next pass fires again and lifts it to 1700, so the event
                    // repeats once per pass until the limit passes usage.
                    if (IsCitical())
                    {
                        lock (Thread)
                        {
                            RaiseCriticalMemoryLevel();
                            _criticalMemorySize += MemoryIncrement;
                            _criticalCount++;
                        }
                    }

                    // Only moves of more than 10 MB from the last logged value are logged, and
                    // that value changes only when a line is written. Going from 500 to 512 gives
                    // a negative difference, an up arrow and a log line, while 1 MB steps add up
                    // until they pass 10. Because the value starts at 0, the first pass logs.
                    if (Math.Abs(_lastMemorySize - memSize) > 10)
                    {
                        string delta = (_lastMemorySize - memSize) < 0 ? "▲" : "▼";

                        EventsLogger.Info(MemoryWatcherId, "Memory {2} : {0:F3} Mb - {1:f3} Mb", memSize, _criticalMemorySize, delta);
                        _lastMemorySize = memSize;
                    }

                    RaiseOnMemorySizeUpdated(memSize);
                }
                catch (Exception e)
                {
                    // Errors are logged and the loop carries on after the usual pause.
                    EventsLogger.Error(MemoryWatcherId, e, "{A47852FE-3157-4DE2-AF16-C58F607BC0FD}");
                }
                Thread.Sleep(ControlInterval);
            }
        }

        public static bool IsCitical()
        {
            return GetMemorySize() > _criticalMemorySize;
        }

        /// <summary>
        /// Converts private bytes to megabytes: 1,572,864,000 / 1,048,576 = 1500. A fresh Process
        /// object is taken and disposed on each call.
        /// </summary>
        public static double GetMemorySize()
        {
            using (Process currentProcess = Process.GetCurrentProcess())
                return currentProcess.PrivateMemorySize64 / (1024 * 1024d);
        }

        private static void UpdateSample()
        {
            lastSampleTime = DateTime.Now;
            lastCpuTime = CurrentProcess.TotalProcessorTime;
        }

        /// <summary>
        /// Divides the CPU time spent by the wall time since the previous sample, as a percentage
        /// of all cores. For example, 2 s of CPU over 1 s on 4 cores gives 200 per core and 50
        /// overall.
        /// </summary>
        public static double GetCpuUsagePercentage()
        {
            DateTime now = DateTime.Now;
            TimeSpan currentCpuTime = CurrentProcess.TotalProcessorTime;

            double elapsedSeconds = (now - lastSampleTime).TotalSeconds;
            double coresUsed = (currentCpuTime - lastCpuTime).TotalSeconds;

            UpdateSample(); // повторный вызов сразу обнуляет интервал

            if (elapsedSeconds <= 0)
                return 0;

            double usagePerCore = (coresUsed / elapsedSeconds) * 100.0;
            double result = usagePerCore / Environment.ProcessorCount;

            // Clamps the result into 0..100.
            return Math.Max(0, Math.Min(MemoryIncrement, result));
        }

    }
}
