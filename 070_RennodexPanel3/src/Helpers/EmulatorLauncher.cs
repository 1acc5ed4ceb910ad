/*
 * Starts and tracks child panel processes that emulate a device or replay a saved log, one per
 * emulated port, in a dictionary keyed by that port. Launch returns the server port of a process
 * still running on the same port, and otherwise picks a free server port, starts the executable
 * with mode, port, URL, data-directory and culture arguments, and registers two ports with
 * ProcessPortsManager. A background thread checks every second for exited processes and removes
 * them, while Close and CloseByPid kill a process on request. RunPlayer checks the port and finds
 * the log before handing over to LaunchPlayer.
 */
using Rennodex.GCEmulator.Communication.Helpers;
using Rennodex.GCEmulator.VirtualChromatograph;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Converter.Logger;
using Rennodex.Panel3.Controllers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using System.Threading;

namespace Rennodex.Panel3.Helpers
{
    class EmulatorProcessMetaData
    {
        /// <summary>
        /// Left out when the metadata is serialized as JSON.
        /// </summary>
        [JsonIgnore]
        public Process process { get; set; }
        /// <summary>
        /// The port passed to the child as Port=. emulatorPort is passed as GcPort= and is the
        /// dictionary key.
        /// </summary>
        public int serverPort { get; set; }
        public int emulatorPort { get; set; }
        public string config { get; set; }

        // Эмулятор запущен как плеер сохранённого лога
        public bool player { get; set; }
    }

    internal static class EmulatorLauncher
    {
        private static Thread Thread;
        private static readonly ConcurrentDictionary<int, EmulatorProcessMetaData> Processes = new ConcurrentDictionary<int, EmulatorProcessMetaData>();

        static EmulatorLauncher()
        {
            // The static constructor starts the polling thread the first time the class is used.
            Thread = PanelThreadHelper.StartThread(() =>
            {
                while (true)
                {
                    try
                    {
                        // Exited entries are removed through the same handler that Exited uses.
                        // Errors are ignored and tried again a second later.
                        var deleted = Processes.Values.Where(p => p.process.HasExited).ToArray();
                        deleted.ProcessAll(p => ProcessExited(p.process, EventArgs.Empty));
                    }
                    catch { }

                    Thread.Sleep(1000);
                }
            }, "ProcessesControl");
        }

        public static int Launch(string config, int port)
        {
            // A plain emulator: only the config argument is passed.
            return Launch(config, port, false, [$"EmulatorConfig={config}"]);
        }

        /// <summary>Запускает плеер в отдельном процессе — пока работает, эмулятор отвечает как прибор, основной процесс панели не блокируется</summary>
        public static int LaunchPlayer(string name, string log, DateTime start, double speed, int port, LogInterval[]? ranges = null)
        {
            // The ranges argument is added only when at least one range is given.
            string[] rangeArguments = ranges == null || ranges.Length == 0
                ? []
                : [$"PlayerRanges={LogPlayer.FormatRanges(ranges)}"];

            // Start time in the sortable "s" format and speed in the invariant culture, so the
            // child reads them the same whatever its culture.
            return Launch(name, port, true, [
                ..rangeArguments,
                $"PlayerLog={log}",
                $"PlayerStart={start.ToString("s", CultureInfo.InvariantCulture)}",
                $"PlayerSpeed={speed.ToString(CultureInfo.InvariantCulture)}"
            ]);
        }

        /// <summary>Запускает плеер лога на порту</summary>
        public static EmulatorRunResult RunPlayer(string type, string ip, DateTime start, double speed, int port, LogInterval[]? ranges = null)
        {
            if (port < 1 || port > 65535)
                return new EmulatorRunResult { Error = "InvalidPort" };

            // Busy if another emulator is registered on this port or the system reports the port
            // as taken. BusyBy gives that emulator's config.
            var busy = GetEmulators().FirstOrDefault(e => e.emulatorPort == port);
            if ((busy != null) || !NetworkUtils.CheckAvailableTcpServerPort(port))
                return new EmulatorRunResult { Error = "PortBusy", BusyBy = busy?.config };

            // Лог пишется по локальному времени
            if (start.Kind == DateTimeKind.Utc)
                start = start.ToLocalTime();

            // Zero or negative speed becomes normal speed, 1.
            if (speed <= 0)
                speed = 1;

            var log = LogPlayer.FindLog(type, ip, start, ranges);
            if (log == null)
                return new EmulatorRunResult { Error = "LogNotFound" };

            EventsLogger.Info(nameof(EmulatorLauncher), $"Запускаю плеер лога {log} с {start:s} со скоростью {speed} на порту {port}.");

            // Stored as the process's config, for example "type ip 01.02.2024 10:00:00" in this
            // layout.
            var name = $"{type} {ip} {start.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture)}";
            // Port holds the child's server port, not the emulated port.
            return new EmulatorRunResult { Port = LaunchPlayer(name, log, start, speed, port, ranges) };
        }

        private static int Launch(string config, int port, bool player, params string[] modeArguments)
        {
            // Serializes launches, so two calls for one port cannot start two processes.
            lock (Processes)
            {
                if (Processes.TryGetValue(port, out var p))
                {
                    try
                    {
                        // A running process on this port is reused, even if the config differs.
                        if (!p.process.HasExited)
                            return p.serverPort;
                    }
                    catch (Exception)
                    {
                        // If HasExited throws, the entry is dropped and a new process is started.
                        Processes.TryRemove(p.emulatorPort, out _);
                    }
                }

                // The search starts at the first port of PortRange and skips ports already
                // registered to processes.
                var activePort = FreePortScaner.GetFreePort(GlobalFlagsManager.Instance.PortRange[0], 2, ProcessPortsManager.Instance.GetAllPorts());

                p = new EmulatorProcessMetaData
                {
                    emulatorPort = port,
                    serverPort = activePort,
                    player = player
                };

                var psi = new ProcessStartInfo();
                psi.FileName = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "Rennodex.Panel3.exe" : "Rennodex.Panel3";
                foreach (var modeArgument in modeArguments)
                    psi.ArgumentList.Add(modeArgument);
                // GcPort is the emulated port, and Port, added below, is the server port.
                psi.ArgumentList.Add($"GcPort={port}");
                psi.ArgumentList.Add($"pnl_url={CommandLine.pnl_url}");
                psi.ArgumentList.Add($"msg_url={CommandLine.msg_url}");
                if (!string.IsNullOrEmpty(CommandLine.data_dir))
                    psi.ArgumentList.Add($"data_dir={CommandLine.data_dir}");
                psi.ArgumentList.Add($"Port={activePort}");
                psi.ArgumentList.Add($"Culture={PanelThreadHelper.CultureInfo}");

                p.process = new Process();

                p.config = config;
                p.process.StartInfo = psi;
                p.process.Start();
                p.process.Exited += ProcessExited;

                // Replaces any stale entry for this port.
                Processes[port] = p;
                // For example, activePort 6000 reserves 6000 and 6001.
                ProcessPortsManager.Instance[p.process] = [activePort, activePort + 1];

                return activePort;
            }
        }


        /// <summary>
        /// A snapshot array, safe to enumerate while entries change.
        /// </summary>
        public static EmulatorProcessMetaData[] GetEmulators() => Processes.Select(p => p.Value).ToArray();

        private static void ProcessExited(object sender, EventArgs e)
        {
            if (!(sender is Process process))
                return;

            process.Exited -= ProcessExited;
            process.Dispose();
            // The entry is found by process reference, because the sender does not carry the port.
            var removed = Processes.FirstOrDefault(p => p.Value.process == process);
            Processes.Remove(removed.Key, out var result);

            // Frees the ports registered at launch.
            ProcessPortsManager.Instance.RemoveProcess(process);
        }

        public static bool Close(int port)
        {
            if (Processes.TryGetValue(port, out var p))
            {
                // Kills the process and removes it at once without waiting for it to exit.
                p.process.Kill();
                Processes.TryRemove(port, out _);

                ProcessPortsManager.Instance.RemoveProcess(p.process);

                return true;
            }

            return false;
        }

        public static bool CloseByPid(int pid)
        {
            // Matches on the child's process id as ChildProcessHelper reports it.
            var p = Processes.Values.FirstOrDefault(p => ChildProcessHelper.GetId(p.process) == pid);
            if (p == null)
                return false;

            EventsLogger.Info(nameof(EmulatorLauncher), $"Закрываю эмулятор {p.config} на порту {p.serverPort} по команде веб-панели");
            ChildProcessHelper.Kill(p.process);
            // Called directly, so the entry and its ports are released now rather than at the next
            // poll.
            ProcessExited(p.process, EventArgs.Empty);

            return true;
        }
    }
}
