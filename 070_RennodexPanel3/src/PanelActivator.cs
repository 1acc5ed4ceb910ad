/*
 * Starts the panel process in the work mode chosen from the command line. `Run` picks the mode,
 * sets up logging and GC, and prepares shared server settings. It then starts the parts that mode
 * needs: ModBus, a Raspberry network, a profile with its aggregator and scheduler, the emulator or
 * the log player, and finally the service and tunnel clients. Service and tunnel clients are kept
 * per server URL in two dictionaries that track server-cache add and remove events. Their
 * Connected handlers join the server, record the connection id and tunnel port, and release the
 * wait in `InitServiceClients`. Most state is static, so `GetWorkMode` must set `WorkMode` before
 * anything that reads it runs.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Analytic4.Client.Auth;
using Analytic4.DBClient;
using Analytic4.DBClient.Auth;
using Rennodex.Converter.Logger;
using Rennodex.DataManager.Analytic;
using Rennodex.GCEmulator.VirtualChromatograph;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.ModBusServer.Communication;
using Rennodex.ModBusServer.Model;
using Rennodex.ModBusServer.Model.Panel;
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Panel;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.PowerTools;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using Rennodex.Panel.Instrument.Aggregator.Nc.Helpers;
using Rennodex.Panel.ParamExtensions.Common;
using Rennodex.Panel.ParamExtensions.RaspberryPiPlugin.Helpers;
using Rennodex.Panel3.Communication;
using Rennodex.Panel3.Helpers;
using Rennodex.PowerTools.Helpers;
using Rennodex.PowerTools.Model;
using Rennodex.PowerTools.UpsClients;
using AppType = Rennodex.Panel.Common.Helpers.AppType;
using CommandLine = Rennodex.Panel.Common.Primitives.Helpers.CommandLine;
using EmulatorCommandLine = Rennodex.GCEmulator.VirtualChromatograph.Helpers.CommandLine;

namespace Rennodex.Panel3
{
    internal static class PanelActivator
    {
        /// <summary>
        /// A non-positive `CommandLine.Port` means none was given, so the listener falls back to
        /// 55555; for example, a port of 0 gives 55555 and a port of 6001 gives 6001.
        /// </summary>
        internal static int ListenPort => CommandLine.Port <= 0 ? DefaultPort : CommandLine.Port;

        /// <summary>
        /// A tunnel's port stays at or below zero until its Connected handler has joined and stored
        /// the port the server assigned, so only tunnels that have joined appear here.
        /// </summary>
        internal static int[] TunnelPorts => TunnelClients.Values.Select(c => c.TunnelPort).Where(p=>p>0).ToArray();
        /// <summary>
        /// Looks up the tunnel whose assigned port matches, so a caller can route traffic by port
        /// back to its server connection.
        /// </summary>
        internal static TunnelChannelClient GetTunnelClient(int tunnelPort)
        {
            // Ports at or below zero belong to tunnels that have not joined yet, so matching on
            // them could return an unjoined client; those values give null instead.
            if (tunnelPort <= 0)
                return null;
            return TunnelClients.Values.FirstOrDefault(c => c.TunnelPort == tunnelPort);
        }
        /// <summary>
        /// The single service client created when one server URL is given on the command line.
        /// Saved profiles are pushed through it while it is connected; it stays null in the
        /// per-server-cache setup.
        /// </summary>
        private static ServiceClient _serviceClient;
        /// <summary>
        /// Set only in Emulator mode, once a preset was found.
        /// </summary>
        internal static Chromatograph Chromatograph;
        /// <summary>
        /// Set only in Player mode, when the gc port is present and the log file exists.
        /// </summary>
        internal static LogPlayer Player;
        internal static Preset EmulatorPreset;
        /// <summary>
        /// Chosen once at the start of `Run` and read by nearly every method here, including the
        /// Connected handlers that run later on other threads.
        /// </summary>
        internal static ServerWorkMode WorkMode;
        private const int DefaultPort = 55555;
        
        /// <summary>
        /// Returns true when startup for the chosen mode finished, and false for help output, a
        /// second power monitor, or any exception during startup. In PowerMonitor mode it never
        /// returns after the monitor opens.
        /// </summary>
        public static async Task<bool> Run()
        {
            var removablePaths = RemovableMediaHelper.GetRemovableMediaPaths();
            // Help is handled before any logger, watcher or mode setup, so printing usage has no
            // side effects.
            if (CommandLine.Help)
            {
                Console.WriteLine(CommandLine.GetHelp());
                return false;
            }
            try
            {
                // Must come first: `AdjustLoggers` and every later step branch on `WorkMode`.
                WorkMode = GetWorkMode();
                // Only the two main modes keep `AuthClientWrapper` storage enabled; slave,
                // emulator, player and the other modes turn it off.
                if (!(WorkMode == ServerWorkMode.RaspberryMain || WorkMode == ServerWorkMode.Main))
                    AuthClientWrapper.UseStorage = false;
                AdjustLoggers();
                ErrorsWatcher.Init();
                AdjustGC();
                // The log folder cleanup runs on a pool thread so it does not delay startup.
                PanelThreadHelper.QueueUserWorkItem(
                    () => DirectoryCleaner.Clean(EventsLogger.GetLogFolder(), 30));
                // The "+" line here and the "-" line at the end of `Run` bracket the startup in
                // the log. In Main mode the session id is replaced in between, so the two lines
                // show different ids.
                EventsLogger.Warning(
                    "PanelActivator", "PanelActivator.Run(" + EnvironmentVariables.PANEL_SESSION_ID + ")+");
                // The result is discarded; reading `Instance` here makes the data manager exist
                // before mode-specific setup.
                var x = AnalyticDataManager.Instance;
                MemoryWatcher.Init(WorkMode.ToString() ?? "");
                // The power monitor branch returns before culture, serializer and `PrepareServer`
                // setup, so none of those apply in this mode.
                if (WorkMode == ServerWorkMode.PowerMonitor)
                {
                    // The named mutex lets only one power monitor run per machine. `WaitOne(0)`
                    // does not block: if another process holds it, this one gives up its handle
                    // and stops.
                    var mutex = new Mutex(false, "LinuxPowerMonitorLauncher");
                    try
                    {
                        if (!mutex.WaitOne(0))
                        {
                            mutex.Dispose();
                            return false;
                        }
                    }
                    catch { }
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    {
                        _powerMonitorServer = new PowerMonitorServer(settings => new LinuxUPSPresenter(settings));
                        _powerMonitorServer.Open();
                    }
                    // A delay of -1 waits forever, which keeps this process alive while the power
                    // monitor server runs.
                    await Task.Delay(-1);
                    return false;
                }

                CultureHelper.SetCulture(CultureInfo.InvariantCulture);
                UpdateDistributives.BuildLinuxDistributiveInBackground();
                JavaSerializer.Serializer = new LocalJsonSerializer();

                GlobalFlagsManager.Instance.StartDate = DateTime.Now;

                EventsLogger.Info("PanelActivator", $"Сервер запущен в режиме {WorkMode}");
                PrepareServer();

                // Each mode does its own setup and then jumps with `goto case` to Super. There
                // `InitServiceClients` runs once for every mode; for example, Main runs ModBus,
                // the diagnostic cleaner and possibly the power monitor launcher, and then the
                // service clients.
                switch (WorkMode)
                {
                    case ServerWorkMode.Main:
                        // A fresh session id per Main start, in 32 hex digits without dashes.
                        EnvironmentVariables.PANEL_SESSION_ID = Guid.NewGuid().ToString("N");
                        RunModBus();
                        DiagnosticCleanerEx.Start();
                        // A stand-alone Main on Linux does not launch the separate power monitor
                        // process.
                        if (!CommandLine.StandAlone &&
                            RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                            LinuxPowerMonitorLauncher.Run();
                        goto case ServerWorkMode.Super;
                    case ServerWorkMode.RaspberryMain:
                        // Raspberry network state is kept in the data directory, or next to the
                        // binaries when no data directory was given.
                        RaspberryNetwork.StateDirectory = string.IsNullOrEmpty(CommandLine.data_dir)
                            ? AppContext.BaseDirectory
                            : CommandLine.data_dir;
                        RaspberryNetwork.RecoverPending();
                        DeviceProxy.Run();
                        RaspberryChannel.Init();
                        DiagnosticCleanerEx.Start();
                        goto case ServerWorkMode.Super;
                    case ServerWorkMode.Slave:
                        GlobalFlagsManager.Instance.AppType = AppType.Panel;
                        // Profile start, MSD channel, ModBus slave and error manager run on a pool
                        // thread, while the analog transmitter and the service clients start at
                        // once. These steps depend on each other in order: the profile must be
                        // running first, and the front channel reuses the slave that was just
                        // created.
                        PanelThreadHelper.QueueUserWorkItem(() =>
                        {
                            var profile = RunProfile();
                            MsdChannel.Init();
                            SubscribePowerMonitor();
                            ModBusChannel.Slave = ModBusSlaveManager.Run(profile).ModBusSlave;
                            ModBusFrontChannel.ModBusSlave = ModBusChannel.Slave;
                            GlobalErrorManager.Run(profile);
                            ModBusCommandExecutorProvider.CommandExecutor = new ModBusCommandExecutor();
                        });
                        RunAnalogTransmitter();
                        goto case ServerWorkMode.Super;
                    case ServerWorkMode.RaspberrySlave:
                        RunProfile();
                        goto case ServerWorkMode.Super;
                    case ServerWorkMode.Emulator:
                        RunEmulator();
                        goto case ServerWorkMode.Super;
                    case ServerWorkMode.Player:
                        RunPlayer();
                        goto case ServerWorkMode.Super;
                    case ServerWorkMode.Super:
                    case ServerWorkMode.Unknown:
                        InitServiceClients();
                        break;
                    default:
                        // Only PowerMonitor reaches here, and it has already returned above, so
                        // any new enum value that is not handled fails startup through the catch
                        // below.
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception ex)
            {
                EventsLogger.Error("PanelActivator", ex, "{5CAEE741-279E-4F9E-88AA-83185B56AA50}");
                return false;
            }
            EventsLogger.Warning("PanelActivator", "PanelActivator.Run(" + EnvironmentVariables.PANEL_SESSION_ID + ")-");
            return true;
        }

        /// <summary>
        /// With a single server URL on the command line, the method creates one service client and
        /// waits up to 5 s for its first join before opening the tunnel. Without one, it follows
        /// the server cache and keeps one client pair per cached server.
        /// </summary>
        private static void InitServiceClients()
        {
            if (!string.IsNullOrEmpty(CommandLine.pnl_url))
            {
                // Reset first so that a signal left over from an earlier join cannot let the wait
                // below pass early.
                ServiceChannelCreated.Reset();
                CreateServiceClient(WorkMode);
                // `ServiceClientConnected` sets the event after its join. If no client is created
                // (Raspberry, or a mode with no client info), this waits the full 5 s and then
                // goes on.
                ServiceChannelCreated.WaitOne(5000);
                CreateTunnelClient(WorkMode);
            }
            else
            {
                // Subscribing before the initial pass means servers added to the cache later also
                // get clients through `OnAddNewServer`.
                ServerCache.Instance.OnAddServer += OnAddNewServer;
                ServerCache.Instance.OnRemoveServer += OnRemoveServer;
                CreateServiceClients(WorkMode);
            }
        }

        private static void RunModBus()
        {
            ModBusManager.Run();
        }
        /// <summary>
        /// Failures are logged and not rethrown, so a broken analog transmitter does not stop Slave
        /// startup.
        /// </summary>
        private static void RunAnalogTransmitter()
        {
            try
            {
                EventsLogger.Info(nameof(PanelActivator), "Запуск AnalogTransmitter");
                // Settings are saved right after `Initialize`.
                AnalogTransmitter.AnalogTransmitterManager.Instance.Initialize();
                AnalogTransmitter.AnalogTransmitterManager.Instance.SaveSettings();
                AnalogTransmitterChannel.Init();
                EventsLogger.Info(nameof(PanelActivator), "AnalogTransmitter запущен");
            }
            catch (Exception ex)
            {
                EventsLogger.Error(nameof(PanelActivator), ex, "{9C4B2121-D803-4642-AD0E-21C440C72912}");
            }
        }

        private static void SubscribePowerMonitor()
        {

            EventsLogger.Info(nameof(PanelActivator), "Подписываюсь на события PowerMonitor");
            // A shutdown notice from the power monitor shuts this machine down through
            // `ShutdownHelper`; the event argument is ignored.
            PowerMonitorClient.Instance.OnShutdown += _ => ShutdownHelper.Shutdown();
        }

        private static void AdjustGC()
        {
            // The timer fires at once and then every 10,000 ms. `CompactOnce` is set again on each
            // tick because the runtime resets it after the next blocking full collection, so each
            // forced collection also compacts the large object heap.
            PanelThreadHelper.CreateTimer(() =>
            {
                GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                GCSettings.LatencyMode = GCLatencyMode.SustainedLowLatency;
                GC.Collect();
            }).Change(0, 10000);
        }

        /// <summary>
        /// Used as the time source for `PrecisionTimeHelper` on non-Raspberry profiles; it returns
        /// the database server's time, or null.
        /// </summary>
        private static DateTime? PrecisionTimeHelperSynchronize()
        {
            var dbClient = new DBClientWrapper(ChromatogramUploader.DBUrl);
            return dbClient.Time();
        }

        /// <summary>
        /// Service clients keyed by server `pnl_url`. Writes go through the indexer, so a second
        /// client for the same URL replaces the first entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ServiceClient> ServiceClients = new ConcurrentDictionary<string, ServiceClient>();
        /// <summary>
        /// Tunnel clients keyed by server `pnl_url`. `AddTunnelClient` removes and closes any
        /// existing entry before adding a new one.
        /// </summary>
        private static readonly ConcurrentDictionary<string, TunnelChannelClient> TunnelClients = new ConcurrentDictionary<string, TunnelChannelClient>();
        /// <summary>
        /// Signalled by `ServiceClientConnected` once a service join has completed;
        /// `InitServiceClients` waits on it.
        /// </summary>
        private static readonly ManualResetEvent ServiceChannelCreated = new ManualResetEvent(false);

        /// <summary>
        /// Создает клиентов, необходимых для указанного режима работы
        /// </summary>
        private static void CreateServiceClients(ServerWorkMode workMode)
        {
            // Client info comes from the static `WorkMode`. A null info means the mode has no
            // server clients, so nothing is created.
            var info = ToClientInfo(WorkMode);
            if (info == null)
                return;
            // Raspberry instances never open service or tunnel clients to cached servers.
            if (!CommandLine.Raspberry)
            {
                foreach (var serverInfo in ServerCache.Instance.Servers)
                {
                    ServiceClients[serverInfo.pnl_url] = CreateServiceClient(serverInfo, info, workMode);
                    AddTunnelClient(serverInfo, workMode);
                }
            }

        }

        /// <summary>
        /// Creates the single service client for the command-line server URL, paired with the
        /// shared auth URL.
        /// </summary>
        private static void CreateServiceClient(ServerWorkMode workMode)
        {
            var info = ToClientInfo(WorkMode);
            if (info == null)
                return;
            if (!CommandLine.Raspberry)
            {
                if (!string.IsNullOrEmpty(pnl_url))
                    _serviceClient = CreateServiceClient(new ServerInfo { pnl_url = pnl_url, auth_url = ChromatogramUploader.AuthUrl }, info, workMode);
            }
        }

        /// <summary>
        /// Tunnel counterpart of the single-URL service client, again with the shared auth URL.
        /// </summary>
        private static void CreateTunnelClient(ServerWorkMode workMode)
        {
            if (!string.IsNullOrEmpty(pnl_url))
                AddTunnelClient(new ServerInfo { pnl_url = pnl_url, auth_url = ChromatogramUploader.AuthUrl }, workMode);
        }

        /// <summary>
        /// Only Main and Slave open tunnels, and only when not on a Raspberry and not stand-alone;
        /// for example, a stand-alone Slave gets a service client but no tunnel.
        /// </summary>
        private static bool TunnelNeeded(ServerWorkMode workMode)
        {
            if (CommandLine.Raspberry || CommandLine.StandAlone)
                return false;
            return workMode == ServerWorkMode.Slave || workMode == ServerWorkMode.Main;
        }

        private static void AddTunnelClient(ServerInfo serverInfo, ServerWorkMode workMode)
        {
            // The old tunnel for this URL is closed before the checks below. If the mode then
            // needs no tunnel, the server ends up with none.
            RemoveTunnelClient(serverInfo.pnl_url);
            var info = ToClientInfo(workMode);
            if (info == null)
                return;
            if (!TunnelNeeded(workMode))
                return;
            if (!string.IsNullOrEmpty(serverInfo.pnl_url))
                TunnelClients[serverInfo.pnl_url] = CreateTunnelClient(serverInfo, info, workMode);
        }

        private static void RemoveTunnelClient(string url)
        {
            if (string.IsNullOrEmpty(url))
                return;
            // `TryRemove` makes sure only one caller gets to close a given client, even when add
            // and remove events overlap.
            if (TunnelClients.TryRemove(url, out var client))
            {
                // The handler is detached before closing, so the close does not trigger a rejoin
                // through `TunnelClientConnected`.
                client.Connected -= TunnelClientConnected;
                // Blocks until the close finishes, so a replacement tunnel for the same URL is
                // opened only after the old one is gone.
                client.Close().Wait();
            }
        }

        /// <summary>
        /// Maps a work mode to the identity sent when joining a server. Super and Main join as the
        /// main instance. Slave joins with its profile id, port and user id. Every other listed
        /// mode gets null, which callers read as "create no client".
        /// </summary>
        private static ServiceClientInfo ToClientInfo(ServerWorkMode workMode)
        {
            switch (workMode)
            {
                case ServerWorkMode.Super:
                case ServerWorkMode.Main:
                    return ServiceClientInfo.Main;
                case ServerWorkMode.RaspberryMain:
                    return null;
                case ServerWorkMode.Slave:
                    return ServiceClientInfo.Slave(CommandLine.ProfileId, false, CommandLine.Port, CommandLine.UserId);
                case ServerWorkMode.RaspberrySlave:
                    return null;
                case ServerWorkMode.Emulator:
                case ServerWorkMode.Unknown:
                case ServerWorkMode.Player:
                    return null;
                default:
                    // PowerMonitor has no case here and would throw, but `Run` returns before any
                    // client is created in that mode.
                    throw new ArgumentOutOfRangeException(nameof(workMode), workMode, null);
            }
        }

        /// <summary>
        /// Installs the shared delegates and settings that profiles, aggregators and messaging use
        /// later. It runs for every mode except PowerMonitor, before any mode-specific start.
        /// </summary>
        private static void PrepareServer()
        {
            EventsLogger.Info(nameof(PrepareServer), "+");
            // A profile counts as connected when it runs as a local process or is attached through
            // the service channel.
            AggregatorProfile.IsConnectedGetter = s => ProfileLauncher.IsProfileConnected(s, out _) || ServiceChannel.IsProfileConnected(s);
            // Off by default; `RunProfile` turns it on for the slave processes that run a profile.
            DiagnosticLog.WriteBinaryLog = false;
            GlobalFlagsManager.Instance.Port = CommandLine.Port;
            // True only when the active aggregator has an active, connected instrument that uses
            // the PM3 plugin. The null checks make it false when no aggregator or engine exists
            // yet.
            GlobalFlagsManager.Instance.IsAnyGcFoundGetter = () => AggregatorManager.Instance?.ActiveAggregator?.Engine is { } engine && engine.Instruments.Any(i => i.Key.IsActive && i.Key.PluginId == "PM3" && i.Value.IsConnected);
            CommonMsg.MessageDelegate = MsgHelper.SendMessage;
            CommonMsg.RecMessageDelegate = MsgHelper.SendRecMessage;
            // The port range comes from "low-high" text; for example, "7000-7100" gives [7000,
            // 7100], and without the option it is [5000, 6000]. A non-numeric part makes
            // `int.Parse` throw, which `Run` catches and which ends startup.
            GlobalFlagsManager.Instance.PortRange = string.IsNullOrEmpty(CommandLine.PortRange)
                ? new[] { 5000, 6000 }
                : CommandLine.PortRange.Split("-").Select(p => int.Parse(p)).ToArray();
            // A default profile is created only on an empty profile list, so restarting with the
            // same option does not add duplicates.
            if (!AggregatorProfileManager.Profiles.Any() && !string.IsNullOrEmpty(CommandLine.DefaultProfileIp))
                CreateDefaultProfile();
            ParamsToProxyConverter.ToParamsConverter = ParamsConverter.ToParams;
            ParamsToProxyConverter.ToProxyConverter = ParamsConverter.ToProxy;
            Analytic3DataPath.TmpRoot = CommandLine.data_dir;
            EventsLogger.Info(nameof(PrepareServer), "-");
        }

        /// <summary>
        /// Called by the server cache when a server is added or updated. Any existing client for
        /// the URL is closed and detached first, and then a fresh service client and tunnel are
        /// built.
        /// </summary>
        private static void OnAddNewServer(ServerInfo serverInfo)
        {
            if (ServiceClients.TryGetValue(serverInfo.pnl_url, out var old))
            {
                old.Close().Wait();
                old.Connected -= ServiceClientConnected;
                ServiceClients.TryRemove(serverInfo.pnl_url, out _);
            }
            var info = ToClientInfo(WorkMode);
            // In modes with no client info, the old client is still removed but no new one is
            // made.
            if (info == null)
                return;
            ServiceClients[serverInfo.pnl_url] = CreateServiceClient(serverInfo, ToClientInfo(WorkMode), WorkMode);
            AddTunnelClient(serverInfo, WorkMode);
        }

        /// <summary>
        /// Closes and forgets both the service client and the tunnel for the removed server URL.
        /// </summary>
        private static void OnRemoveServer(ServerInfo serverInfo)
        {
            if (ServiceClients.TryGetValue(serverInfo.pnl_url, out var old))
            {
                old.Close().Wait();
                old.Connected -= ServiceClientConnected;
                ServiceClients.TryRemove(serverInfo.pnl_url, out _);
            }
            RemoveTunnelClient(serverInfo.pnl_url);
        }

        /// <summary>
        /// Options are checked in a fixed priority order, so the first match wins. For example,
        /// giving both a player log and an emulator config gives Player, and `Main` with
        /// `Raspberry` gives RaspberryMain. Without any of these options, the mode is Unknown,
        /// which still runs `InitServiceClients`.
        /// </summary>
        private static ServerWorkMode GetWorkMode()
        {
            if (CommandLine.PowerMonitor)
                return ServerWorkMode.PowerMonitor;
            if (!string.IsNullOrEmpty(CommandLine.PlayerLog))
                return ServerWorkMode.Player;
            if (!string.IsNullOrEmpty(EmulatorCommandLine.EmulatorConfig))
                return ServerWorkMode.Emulator;
            if (CommandLine.Super)
                return ServerWorkMode.Super;
            if (CommandLine.Main)
                return CommandLine.Raspberry ? ServerWorkMode.RaspberryMain : ServerWorkMode.Main;
            if (!string.IsNullOrEmpty(CommandLine.ProfileId))
                return CommandLine.Raspberry ? ServerWorkMode.RaspberrySlave : ServerWorkMode.Slave;
            return ServerWorkMode.Unknown;
        }

        /// <summary>
        /// Loads the emulator preset by name, builds a virtual chromatograph from its stored
        /// configuration, and starts it. Returns false without starting anything when no preset is
        /// found.
        /// </summary>
        private static bool RunEmulator()
        {
            var preset = PresetsManager.GetPreset(EmulatorCommandLine.EmulatorConfig);
            if (preset == null)
                return false;
            EmulatorPreset = preset;
            Chromatograph = new Chromatograph();
            EmulatorJournal.Attach(Chromatograph);
            // An explicit serial number from the emulator command line replaces the
            // chromatograph's default one.
            if (!string.IsNullOrEmpty(EmulatorCommandLine.EmulatorSerial))
                Chromatograph.SerialNumber = EmulatorCommandLine.EmulatorSerial;
            SignalChannel.CachedChannels = preset.PresetChannels.ToArray();
            // The preset keeps the chromatograph configuration as bytes, which are read back
            // through a memory stream.
            Chromatograph.Deserialize(new MemoryStream(preset.ChromatographConfig));
            Chromatograph.Start();
            return true;
        }

        /// <summary>
        /// Replays a recorded log toward the gc port. Returns false when no gc port was given or
        /// the log file does not exist.
        /// </summary>
        private static bool RunPlayer()
        {
            if (EmulatorCommandLine.GcPort is not { } gcGcPort || !File.Exists(CommandLine.PlayerLog))
                return false;
            // A start time or speed that cannot be parsed is left at its default,
            // `DateTime.MinValue` or 0, and passed on to the player as is.
            DateTime.TryParse(CommandLine.PlayerStart, CultureInfo.InvariantCulture, DateTimeStyles.None, out var start);
            double.TryParse(CommandLine.PlayerSpeed, NumberStyles.Float, CultureInfo.InvariantCulture, out var playerSpeed);

            Player = LogPlayer.Run(CommandLine.PlayerLog, start, playerSpeed, gcGcPort, LogPlayer.ParseRanges(CommandLine.PlayerRanges));
            return true;
        }

        /// <summary>
        /// Reads and writes go to different places: reads return the command-line URL, while writes
        /// store the URL in the profile settings and save them at once.
        /// </summary>
        internal static string pnl_url
        {
            get => CommandLine.pnl_url;
            set
            {
                AggregatorProfileManager.Profiles.Storage["pnl_url"] = value;
                AggregatorProfileManager.Profiles.SaveSettings();
            }
        }

        private static ServiceClient CreateServiceClient(ServerInfo serverInfo, ServiceClientInfo info, ServerWorkMode workMode)
        {
            var client = new ServiceClient(serverInfo.pnl_url + @"/service");
            if (workMode == ServerWorkMode.Slave)
            {
                var _ = AuthClientWrappers.Instance[serverInfo.auth_url];
            }
            client.Open();
            client.Connected += ServiceClientConnected;
            return client;
        }

        /// <summary>
        /// Connects to the server's "/tunnel" endpoint. The handler is attached before `Open`, so
        /// the first connection also triggers a join.
        /// </summary>
        private static TunnelChannelClient CreateTunnelClient(ServerInfo serverInfo, ServiceClientInfo info, ServerWorkMode workMode)
        {
            var client = new TunnelChannelClient(serverInfo.pnl_url + @"/tunnel");
            client.Connected += TunnelClientConnected;
            client.Open();
            return client;
        }

        /// <summary>
        /// Runs on every tunnel (re)connect: joins the server under this instance's identity and
        /// stores the assigned tunnel port. That port is what makes the tunnel show up in
        /// `TunnelPorts`.
        /// </summary>
        private static void TunnelClientConnected(SignalClient signalClient)
        {
            try
            {
                var tunnelClient = signalClient as TunnelChannelClient;
                // The server URL is the tunnel URL with "/tunnel" removed, the reverse of
                // `CreateTunnelClient`.
                var serverInfo = tunnelClient?.Url.Replace(@"/tunnel", "");
                var clientInfo = ToClientInfo(WorkMode);
                clientInfo.ServerUrl = serverInfo;
                // Blocks this handler until the join answer arrives. A null answer leaves the
                // tunnel port unset.
                var joinResult = tunnelClient?.Join(clientInfo, serverInfo).Result;
                if (joinResult == null)
                    return;
                tunnelClient.TunnelPort = joinResult.TunnelPort;
                if (WorkMode == ServerWorkMode.Slave)
                    GlobalFlagsManager.Instance.ServerTunnelPort = joinResult.TunnelPort;
                EventsLogger.Info(nameof(TunnelChannelClient), $@"TunnelClient connected ConnectionId: {joinResult.ConnectionId} TunnelPort: {joinResult.TunnelPort}");
            }
            catch (Exception ex)
            {
                EventsLogger.Error(nameof(Program), ex, "{ADE592B7-7D2E-4F11-8668-054212C33F2A}");
            }
        }

        /// <summary>
        /// Runs on every service (re)connect. It joins with this instance's identity, the cached
        /// profile ids with last-use dates, and the local IP that faces the server, then stores the
        /// connection id and releases the `InitServiceClients` wait.
        /// </summary>
        private static void ServiceClientConnected(SignalClient signalClient)
        {
            try
            {
                var client = signalClient as ServiceClient;
                var url = client?.Url.Replace(@"/service", "");
                var info = ToClientInfo(WorkMode);
                info.ServerUrl = url;
                info.CachedProfiles = AggregatorProfileManager.Profiles.Select(p => new CachedProfile
                {
                    Id = p.Id,
                    LastUsingDate = p.LastUsingDate
                }).ToList();
                info.LocalIpAddress = LocalIpHelper.GetLocalIpFor(url);
                // A null join answer is stored as an empty connection id.
                GlobalFlagsManager.Instance.ServiceChannelConnectionId = client?.Join(info, url).Result ?? "";
                ServiceChannelCreated.Set();
                // Only a main instance starts the local server update manager for the connected
                // server.
                if (WorkMode == ServerWorkMode.Main && !string.IsNullOrEmpty(url))
                    LocalServerUpdateManager.Run(client, url);
                {
                    // Slave and Emulator check the server version on a pool thread, so the connect
                    // handler is not held up by the check. A failed check shows an update prompt.
                    if (WorkMode == ServerWorkMode.Slave || WorkMode == ServerWorkMode.Emulator)
                    {
                        if (!string.IsNullOrEmpty(url))
                            PanelThreadHelper.QueueUserWorkItem(() =>
                            {
                                GlobalFlagsManager.Instance["ServerVersion"] = LocalServerUpdater.GetServerInfo(url)?.version;
                                if (!LocalServerUpdater.CheckVersion(url))
                                    MessageHelper.ShowMessage("Update required. Please close all active profiles.", Ph.P());
                            });
                    }
                }
            }
            catch (Exception ex)
            {
                EventsLogger.Error(nameof(PanelActivator), ex, "{70fdd6bb-a43c-450b-a611-a8f64d397772}");
            }
        }

        /// <summary>
        /// Starts the profile named on the command line in this process: uploads, optional token
        /// login, aggregator connection with its scheduler, and save forwarding. Returns the
        /// profile, or null when the id is unknown; in that case only the self-killer may start.
        /// </summary>
        private static AggregatorProfile RunProfile()
        {
            EventsLogger.Info(nameof(RunProfile), "+");
            EventsLogger.Info(
                nameof(RunProfile),
                ParamExtensionPluginManager.Instance.Plugins.FirstOrDefault()?.Id);
            DiagnosticLog.WriteBinaryLog = true;
            AggregatorChannel.InitMessageService();
            // The chromatogram upload manager is not started when the scheduler-free environment
            // flag is set.
            if (!EnvironmentVariables.SCHEDULER_FREE)
                ChromatogramUploadManager.Instance.Start();
            EventsLogger.Info(nameof(PanelActivator), "Запуск профиля " + CommandLine.ProfileId);
            var profile = AggregatorProfileManager.Profiles[CommandLine.ProfileId];
            if (profile != null)
            {
                GlobalFlagsManager.Instance["ProfileName"] = profile.Name;
                if (!CommandLine.Raspberry && !string.IsNullOrEmpty(CommandLine.Token)) // Обрабатываем токен только на локальной панели.
                {
                    // The command-line token is stored encrypted. It is decrypted, refreshed
                    // against the auth URL, and the short token of the refreshed key is used to
                    // log in; if refresh gives no key, the profile runs without login.
                    var tokenFromCrypt = AuthClientWrapper.DecryptToken(CommandLine.Token);
                    var refreshedToken = AuthClientWrapper.RefreshToken(tokenFromCrypt, ChromatogramUploader.AuthUrl);
                    if (refreshedToken.Key != null)
                        AuthClientWrappers.Instance[ChromatogramUploader.AuthUrl].Login(refreshedToken.Key.ShortToken);
                    else
                        EventsLogger.Info(nameof(PanelActivator), "Токен не прошёл проверку, профиль работает без авторизации");
                }

                // Saves of this profile are sent to the server, but only through the single
                // command-line service client and only while it is connected. Saves of other
                // profiles are ignored.
                AggregatorProfileManager.Profiles.OnProfileSaved += savedProfile =>
                {
                    if (_serviceClient is { IsConnected: true } && savedProfile.Id == profile.Id)
                        _serviceClient.SaveProfile(savedProfile);
                };
                ProfileStorage.Instance.Profile = profile.CommonSettings;
                EventsLogger.Debug(nameof(PanelActivator), "Подключаем профиль " + profile.Name);
                {
                    // Every aggregator the manager creates gets a scheduler, and it is disposed
                    // when that aggregator is finalized. Both hooks are set before `Connect` so
                    // they apply to the first aggregator too.
                    AggregatorManager.Instance.AggregatorInitializer = (Aggregator aggregator) => CreateScheduler();
                    AggregatorManager.Instance.AggregatorFinalizer = (Aggregator aggregator) => (aggregator.Scheduler as IDisposable)?.Dispose();
                    AggregatorManager.Instance.Connect(profile);
                }
                // Read after `Connect`, so the engine is the one just connected. Only on a
                // Raspberry slave does an engine shutdown power off the device; failures to start
                // the command are ignored.
                AggregatorManager.Instance.ActiveAggregator.Engine.OnShutdown += e =>
                {
                    if (WorkMode == ServerWorkMode.RaspberrySlave)
                    {
                        try
                        {
                            Process.Start("shutdown", "now");
                        }
                        catch { }
                    }
                };
                // On non-Raspberry panels, time synchronization uses the database server's clock.
                if (!CommandLine.Raspberry)
                    PrecisionTimeHelper.OnSynchronize += PrecisionTimeHelperSynchronize;
            }
            // Skipped when the uncloseable option is set.
            if(!CommandLine.UnCloseable)
                SelfKiller.Start();
            EventsLogger.Info(nameof(RunProfile), "-");
            return profile;
        }

        /// <summary>
        /// Created only in PowerMonitor mode on Linux and kept here for the life of the process.
        /// </summary>
        private static PowerMonitorServer _powerMonitorServer;

        /// <summary>
        /// Called through `AggregatorInitializer`; it ignores the aggregator passed in and builds
        /// the scheduler for the active aggregator's engine.
        /// </summary>
        private static void CreateScheduler()
        {
            var engine = AggregatorManager.Instance.ActiveAggregator.Engine;
            var scheduler = SchedulerChannel.Init(engine.Aggregator);
            engine.Aggregator.Scheduler = scheduler;
        }

        private static void DestroyScheduler()
        {
            // Null-safe counterpart of `CreateScheduler`; disposes the scheduler only if it is
            // disposable.
            var engine = AggregatorManager.Instance.ActiveAggregator.Engine;
            (engine?.Aggregator?.Scheduler as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Sets up console, file and remote logging according to the command line and the mode. It
        /// runs before `PrepareServer` and relies on `WorkMode` being set already.
        /// </summary>
        private static void AdjustLoggers()
        {
            EventsLogger.CreateFile = false;
            // Console output takes a flag that is false on a Raspberry and true elsewhere.
            EventsLogger.AddAuxLogger(new ConsoleLogger(!CommandLine.Raspberry));
            // Raspberry writes a log file only on request, while other panels always do. The
            // prefix is "main_" for Main and "powerMon_" for the power monitor; otherwise it is
            // "slave_" plus a new GUID, so each slave process writes its own file.
            if (CommandLine.LogFile && CommandLine.Raspberry)
                EventsLogger.AddAuxLogger(new GlobalLogWrapper(7,
                    CommandLine.Main ? "main_" : CommandLine.PowerMonitor ? "powerMon_" : "slave_" + Guid.NewGuid().ToString("N")));
            if (!CommandLine.Raspberry)
            {
                EventsLogger.AddAuxLogger(new GlobalLogWrapper(7, CommandLine.Main ? "main_" : CommandLine.PowerMonitor ? "powerMon_" : "slave_" + Guid.NewGuid().ToString("N")));
                // With a server URL, the panel logs remotely to the command-line log URL, tagged
                // "p4c" with host, user and "name_id" of its profile. When the profile id is
                // unknown, a placeholder "Main Local Server" profile with an empty name is used.
                if (!string.IsNullOrEmpty(pnl_url))
                {
                    {
                        var profile = AggregatorProfileManager.Profiles[CommandLine.ProfileId] ?? new AggregatorProfile
                        {
                            Id = "Main Local Server",
                            Name = ""
                        };
                        var host = LocalIpHelper.GetLocalIpFor(CommandLine.pnl_url);
                        // Both URLs must parse as absolute URIs; otherwise no remote logger is
                        // added.
                        if (Uri.TryCreate(CommandLine.log_url, UriKind.Absolute, out _) && Uri.TryCreate(CommandLine.auth_url, UriKind.Absolute, out _))
                        {
                            EventsLogger.AddAuxLogger(new RennodexAuxLogger(CommandLine.log_url, CommandLine.auth_url,
                                () => new RennodexAuxLogger.stream { app = "p4c", host = host, user = CommandLine.UserId, profile = profile?.Name + "_" + profile?.Id }));
                            EventsLogger.Info(nameof(Program), "Added AuxLogger for " + CommandLine.pnl_url + "\r\nSelf IP: " + host);
                        }
                    }
                }
                else if (WorkMode == ServerWorkMode.Main)
                {
                    // A Main instance without a server URL adds one "p4cm" remote logger per
                    // cached server that has absolute log and auth URLs. The host is the local IP
                    // facing that server's analytic URL.
                    foreach (var server_info in ServerCache.Instance.Servers)
                    {
                        if (Uri.TryCreate(server_info.log_url, UriKind.Absolute, out _) && Uri.TryCreate(server_info.auth_url, UriKind.Absolute, out _))
                        {
                            var host = LocalIpHelper.GetLocalIpFor(server_info.anl_url);
                            EventsLogger.AddAuxLogger(new RennodexAuxLogger(server_info.log_url, server_info.auth_url,
                                () => new RennodexAuxLogger.streamBase() { app = "p4cm", host = host }));
                            EventsLogger.Info(nameof(Program), "Added AuxLogger for " + server_info.log_url + "\r\nSelf IP: " + host);
                        }
                    }
                }
                if (CommandLine.nginxip == IPAddress.Any.ToString() && Uri.TryCreate(CommandLine.log_url, UriKind.Absolute, out _) && Uri.TryCreate(CommandLine.auth_url, UriKind.Absolute, out _))
                {
                    var profile = AggregatorProfileManager.Profiles[CommandLine.ProfileId] ?? new AggregatorProfile
                    {
                        Id = "Main Server Super",
                        Name = ""
                    };
                    var host = LocalIpHelper.GetLocalIpFor(CommandLine.log_url);
                    EventsLogger.AddAuxLogger(new RennodexAuxLogger(CommandLine.log_url, CommandLine.auth_url,
                        () => new RennodexAuxLogger.streamBase { app = "p4s", host = host }));
                    EventsLogger.Info(nameof(Program), "Added AuxLogger for " + CommandLine.log_url + "\r\nSelf IP: " + host);
                }
            }
            EventsLogger.Info("Main", "Runtime: " + RuntimeInformation.FrameworkDescription);
            EventsLogger.Info("Main", "OS: " + RuntimeInformation.OSDescription);
            // Errors from panel worker threads are routed into the event log from here on.
            PanelThreadHelper.ErrorLogger = e => EventsLogger.Error("ThreadHelper Error", e, ""); 
            EventsLogger.Direct("---------------------------------------------------------------------------------------------------");
            // Each command-line argument is printed on its own line after "- ".
            EventsLogger.Info("Main", "Панель запущена со следующими параметрами: \r\n{0}",
                string.Join("\r\n- ", Environment.GetCommandLineArgs()), ConsoleColor.Magenta);

            EventsLogger.Info("Main", "DefaultProfileIp = {0}", CommandLine.DefaultProfileIp);
        }

        private static void CreateDefaultProfile()
        {
            if (!IPEndPoint.TryParse(CommandLine.DefaultProfileIp, out var ep))
                return;
            var profile = new AggregatorProfile
            {
                Id = Guid.NewGuid().ToString("N"),
                Name = ep.Port == 2010 ? "GC" : "MSD",
                StartChannelsCount = 1
            };
            // The profile is added to the list before it is filled in. It is saved only at the
            // end, once it has its instrument and session.
            AggregatorProfileManager.Profiles.Add(profile);
            var instrument = new InstrumentInfo();
            instrument.IsActive = true;
            instrument.PluginId = ep.Port == 2010 ? "PM3" : "Rennodex.Panel.MsdOld";
            instrument.Name = ep.Port == 2010 ? "GC PM3" : "MSD";
            instrument.ConnectionSettings = Serializer.SerializeToStrig(new ConnectionParameters
            {
                IsMsdOn = false,
                Port = ep.Port,
                Address = (uint)ep.Address.Address,
                DeviceType = DeviceType.Ascetic
            });
            profile.Instruments.Add(instrument);
            var session = new AggregatorSession();
            profile.Sessions.Add(session);
            // A single session with an analysis time of 1 is added.
            session.AnalysisTime = 1;
            EventsLogger.Info(nameof(Program), $"Default profile created. IP address: {ep}");
            AggregatorProfileManager.Profiles.Save(profile);
        }
    }
}
