/*
 * Runs a SignalR hub that sends a health snapshot of the process and host to connected web clients
 * once a second, and offers emergency commands those clients can call. The static constructor
 * starts a single background loop. Each pass sleeps, skips the pass when no hub context is stored
 * or no client is connected, samples CPU and broadcasts GetServerInfo. OnConnectedAsync and
 * OnDisconnectedAsync keep the shared client counter, and a new client gets its own snapshot
 * straight away. Costly values are refreshed at most every ten seconds, and lookups that fail are
 * retried at most every thirty seconds. The callable methods close or kill the app, close child
 * processes, open tunnels, list launch arguments with secrets masked, and manage emulator presets
 * and log players.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel3.Controllers;
using Rennodex.Panel3.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Rennodex.Panel3.Communication
{
    public class EmergencyChannel : Hub
    {
        /// <summary>
        /// Milliseconds the worker sleeps before each pass, so the first broadcast comes at least
        /// one second after the thread starts.
        /// </summary>
        private const int UpdateInterval = 1000;
        /// <summary>
        /// Used by both GetContextIp and GetLogHost. A non-null lookup result is kept for the life
        /// of the process. After a null result, neither method tries again within 30 seconds.
        /// </summary>
        private static readonly TimeSpan ContextIpRetryInterval = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Sets the padding around an error for LastErrorLogUrl: an error at 12:00 gives a log
        /// range of 11:59 to 12:01.
        /// </summary>
        private static readonly TimeSpan LogMargin = TimeSpan.FromMinutes(1);
        /// <summary>
        /// LogUrl covers the last hour plus LogMargin ahead: at 12:00 the range is 11:00 to 12:01.
        /// </summary>
        private static readonly TimeSpan LogWindow = TimeSpan.FromHours(1);
        /// <summary>
        /// Each entry is matched case-insensitively anywhere in a launch argument's name, so
        /// "db_Password=x" is reported with the value "***".
        /// </summary>
        private static readonly string[] SecretParams =
        {
            "token", "password", "secret",
        };

        /// <summary>
        /// Connection callbacks and the worker thread run at the same time, so this counter is
        /// changed with Interlocked and read with Volatile. While it is zero, the worker skips
        /// broadcasts.
        /// </summary>
        private static int _clientsCount;
        /// <summary>
        /// Read once from the assembly that contains AboutController; it is null if any step of the
        /// chain yields null.
        /// </summary>
        private static readonly string Version = System.Reflection.Assembly.GetAssembly(typeof(AboutController))?.GetName()?.Version?.ToString();

        /// <summary>
        /// Holds the first non-null result of GetContextIp, which is then returned on every later
        /// call.
        /// </summary>
        private static string _contextIp;
        private static DateTime _contextIpAttempt = DateTime.MinValue;

        /// <summary>
        /// Latest CPU sample from the worker. OnConnectedAsync reuses it so that a new client gets
        /// a value without a fresh sample; it stays 0 until the first broadcast.
        /// </summary>
        private static double _lastCpu;

        private static readonly TimeSpan SlowStateInterval = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Starting at DateTime.MinValue makes the first UpdateSlowState call refresh at once.
        /// </summary>
        private static DateTime _slowStateTime = DateTime.MinValue;
        private static double? _diskFree;
        private static double? _diskTotal;
        private static double? _cpuTemperature;
        private static int _threads;
        private static int _handles;
        /// <summary>
        /// The Linux thermal sysfs file reports millidegrees Celsius, so a reading of 48500 becomes
        /// 48.5.
        /// </summary>
        private const string ThermalZone = "/sys/class/thermal/thermal_zone0/temp";

        /// <summary>
        /// Resolved once, when the type is initialised, and reused by UpdateSlowState to choose a
        /// drive.
        /// </summary>
        private static readonly string DataPath = GetDataPath();

        private static string _logHost;
        private static DateTime _logHostAttempt = DateTime.MinValue;

        /// <summary>
        /// Hub instances are created per call. The constructor copies the injected hub context into
        /// a static holder so the worker, which has no hub instance, can broadcast; until a first
        /// instance is built, the worker keeps skipping.
        /// </summary>
        public EmergencyChannel(IHubContext<EmergencyChannel> hubContext, IHttpContextAccessor httpContextAccessor)
        {
            HC<EmergencyChannel>.Context = hubContext;
        }

        // Одна на класс: хаб пересоздаётся под каждое соединение, поток должен быть один на всю панель.
        static EmergencyChannel()
        {
            PanelThreadHelper.StartThread(Work, "EmergencyChannel", true);
        }

        /// <summary>
        /// Every exception is logged inside the loop, so one failed pass does not end updates.
        /// Because each send is waited for, broadcasts never overlap.
        /// </summary>
        private static void Work()
        {
            while (true)
            {
                Thread.Sleep(UpdateInterval);

                try
                {
                    if (HC<EmergencyChannel>.Context is not { } context || Volatile.Read(ref _clientsCount) == 0)
                        continue;

                    // CPU is sampled here rather than in GetServerInfo so the value can be stored
                    // for OnConnectedAsync.
                    _lastCpu = MemoryWatcher.GetCpuUsagePercentage();
                    SystemLoad.Update();
                    context.Clients.All.SendAsync("UpdateServerInfo", GetServerInfo(_lastCpu)).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(nameof(EmergencyChannel), ex, "{9CFE45AA-A773-48C6-8371-63E415A06C2C}");
                }
            }
        }

        /// <summary>
        /// Mixes live readings (memory, GC, error counters) with the cached slow state. Example:
        /// 157286400 private bytes become "150.00" (MiB, invariant culture), and an uptime of three
        /// days and four hours renders as "3 days 04:00:00".
        /// </summary>
        private static PublicServerInfo GetServerInfo(in double cpu)
        {
            var now = DateTime.Now;
            var workSince = GlobalFlagsManager.Instance.StartDate;

            UpdateSlowState(now);

            // The Process object is disposed once the snapshot is built; it supplies only
            // PrivateMemorySize64 here.
            using var process = Process.GetCurrentProcess();
            var info = new PublicServerInfo
            {
                Year = now.Year,
                Urls = ServerCache.Instance.Servers.Select(s => s.pnl_url).ToArray(),
                ServiceClints = ServiceChannel.GetClients().ToArray(),
                ContextIp = GetContextIp(now),
                SessionId = EnvironmentVariables.PANEL_SESSION_ID,
                Version = Version,
                WorkMode = PanelActivator.WorkMode.ToString(),
                WorkSince = workSince.ToString("s", CultureInfo.InvariantCulture),
                UpTime = (now - workSince).ToString("d' days 'hh':'mm':'ss''"),
                Current = now.ToString("s", CultureInfo.InvariantCulture),
                Memory = (process.PrivateMemorySize64 / 1024d / 1024d).ToString("F2", CultureInfo.InvariantCulture),
                Cpu = cpu.ToString("F2", CultureInfo.InvariantCulture),
                MemoryLimit = MemoryWatcher.CriticalMemoryLimit,
                MemoryCriticalCount = MemoryWatcher.CriticalCount,
                SystemCpu = SystemLoad.Cpu,
                SystemMemoryTotal = SystemLoad.MemoryTotal,
                SystemMemoryUsed = SystemLoad.MemoryUsed,
                ErrorCount = ErrorsWatcher.Count,
                LastError = ErrorsWatcher.LastError,
                LastErrorTime = ErrorsWatcher.LastErrorTime?.ToString("s", CultureInfo.InvariantCulture),
                LastErrorLogUrl = ErrorsWatcher.LastErrorTime is { } errorTime
                    ? GetLogUrl(errorTime - LogMargin, errorTime + LogMargin)
                    : null,
                LogUrl = GetLogUrl(now - LogWindow, now + LogMargin),
                DataPath = DataPath,
                DiskFree = _diskFree,
                DiskTotal = _diskTotal,
                MainServerVersion = GlobalFlagsManager.Instance["ServerVersion"],
                Threads = _threads,
                Handles = _handles,
                GcHeap = GC.GetTotalMemory(false) / 1024d / 1024d,
                GcCollections = new[]
                {
                    GC.CollectionCount(0), GC.CollectionCount(1), GC.CollectionCount(2),
                },
                Os = Platform.Os,
                Runtime = Platform.Runtime,
                Architecture = Platform.Architecture,
                ProcessorCount = Environment.ProcessorCount,
                MachineName = Platform.MachineName,
                CpuTemperature = _cpuTemperature,
                WebClients = Volatile.Read(ref _clientsCount),
                ChildProcesses = ChildProcessHelper.GetChildren(),
                TunnelPorts = PanelActivator.TunnelPorts,
            };
            return info;
        }

        /// <summary>
        /// The arguments of the log URL depend on the work mode. Super passes no host. The main
        /// modes pass the analyzer URL both as a parameter and as the target for resolving the
        /// local host. The slave modes set the boolean flag, and every other mode resolves the host
        /// from the panel URL.
        /// </summary>
        private static string GetLogUrl(in DateTime from, in DateTime to)
        {
            switch (PanelActivator.WorkMode)
            {
                case ServerWorkMode.Super:
                    return ChromatogramWriter.GetLogUrl(from, to, "p4s", false, null, null);
                case ServerWorkMode.Main:
                case ServerWorkMode.RaspberryMain:
                    var anl = GetLogAnl();
                    return ChromatogramWriter.GetLogUrl(from, to, "p4cm", false, anl, GetLogHost(anl));
                case ServerWorkMode.Slave:
                case ServerWorkMode.RaspberrySlave:
                    return ChromatogramWriter.GetLogUrl(from, to, "p4c", true, null, GetLogHost(PanelActivator.pnl_url));
                default:
                    return ChromatogramWriter.GetLogUrl(from, to, "p4c", false, null, GetLogHost(PanelActivator.pnl_url));
            }
        }

        /// <summary>
        /// Takes the command-line analyzer URL and falls back to the first cached server's; the
        /// result is null when neither is set.
        /// </summary>
        private static string GetLogAnl()
        {
            var anl = CommandLine.anl_url;
            if (string.IsNullOrEmpty(anl))
                anl = ServerCache.Instance.Servers.FirstOrDefault()?.anl_url;
            return anl;
        }

        /// <summary>
        /// Once a host is cached, it is returned whatever url is passed. An empty url returns null
        /// without using up a retry attempt.
        /// </summary>
        private static string GetLogHost(in string url)
        {
            if (_logHost != null)
                return _logHost;
            if (string.IsNullOrEmpty(url))
                return null;

            var now = DateTime.Now;
            if (now - _logHostAttempt < ContextIpRetryInterval)
                return null;

            _logHostAttempt = now;
            return _logHost = LocalIpHelper.GetLocalIpFor(url);
        }

        /// <summary>
        /// Falls back to the configured value unchanged if it cannot be turned into a full path.
        /// </summary>
        private static string GetDataPath()
        {
            try
            {
                return Path.GetFullPath(StoragePathHelper.DataFolder);
            }
            catch
            {
                return StoragePathHelper.DataFolder;
            }
        }

        /// <summary>
        /// The timestamp is set before any work, so a step that throws is not retried every second.
        /// The three blocks fail separately: thread and handle counts keep their old values, disk
        /// figures become null and the temperature becomes null.
        /// </summary>
        private static void UpdateSlowState(in DateTime now)
        {
            if (now - _slowStateTime < SlowStateInterval)
                return;

            _slowStateTime = now;

            try
            {
                using var process = Process.GetCurrentProcess();
                _threads = process.Threads.Count;
                _handles = process.HandleCount;
            }
            catch (Exception ex)
            {
                EventsLogger.Error(nameof(EmergencyChannel), ex, "{A8C4E2F1-7B3D-4E96-B5A0-1D9F6C2E8B47}");
            }

            try
            {
                // Takes the ready drive whose root is the longest prefix of DataPath. For
                // "/data/panel", both "/" and "/data" match and "/data" wins. The sizes are then
                // converted to GiB.
                var drive = DriveInfo.GetDrives()
                    .Where(d => d.IsReady && DataPath.StartsWith(d.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(d => d.RootDirectory.FullName.Length)
                    .FirstOrDefault();

                _diskFree = drive?.AvailableFreeSpace is { } free ? free / 1024d / 1024d / 1024d : null;
                _diskTotal = drive?.TotalSize is { } total ? total / 1024d / 1024d / 1024d : null;
            }
            catch (Exception ex)
            {
                _diskFree = _diskTotal = null;
                EventsLogger.Error(nameof(EmergencyChannel), ex, "{6B1D2F84-9E3A-4C57-8A0B-3F5E7C9D1A26}");
            }

            try
            {
                // The temperature is null on other operating systems, when the file is missing,
                // and when its text does not parse.
                _cpuTemperature = RuntimeInformation.IsOSPlatform(OSPlatform.Linux) && File.Exists(ThermalZone) && int.TryParse(File.ReadAllText(ThermalZone).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var raw)
                    ? raw / 1000d
                    : null;
            }
            catch
            {
                _cpuTemperature = null;
            }
        }

        private static string GetContextIp(in DateTime now)
        {
            if (_contextIp != null)
                return _contextIp;

            if (now - _contextIpAttempt < ContextIpRetryInterval)
                return null;

            _contextIpAttempt = now;

            try
            {
                var ip = LocalIpHelper.GetLocalIpFor(PanelActivator.pnl_url);
                if (ip == null || IsLoopback(ip))
                {
                    ip = null;

                    var ips = ServerCache.Instance.Servers
                        .Select(server => LocalIpHelper.GetLocalIpFor(server.anl_url))
                        .Where(i => !string.IsNullOrEmpty(i) && !IsLoopback(i))
                        .Distinct()
                        .ToArray();

                    if (ips.Length != 0)
                        ip = string.Join("; ", ips);
                }

                return _contextIp = ip;
            }
            catch (Exception ex)
            {
                EventsLogger.Error(nameof(EmergencyChannel), ex, "{3E0B6F2C-5D8A-4C1E-9B7F-2A6D4E8C1F05}");
                return null;
            }
        }

        private static bool IsLoopback(string ip)
        {
            // A string that does not parse as an IP address counts as not loopback.
            return IPAddress.TryParse(ip, out var address) && IPAddress.IsLoopback(address);
        }

        /// <summary>
        /// Passes CloseAppHelper a delegate that returns false and reports true to the caller.
        /// </summary>
        public bool Close()
        {
            EventsLogger.Info(this, "Срубаем приложение по команде close.");

            CloseAppHelper.Close(() => false);

            return true;
        }

        /// <summary>
        /// Disconnects the aggregator and saves the active profile's settings first. It then exits
        /// with code 1 inside AggregatorProfileManager.LockSave, so the exit waits for any code
        /// already holding that lock.
        /// </summary>
        public bool Kill()
        {
            EventsLogger.Info(this, "Срубаем приложение по команде emergency/kill.");

            AggregatorManager.Instance.Disconnect();
            StoreManager.StoreSettings(this, AggregatorManager.Instance.ActiveAggregator?.Profile);

            lock (AggregatorProfileManager.LockSave)
            {
                Environment.Exit(1);
            }

            return true;
        }

        public bool CloseChild(int pid)
        {
            EventsLogger.Info(this, $"Закрываю дочерний процесс {pid} по команде веб-панели.");

            return ChildProcessHelper.Close(pid);
        }

        /// <summary>
        /// Returns -1 when the port does not belong to a child process or when no tunnel client
        /// exists for via. Otherwise it returns the tunnel's own result, which also receives the
        /// full list of child ports.
        /// </summary>
        public async Task<int> OpenChildTunnel(int port, int via)
        {
            var ports = ChildProcessHelper.GetPorts();
            if (!ports.Contains(port))
                return -1;

            var tunnel = PanelActivator.GetTunnelClient(via);
            if (tunnel == null)
                return -1;

            return await tunnel.OpenChildTunnel(port, ports);
        }

        /// <summary>
        /// Skips the first element, which is the executable path, and masks secrets through
        /// ParseLaunchParam.
        /// </summary>
        public LaunchParamInfo[] GetLaunchParams()
        {
            return Environment.GetCommandLineArgs()
                .Skip(1)
                .Select(ParseLaunchParam)
                .ToArray();
        }

        public EmulatorPresetInfo[] GetEmulatorPresets()
        {
            // Sorted by name, ignoring case under the current culture. Custom marks presets that
            // DeleteEmulatorConfig may remove.
            return GCEmulator.VirtualChromatograph.Helpers.PresetsManager.GetPresets()
                .Select(f => new EmulatorPresetInfo
                {
                    Name = Path.GetFileNameWithoutExtension(f),
                    Custom = GCEmulator.VirtualChromatograph.Helpers.PresetsManager.IsCustom(f),
                })
                .OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToArray();
        }

        /// <summary>
        /// Returns null on success, or an error code. NotMainMode, UnknownConfig (empty name, no
        /// custom preset with that exact name, or the delete reported false), InUse (a running
        /// emulator uses that config, compared ignoring case) and Failed (exception).
        /// </summary>
        public string DeleteEmulatorConfig(string name)
        {
            if (PanelActivator.WorkMode is not (ServerWorkMode.Main or ServerWorkMode.RaspberryMain))
                return "NotMainMode";

            if (string.IsNullOrEmpty(name) || !GetEmulatorPresets().Any(p => p.Custom && p.Name == name))
                return "UnknownConfig";

            if (EmulatorLauncher.GetEmulators().Any(e => string.Equals(e.config, name, StringComparison.OrdinalIgnoreCase)))
                return "InUse";

            try
            {
                if (!GCEmulator.VirtualChromatograph.Helpers.PresetsManager.DeleteCustomPreset(name))
                    return "UnknownConfig";

                EventsLogger.Info(this, "Удалена конфигурация эмулятора " + name + " по команде веб-панели.");
                return null;
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{3d8a1b52-9c4e-4f0a-b7d6-1e2f5a6c9b04}");
                return "Failed";
            }
        }

        /// <summary>
        /// The checks run in this order: mode, preset, port range 1–65535, then availability.
        /// PortBusy carries BusyBy only when a launched emulator holds the port; when the operating
        /// system reports it unavailable, BusyBy is null.
        /// </summary>
        public EmulatorRunResult RunEmulator(string preset, int gcPort)
        {
            if (PanelActivator.WorkMode is not (ServerWorkMode.Main or ServerWorkMode.RaspberryMain))
                return new EmulatorRunResult { Error = "NotMainMode" };

            if (string.IsNullOrEmpty(preset) || !GetEmulatorPresets().Any(p => p.Name == preset))
                return new EmulatorRunResult { Error = "UnknownPreset" };

            if (gcPort is < 1 or > 65535)
                return new EmulatorRunResult { Error = "InvalidPort" };

            var busyBy = EmulatorLauncher.GetEmulators().FirstOrDefault(e => e.emulatorPort == gcPort);
            if (busyBy != null || !GCEmulator.Communication.Helpers.NetworkUtils.CheckAvailableTcpServerPort(gcPort))
                return new EmulatorRunResult { Error = "PortBusy", BusyBy = busyBy?.config };

            EventsLogger.Info(this, $"Запускаю эмулятор {preset} на порту ГХ {gcPort} по команде веб-панели.");

            return new EmulatorRunResult { Port = EmulatorLauncher.Launch(preset, gcPort) };
        }

        /// <summary>
        /// Returns an empty array outside the main modes. Times use the sortable "s" format that
        /// RunPlayer can read back.
        /// </summary>
        public PlayerIntervalInfo[] GetPlayerIntervals()
        {
            if (PanelActivator.WorkMode is not (ServerWorkMode.Main or ServerWorkMode.RaspberryMain))
                return Array.Empty<PlayerIntervalInfo>();

            return GCEmulator.VirtualChromatograph.LogPlayer.GetIntervals(null, null)
                .Select(i => new PlayerIntervalInfo
                {
                    Type = i.Type,
                    Ip = i.Ip,
                    Start = i.Start.ToString("s"),
                    End = i.End.ToString("s"),
                })
                .ToArray();
        }

        /// <summary>
        /// The start is parsed with the invariant culture. The ranges are written as comma-joined
        /// "start/end" pairs, for example "a/b,c/d", and then parsed by LogPlayer; null ranges give
        /// an empty string.
        /// </summary>
        public EmulatorRunResult RunPlayer(string type, string ip, string start, double speed, int gcPort, PlayerIntervalInfo[] ranges)
        {
            if (PanelActivator.WorkMode is not (ServerWorkMode.Main or ServerWorkMode.RaspberryMain))
                return new EmulatorRunResult { Error = "NotMainMode" };

            if (!DateTime.TryParse(start, CultureInfo.InvariantCulture, DateTimeStyles.None, out var startDate))
                return new EmulatorRunResult { Error = "InvalidStart" };

            var rangesText = string.Join(",", (ranges ?? Array.Empty<PlayerIntervalInfo>()).Select(r => r.Start + "/" + r.End));
            return EmulatorLauncher.RunPlayer(type, ip, startDate, speed, gcPort, GCEmulator.VirtualChromatograph.LogPlayer.ParseRanges(rangesText));
        }

        /// <summary>
        /// Saves right after clearing, so the empty cache is also written to storage.
        /// </summary>
        public bool ClearCache()
        {
            ServerCache.Instance.Clear();
            ServerCache.Instance.Save();
            return true;
        }

        /// <summary>
        /// The counter is raised before the snapshot is built, so the caller's WebClients count
        /// includes itself.
        /// </summary>
        public override Task OnConnectedAsync()
        {
            Interlocked.Increment(ref _clientsCount);
            return Clients.Caller.SendAsync("UpdateServerInfo", GetServerInfo(_lastCpu));
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            Interlocked.Decrement(ref _clientsCount);
            return base.OnDisconnectedAsync(exception);
        }

        /// <summary>
        /// Arguments with no '=', a leading '=', or a leading '/' keep the whole text as Name with
        /// no Value. "--token=abc" gives Name "--token" and Value "***", while "/path=x" stays
        /// whole.
        /// </summary>
        private static LaunchParamInfo ParseLaunchParam(string arg)
        {
            var separator = arg.IndexOf('=');
            if (separator <= 0 || arg.StartsWith("/"))
                return new LaunchParamInfo { Name = arg };

            var name = arg.Substring(0, separator);
            var secret = SecretParams.Any(s => name.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0);

            return new LaunchParamInfo
            {
                Name = name,
                Value = secret ? "***" : arg.Substring(separator + 1),
            };
        }

        /// <summary>
        /// Each value is read once, when Platform is first used, and is then reused by every
        /// snapshot.
        /// </summary>
        private static class Platform
        {
            public static readonly string Os = RuntimeInformation.OSDescription;
            public static readonly string Runtime = RuntimeInformation.FrameworkDescription;
            public static readonly string Architecture = RuntimeInformation.ProcessArchitecture.ToString();
            public static readonly string MachineName = Environment.MachineName;
        }
    }
}
