/*
 * Runs a single TCP forwarding server (ReverseTcpProxy) for the panel, and keeps its accepted
 * settings, their source, its start time and its last start error in static fields. At startup,
 * Run loads the settings from the file, or from the command line if there is no file, and starts
 * the proxy. Apply validates new settings, restarts the proxy and only then saves them to the
 * file. ResetToLaunch deletes the file and restarts with the command-line settings. Restart and
 * SendToDevice share one semaphore, so a frame is not sent while the proxy is being stopped or
 * replaced, and proxy state changes are passed on through StateChanged.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.ParamExtensions.RaspberryPiPlugin.Helpers;

namespace Rennodex.Panel3.Helpers;

/// <summary>
/// Прокси прибора: сервер принимает подключения клиентов и каждое перенаправляет на выбранный прибор.
///
/// Задание берётся из файла <see cref="DeviceProxySettings"/>, а если файла нет — из командной строки.
///
/// Пример: proxy_target=192.168.1.6:502 proxy_port=5300
/// </summary>
internal static class DeviceProxy
{
    /// <summary>
    /// One slot, held by Restart and SendToDevice, so a stop and start cannot overlap a send or
    /// another restart.
    /// </summary>
    private static readonly SemaphoreSlim Sync = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Settings last accepted by Restart. They are replaced only when TryStart succeeds, so after a
    /// failed apply they still describe the previous task. At first they are a disabled default.
    /// </summary>
    private static DeviceProxySettingsProxy _settings = new DeviceProxySettingsProxy();
    /// <summary>
    /// Null while the proxy is disabled, stopped or failed to start.
    /// </summary>
    private static ReverseTcpProxy? _proxy;
    private static DeviceProxySettingsSource _source;
    /// <summary>
    /// Cleared by StopAsync, and GetState reports it only while a proxy exists.
    /// </summary>
    private static DateTime? _runningSince;
    /// <summary>
    /// Text of the last failed start when no proxy is running, and empty otherwise.
    /// </summary>
    private static string _error = "";

    /// <summary>Состояние прокси изменилось (клиент, линк с прибором, запуск, остановка).</summary>
    public static event Action? StateChanged;

    /// <summary>Сохранили/удалили задание с веб-панели.</summary>
    public static event Action? SettingsChanged;

    /// <summary>
    /// Запускает прокси по заданию из файла или, если файла нет, из командной строки
    /// </summary>
    public static void Run()
    {
        try
        {
            var settings = DeviceProxySettings.Load(out var source);
            _source = source;

            // Blocks the caller until the restart finishes. Exceptions from Load or Restart are
            // logged below instead of propagating.
            var result = Restart(settings).GetAwaiter().GetResult();
            if (!result.Ok)
                EventsLogger.Info(nameof(DeviceProxy), $"Прокси не запущен: {result.Error} {result.Message}");
        }
        catch (Exception e)
        {
            EventsLogger.Error("Main", e, "{ab522e68-82bd-4b34-901c-7ab64e032f1d}");
        }
    }

    /// <summary>Задание и то, откуда оно взялось — для веб-панели</summary>
    public static DeviceProxyInfoProxy GetInfo() => new DeviceProxyInfoProxy
    {
        Settings = Copy(_settings),
        Source = _source,
        Launch = DeviceProxySettings.FromCommandLine(),
        FilePath = DeviceProxySettings.FilePath
    };

    /// <summary>Состояние прокси для дашборда</summary>
    public static DeviceProxyStateProxy GetState()
    {
        // _proxy is read once, so every field comes from the same instance even if Restart
        // replaces it meanwhile. No lock is taken here.
        var proxy = _proxy;

        return new DeviceProxyStateProxy
        {
            Running = proxy?.IsRunning ?? false,
            ListenPort = _settings.ListenPort,
            DeviceConnected = proxy?.BackendConnected ?? false,
            Clients = proxy?.ClientCount ?? 0,
            MaxClients = proxy?.MaxClients ?? 0,
            RunningSince = proxy != null ? _runningSince : null,
            Error = _error
        };
    }

    /// <summary>Применяет задание прокси — сохраняет его и перезапускает прокси</summary>
    public static async Task<DeviceProxyApplyResult> Apply(DeviceProxySettingsProxy? settings)
    {
        // A null task is reported with the same code as a bad host.
        if (settings == null)
            return Fail("targetHost");

        // Disabled settings skip validation, so any values can be saved while disabled, and the
        // restart then simply stops the proxy.
        var error = settings.Enabled ? Validate(settings) : null;
        if (error != null)
            return Fail(error);

        // The restart comes before saving, so settings that fail to start never reach the file.
        var result = await Restart(settings).ConfigureAwait(false);
        if (!result.Ok)
            return result;

        try
        {
            // Saves the trimmed copy made by Restart, not the caller's object.
            DeviceProxySettings.Save(_settings);
            _source = DeviceProxySettingsSource.File;
        }
        catch (Exception e)
        {
            EventsLogger.Error(nameof(DeviceProxy), e, "{1C6F3A8E-7B2D-4D9F-A5E1-3B8C0D6F2A94}");
            // The proxy is already running with the new settings, so only the result reports the
            // save error, and SettingsChanged is still raised.
            result = Fail("save", e.Message);
        }

        SettingsChanged?.Invoke();
        return result;
    }

    /// <summary>Удаляет файл с заданием и возвращает задание из командной строки</summary>
    public static async Task<DeviceProxyApplyResult> ResetToLaunch()
    {
        try
        {
            DeviceProxySettings.Delete();
        }
        catch (Exception e)
        {
            EventsLogger.Error(nameof(DeviceProxy), e, "{8D2A5F1C-4E7B-4A3D-9C6F-1B0E8D3A7C52}");
            // If the delete fails, the method returns without restarting, and the current proxy
            // keeps running.
            return Fail("save", e.Message);
        }

        // The file is gone, so Load falls back to the command line and sets the source to
        // CommandLine or None.
        var settings = DeviceProxySettings.Load(out var source);
        _source = source;

        // Command-line settings go to TryStart without Validate.
        var result = await Restart(settings).ConfigureAwait(false);
        SettingsChanged?.Invoke();
        return result;
    }

    /// <summary>Проверяет задание. Null — всё в порядке</summary>
    public static string? Validate(DeviceProxySettingsProxy? s)
    {
        if (s == null)
            return "targetHost";

        // Rejects text that does not parse, a value of zero, and any address whose top byte is 224
        // or more.
        if (!RaspberryNetwork.TryParseIPv4(s.TargetHost, out var ip) || ip == 0 || ip >> 24 >= 224)
            return "targetHost";

        // A top byte of 127, or text equal to one of this machine's IPv4 addresses, would make the
        // proxy forward to itself.
        if (ip >> 24 == 127 || OwnAddresses().Contains(s.TargetHost.Trim()))
            return "targetSelf";

        if (s.TargetPort < 1 || s.TargetPort > 65535)
            return "targetPort";

        if (s.ListenPort < 1 || s.ListenPort > 65535)
            return "listenPort";

        // Refuses the panel's own listen port and 502.
        if (s.ListenPort == PanelActivator.ListenPort || s.ListenPort == ModBusPort)
            return "listenPortReserved";

        // An inclusive two-element range, also used by EmulatorLauncher to choose ports. For
        // example, with [6000, 6100], a listen port of 6050 is refused.
        var portRange = GlobalFlagsManager.Instance.PortRange;
        if (portRange != null && portRange.Length == 2 && s.ListenPort >= portRange[0] && s.ListenPort <= portRange[1])
            return "listenPortReserved";

        if (s.MaxClients < 1 || s.MaxClients > DeviceProxySettingsProxy.MaxClientsLimit)
            return "maxClients";

        return null;
    }

    /// <summary>
    /// Передаёт кадр, который веб-панель хочет отправить прибору, через подключение прокси к прибору
    /// </summary>
    public static async Task<bool> SendToDevice(byte[] frame)
    {
        // Waits even when no proxy exists, so a send cannot run during a Restart.
        await Sync.WaitAsync().ConfigureAwait(false);

        try
        {
            var proxy = _proxy;
            // False when there is no proxy; otherwise, whatever SendToBackendAsync reports.
            return proxy != null && await proxy.SendToBackendAsync(frame).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            EventsLogger.Error(nameof(DeviceProxy), e, "{7A2D5E9B-3C1F-4B8A-9E6D-0F4C2A8B5D17}");
            return false;
        }
        finally
        {
            Sync.Release();
        }
    }

    /// <summary>Текущий перенаправляемый адрес, например 192.168.1.6:502</summary>
    public static string TargetText =>
        _settings.TargetHost.Length > 0 ? $"{_settings.TargetHost}:{_settings.TargetPort}" : "";

    // Только меняет задание и запускает прокси. Сохранение в файл — в Apply / ResetToLaunch,
    // чтобы перезапуск по старту панели не переписывал файл
    private static async Task<DeviceProxyApplyResult> Restart(DeviceProxySettingsProxy settings)
    {
        await Sync.WaitAsync().ConfigureAwait(false);

        DeviceProxyApplyResult result;
        try
        {
            // Kept so the previous task can be started again if the new one fails.
            var old = _settings;

            // Stopping first frees the listen port, which the new settings may reuse.
            await StopAsync().ConfigureAwait(false);

            // Disabled settings give Ok without creating a proxy, which is how disabling leaves
            // the proxy stopped.
            result = TryStart(settings);

            if (result.Ok)
            {
                _settings = Copy(settings);
            }
            else if (old.Enabled && TryStart(old).Ok)
            {
                // The new settings failed and the previous ones started again. The result still
                // carries the failure, and _settings keeps the old values.
                EventsLogger.Info(nameof(DeviceProxy), "Прокси запущен с прежними настройками");
            }

            // For example, a busy port with no fallback leaves the socket message here, while a
            // running fallback clears it.
            _error = result.Ok || _proxy != null ? "" : result.Message;
        }
        finally
        {
            Sync.Release();
        }

        // Raised after the semaphore is released, so handlers can call back into this class.
        StateChanged?.Invoke();
        return result;
    }

    // Запускает прокси по заданию
    private static DeviceProxyApplyResult TryStart(DeviceProxySettingsProxy settings)
    {
        if (!settings.Enabled)
            return new DeviceProxyApplyResult { Ok = true };

        // TryStart's own parse, which is the only host check on the startup and reset paths.
        if (!IPAddress.TryParse(settings.TargetHost ?? "", out var targetIP))
            return Fail("targetHost");

        // Listens on every local interface.
        var listen = new IPEndPoint(IPAddress.Any, settings.ListenPort);
        var target = new IPEndPoint(targetIP, settings.TargetPort);
        // An out-of-range value falls back to the default, so 0 or 40 both become 3.
        var max = settings.MaxClients is >= 1 and <= DeviceProxySettingsProxy.MaxClientsLimit
            ? settings.MaxClients
            : DeviceProxySettingsProxy.DefaultMaxClients;

        // Only listen port 5300 gets the ClientReverse callback.
        ReverseTcpProxy proxy = settings.ListenPort == ReversePort
            ? new ReverseTcpProxy(listen, target, max, ClientReverse)
            : new ReverseTcpProxy(listen, target, max);

        proxy.Log += s => EventsLogger.Info("ReverseProxy", s);

        try
        {
            // A SocketException, such as a port already in use, becomes portBusy. Other exceptions
            // propagate to the caller.
            proxy.Start();
        }
        catch (SocketException e)
        {
            proxy.DisposeAsync();

            EventsLogger.Info(nameof(DeviceProxy), $"Порт {settings.ListenPort} не открылся: {e.Message}");
            return Fail("portBusy", e.Message);
        }

        // Subscribed only after a successful start, and removed again in StopAsync.
        proxy.StateChanged += OnProxyStateChanged;

        _proxy = proxy;
        _runningSince = DateTime.Now;

        EventsLogger.Info(nameof(DeviceProxy), $"Запускаю прокси сервер с портом {settings.ListenPort} с перенаправлением на {target}");
        return new DeviceProxyApplyResult { Ok = true };
    }

    private static async Task StopAsync()
    {
        var proxy = _proxy;
        if (proxy == null)
            return;

        // The fields are cleared before disposing, so GetState reports the proxy as stopped while
        // it closes.
        _proxy = null;
        _runningSince = null;

        proxy.StateChanged -= OnProxyStateChanged;
        await proxy.DisposeAsync().ConfigureAwait(false);

        EventsLogger.Info(nameof(DeviceProxy), "Прокси остановлен");
    }

    // Подключился или отключился клиент, линк с прибором поднялся или упал
    private static void OnProxyStateChanged() => StateChanged?.Invoke();

    private static string[] OwnAddresses()
    {
        try
        {
            // Text of every IPv4 unicast address on all interfaces. On any error the list is
            // empty, and only the 127 check still applies.
            return NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString())
                .ToArray();
        }
        catch
        {
            return [];
        }
    }

    /// <summary>
    /// The copy trims the host and turns null into an empty string, which TargetText relies on when
    /// it reads Length.
    /// </summary>
    private static DeviceProxySettingsProxy Copy(DeviceProxySettingsProxy s) => new DeviceProxySettingsProxy
    {
        Enabled = s.Enabled,
        TargetHost = (s.TargetHost ?? "").Trim(),
        TargetPort = s.TargetPort,
        ListenPort = s.ListenPort,
        MaxClients = s.MaxClients
    };

    private static DeviceProxyApplyResult Fail(string code, string message = "") => new DeviceProxyApplyResult
    {
        Ok = false,
        Error = code,
        Message = message ?? ""
    };

    /// <summary>
    /// True only when the second byte of the data is 0xA0 and the current listen port is 5300. The
    /// setting is read at call time.
    /// </summary>
    private static bool ClientReverse(ClientReverseArgs args)
    {
        if ((args.Data.Length > 1) && (args.Data.Span[1] == 0xA0))
            return _settings.ListenPort == ReversePort;

        return false;
    }

    private const int ReversePort = 5300;
    private const int ModBusPort = 502;
}
