/*
 * Keeps a power-monitor child process running. Run starts a background loop that, once a second,
 * restarts Rennodex.Panel3 with the /PowerMonitor argument and AppGuid whenever no live process
 * exists. A generation counter under Sync retires older loops, so only the loop from the latest
 * Run keeps going. Close retires that loop and kills the current process. Sync also guards
 * _process inside the loop and in Close.
 */
using System.Diagnostics;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel3.Helpers
{
    public static class LinuxPowerMonitorLauncher
    {
        private const string AppGuid = "PowerMon_{3A38C540-FA7C-409A-A715-FD1DDE88D9AC}";

        private static Process _process;

        private static readonly object Sync = new object();

        /// <summary>
        /// Example: the first Run sets 1 and its loop runs. A second Run sets 2, and within a
        /// second the first loop sees 1 ≠ 2 and exits. Close then sets 3 and ends the second loop
        /// the same way.
        /// </summary>
        private static int _generation;

        public static void Run()
        {
            int generation;
            lock (Sync)
                generation = ++_generation;

            PanelThreadHelper.QueueUserWorkItem(() => {

                // This watchdog loop runs until Close or a later Run; once a second it restarts
                // the monitor process if it is missing or has exited.
                while (true)
                {
                    lock (Sync)
                    {
                        if (generation != _generation)
                            break;

                        // Covers both the first start and a process that has exited. The old
                        // Process object is disposed before it is replaced.
                        if (_process == null || _process.HasExited)
                        {
                            if (_process != null)
                            {
                                try {
                                    _process.Dispose(); 
                                }
                                catch (System.Exception e)
                                {
                                    EventsLogger.Error(nameof(LinuxPowerMonitorLauncher), e, "{41871DBA-81AE-4433-9B85-3EB054231307}");
                                }
                            }

                            var si = new ProcessStartInfo("Rennodex.Panel3");
                            si.ArgumentList.Add("/PowerMonitor");
                            si.ArgumentList.Add(AppGuid);
                            _process = new Process { StartInfo = si };
                            _process.Start(); 
                            _process.Exited += ProcessExited;
                        }
                    }

                    Thread.Sleep(1000);
                }
            });
        }

        public static void Close()
        {
            try
            {
                // Close stops the watchdog loop and kills the current process.
                lock (Sync)
                {
                    // The increment happens before Kill, so the loop still stops at its next check
                    // even if Kill throws; the exception is logged.
                    _generation++;
                    if (_process != null)
                        _process.Kill();
                }
            }
            catch (System.Exception e)
            {
                EventsLogger.Error(nameof(LinuxPowerMonitorLauncher), e, "{395BEE36-3D0A-482E-8C70-C1F428A3EB33}");
            }
        }

        private static void ProcessExited(object sender, System.EventArgs e)
        {
            EventsLogger.Info(nameof(LinuxPowerMonitorLauncher), "Процесс UPS монитора завершился");
            ReleaseProcess();
        }

        private static void ReleaseProcess()
        {
            if (_process != null)
            {
                try
                {
                    _process.Dispose();
                }
                catch (System.Exception e)
                {
                    EventsLogger.Error(nameof(LinuxPowerMonitorLauncher), e, "{41871DBA-81AE-4433-9B85-3EB054231307}");
                }
            }
            // Clearing _process lets the watchdog loop start a new process on its next pass.
            _process = null;
        }
    }
}
