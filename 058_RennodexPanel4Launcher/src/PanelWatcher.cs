/*
 * Keeps a server process running. Start sets the shared _isRunning flag and queues Watch on the
 * thread pool. Once a second, Watch looks for a Rennodex.Panel3 process whose executable path
 * contains "Panel4Launcher". When none is found, it reads launch settings from the registry and
 * starts the configured executable with host, port and data-folder arguments. Stop clears the flag
 * and kills every matching process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel4.Launcher.Helpers;

namespace Rennodex.Panel4.Launcher
{
    internal static class PanelWatcher
    {
        // Наименование процесса
        private const string ProcessName = @"Rennodex.Panel3.exe";

        /// <summary>
        /// Запущен ли сервис
        /// </summary>
        private static bool _isRunning;

        [StructLayout(LayoutKind.Sequential)]
        private struct ServiceStatusProcess
        {
            // ReSharper disable NotAccessedField.Local
            private readonly int dwServiceType;
            private readonly int dwCurrentState;
            private readonly int dwControlsAccepted;
            private readonly int dwWin32ExitCode;
            private readonly int dwServiceSpecificExitCode;
            private readonly int dwCheckPoint;
            private readonly int dwWaitHint;
            public readonly int dwProcessId;
            private readonly int dwServiceFlags;
            // ReSharper restore NotAccessedField.Local
        }

        /// <summary>
        /// Запустить наблюдение
        /// </summary>
        public static void Start()
        {
            // A repeated Start while running returns here, so only one Watch loop gets queued.
            if (_isRunning) return;
            _isRunning = true;
            ThreadPool.QueueUserWorkItem(Watch);
        }

        /// <summary>
        /// Наблюдение
        /// </summary>
        private static void Watch(object state)
        {
            // The loop checks the flag once per pass and ends after Stop clears it.
            while (_isRunning)
            {
                try
                {
                    var processes = GetProcesses();
                    // An empty result means no matching server is running.
                    if (processes == null || processes.Length == 0)
                    {
                        EventsLogger.Info("Watcher", "Процесс сервера не активен. Запускаю сервер");

                        var pnlUrl = RegistryHelper.GetValue<string>("pnl_url");
                        var msgUrl = RegistryHelper.GetValue<string>("msg_url");
                        var dbUrl = RegistryHelper.GetValue<string>("db_url");
                        var analytic = RegistryHelper.GetValue<string>("anl_url");
                        var authServiceUrl = RegistryHelper.GetValue<string>("auth_url");

                        var path = RegistryHelper.GetValue<string>("Path");

                        // A missing Port value gives 0, which is then passed on as "Port=0".
                        var port = RegistryHelper.GetValue<int>("Port");

                        EventsLogger.Info("Watcher", $"path={path}; port={port}");

                        // If any of these checks fails, nothing is launched. The "not active" line
                        // above is then logged again on every one-second pass until the registry
                        // is filled in.
                        if (!string.IsNullOrEmpty(pnlUrl) 
                            && !string.IsNullOrEmpty(path) 
                            && File.Exists(path))
                        {
                            var logsFolder = Path.Combine(EventsLogger.GetLogFolder(), "Panel4");
                            if (!Directory.Exists(logsFolder))
                            {
                                Directory.CreateDirectory(logsFolder);
                            }

                            var args = new List<string>();
                            var psi = new ProcessStartInfo
                            {
                                FileName = path
                            };
                            //пуск 4ой панели
                            args.Add(@"/main");
                            args.Add($@"HostIp=0.0.0.0");

                            args.Add($"Port={port}");
                            args.Add(@"data_dir=" + EventsLogger.GetLogFolder());
                            args.Add(@"/DiagnosticLog");
                            psi.Arguments = string.Join(" ", args);
                            var p = new Process
                            {
                                StartInfo = psi
                            };
                            // The Process object is not kept. The next pass finds the started
                            // server again through GetProcesses.
                            p.Start();
                        }
                    }

                }
                catch (Exception exc)
                {
                    // Any failure in a pass, such as a registry conversion or start error, is
                    // logged with a fixed identifier, and the loop continues.
                    EventsLogger.Error(@"PanelWatcher", exc, "{184a20a3-dafe-4458-850b-4908870d32f0}");
                }
                // The pause also follows a failed pass, so retries happen at most once per second.
                Thread.Sleep(1000);
            }
        }

        private static readonly Dictionary<string, int> ProcessIds = new Dictionary<string, int>();

        private static Process[] GetProcesses()
        {
            // The path filter narrows the match by name, so a Rennodex.Panel3 run from a path
            // without "Panel4Launcher" is neither counted nor killed.
            return System.Diagnostics.Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ProcessName))
                    .Where(p => p.MainModule.FileName.IndexOf("Panel4Launcher", StringComparison.InvariantCultureIgnoreCase) >= 0).ToArray();
        }

        /// <summary>
        /// Останов процесса
        /// </summary>
        public static void Stop()
        {
            // Clearing the flag first keeps Watch from starting another pass.
            _isRunning = false;
            foreach (var p in GetProcesses())
            {
                EventsLogger.Debug("PanelWatcher", $"Убиваю процесс {p?.MainModule.FileName} {p?.Id}");
                p?.Kill();
            }
        }
    }
}
