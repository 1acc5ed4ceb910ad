/*
 * Wraps NetworkManager's nmcli tool to read and change Wi-Fi on the device. GetState takes the
 * first wifi device, the radio switches, the visible access points and the saved wireless
 * profiles, and merges them by SSID into one sorted list. SetEnabled, Connect, Disconnect and
 * Forget check RaspberryNetwork.Supported and run nmcli under the shared Sync lock. Once a command
 * has run, they log the outcome and call RaiseChanged outside the lock, which notifies subscribers
 * at once and again five seconds later. Failures come back as a NetworkApplyResult with a short
 * code such as "unsupported", "wifiOff" or "wifiAuth" instead of as exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.ParamExtensions.RaspberryPiPlugin.Helpers;

/// <summary>
/// Управление Wi-Fi через NetworkManager (nmcli).
/// </summary>
public static class RaspberryWifi
{
    /// <summary>
    /// Сигнал: список сетей/состояние Wi-Fi изменились.
    /// </summary>
    public static event Action? Changed;

    /// <summary>
    /// Тип соединения NetworkManager для Wi-Fi.
    /// </summary>
    private const string WirelessType = "802-11-wireless";

    /// <summary>
    /// Время, в течение которого nmcli может ждать подключение (сек).
    /// </summary>
    private const int ConnectWaitSeconds = 40;

    /// <summary>
    /// Serializes the changing operations so their nmcli commands don't interleave; GetState takes
    /// no lock itself, and Connect calls it while already holding this one.
    /// </summary>
    private static readonly object Sync = new();

    /// <summary>
    /// Получает состояние Wi-Fi с оценкой обнаруженных сетей. При
    /// rescan=true инициируется явное сканирование.
    /// </summary>
    public static WifiStateProxy GetState(bool rescan)
    {
        // A new proxy has Supported false and empty strings and arrays, so each early return gives
        // a usable "no Wi-Fi" state; after an exception, whatever fields were already filled are
        // returned.
        var state = new WifiStateProxy();

        if (!RaspberryNetwork.Supported)
            return state;

        try
        {
            // FillDevice also sets State and Connection, which the active-connection check below
            // depends on; an empty Device means dev status listed no wifi device, and Supported
            // stays false.
            FillDevice(state);
            if (state.Device.Length == 0)
                return state;

            state.Supported = true;

            // Terse radio output has the two fields separated by a colon, e.g. "enabled:disabled"
            // gives HardwareEnabled true and Enabled false; missing fields leave both false.
            var radio = RaspberryNetwork.SplitTerse(RaspberryNetwork.RunNmcli("-t", "-f", "WIFI-HW,WIFI", "radio").Output.Trim());
            state.HardwareEnabled = radio.Count > 0 && radio[0] == "enabled";
            state.Enabled = radio.Count > 1 && radio[1] == "enabled";

            var networks = new Dictionary<string, WifiNetworkInfo>();

            // When the radio is off no scan runs, so only saved profiles are listed, all with
            // Visible false.
            if (state.Enabled)
                ReadVisible(state.Device, rescan, networks);

            // сохранённые профили Wi-Fi (в т. ч. недоступные сейчас)
            ReadSaved(networks);

            // активное подключение
            if (state.Connection.Length > 0 && state.State.StartsWith("connected", StringComparison.Ordinal))
            {
                // Matched by profile name, not SSID, because dev status reports the connection
                // name; this marks the saved entry in use even when the scan did not flag it with
                // "*".
                var active = networks.Values.FirstOrDefault(n => n.SavedName == state.Connection);
                if (active != null)
                    active.InUse = true;
            }

            // If several entries are flagged in use, the first in dictionary order supplies the
            // SSID.
            var current = networks.Values.FirstOrDefault(n => n.InUse);
            state.Ssid = current?.Ssid ?? "";

            // сначала подключённая, затем доступные по убыванию сигнала, затем сохранённые
            state.Networks = networks.Values
                .OrderByDescending(n => n.InUse)
                .ThenByDescending(n => n.Visible)
                .ThenByDescending(n => n.Signal)
                .ThenBy(n => n.Ssid, StringComparer.CurrentCultureIgnoreCase)
                .ToArray();
        }
        catch (Exception ex)
        {
            // nmcli or parsing errors are logged and swallowed, and the partly filled state is
            // still returned.
            EventsLogger.Error(nameof(RaspberryWifi), ex, "{C4E81A2F-7D3B-4F96-A1E5-8B2D6F0C3A57}");
        }

        return state;
    }

    /// <summary>
    /// Включает или выключает Wi-Fi.
    /// </summary>
    public static NetworkApplyResult SetEnabled(bool enabled)
    {
        if (!RaspberryNetwork.Supported)
            return Fail("unsupported");

        NetworkApplyResult result;

        lock (Sync)
        {
            // Soft rfkill blocks are cleared before the radio command so a blocked radio can come
            // up; this does nothing when /sys/class/rfkill is absent.
            if (enabled)
                Unblock();

            result = Run(30000, "radio", "wifi", enabled ? "on" : "off");
            if (result.Ok)
                EventsLogger.Info(nameof(RaspberryWifi), enabled ? "Wi-Fi включён" : "Wi-Fi выключен");
        }

        // Raised even when the command failed, so listeners re-read the real state.
        RaiseChanged();
        return result;
    }

    /// <summary>
    /// Подключается к открытой или защищённой PSK Wi-Fi сети.
    /// </summary>
    public static NetworkApplyResult Connect(string ssid, string password, bool hidden)
    {
        if (!RaspberryNetwork.Supported)
            return Fail("unsupported");

        // Null arguments become empty strings; an empty password means an open network or reuse of
        // the secret already stored in a saved profile.
        ssid ??= "";
        password ??= "";

        // Validation runs before the lock and before any nmcli call, and its failures raise no
        // Changed event.
        var validationError = Validate(ssid, password);
        if (validationError != null)
            return Fail(validationError);

        NetworkApplyResult result;

        lock (Sync)
        {
            // Read without an explicit rescan to keep the time spent inside the lock short; the
            // early returns below skip RaiseChanged.
            var state = GetState(false);
            if (!state.Supported)
                return Fail("wifiNoDevice");
            if (!state.Enabled)
                return Fail("wifiOff");

            // A saved profile for this SSID is preferred over dev wifi connect, so repeated
            // connects reuse that profile.
            var saved = state.Networks.FirstOrDefault(n => n.Ssid == ssid && n.SavedUuid.Length > 0);
            if (saved != null)
            {
                // A non-empty password first overwrites the profile's stored PSK; with an empty
                // one the stored secret is kept and this step counts as success.
                result = password.Length > 0
                    ? Run(30000, "con", "mod", "uuid", saved.SavedUuid, "wifi-sec.psk", password)
                    : new NetworkApplyResult { Ok = true };

                // "-w 40" lets nmcli wait up to 40 s for activation, and the 50000 ms process
                // timeout leaves 10 s above that.
                if (result.Ok)
                    result = Run(50000, "-w", ConnectWaitSeconds.ToString(), "con", "up", "uuid", saved.SavedUuid, "ifname", state.Device);
            }
            else
            {
                // Builds e.g. "-w 40 dev wifi connect Home password pw ifname wlan0 hidden yes";
                // the password pair is left out for open networks and the hidden pair unless
                // requested.
                var args = new List<string>
                {
                    "-w", ConnectWaitSeconds.ToString(),
                    "dev", "wifi", "connect", ssid
                };

                if (password.Length > 0)
                    args.AddRange(new[] { "password", password });

                args.AddRange(new[] { "ifname", state.Device });

                if (hidden)
                    args.AddRange(new[] { "hidden", "yes" });

                result = Run(50000, args.ToArray());
            }

            EventsLogger.Info(
                nameof(RaspberryWifi),
                result.Ok
                    ? $"Wi-Fi: подключено к '{ssid}'"
                    : $"Wi-Fi: не удалось подключиться к '{ssid}': {result.Error} {result.Message}");
        }

        RaiseChanged();
        return result;
    }

    /// <summary>
    /// Отключается от текущей Wi-Fi.
    /// </summary>
    public static NetworkApplyResult Disconnect()
    {
        if (!RaspberryNetwork.Supported)
            return Fail("unsupported");

        NetworkApplyResult result;

        lock (Sync)
        {
            // A bare proxy filled only by FillDevice gives the interface and the current
            // connection name without a scan.
            var state = new WifiStateProxy();
            FillDevice(state);

            if (state.Device.Length == 0)
                return Fail("wifiNoDevice");

            // отключить устройство, не удаляя профиль
            result = Run(30000, "dev", "disconnect", state.Device);

            // state.Connection is the name read before disconnecting and may be empty if nothing
            // was connected.
            if (result.Ok)
                EventsLogger.Info(nameof(RaspberryWifi), $"Wi-Fi: отключено от '{state.Connection}'");
        }

        RaiseChanged();
        return result;
    }

    /// <summary>
    /// Удаляет сохранённое Wi-Fi соединение по UUID профиля.
    /// </summary>
    public static NetworkApplyResult Forget(string uuid)
    {
        if (!RaspberryNetwork.Supported)
            return Fail("unsupported");

        // Trimmed so stray whitespace from the caller still finds the profile.
        uuid = (uuid ?? "").Trim();
        NetworkApplyResult result;

        lock (Sync)
        {
            // удаляем только wireless-соединения, чтобы случайно не забыть проводное
            var type = RaspberryNetwork.RunNmcli("-g", "connection.type", "con", "show", "uuid", uuid);
            // An empty UUID, an unknown UUID (non-zero exit) or a non-wireless profile all give
            // "wifiNotSaved", with no deletion and no Changed event.
            if (uuid.Length == 0 || type.ExitCode != 0 || type.Output.Trim() != WirelessType)
                return Fail("wifiNotSaved");

            result = Run(30000, "con", "delete", "uuid", uuid);

            if (result.Ok)
                EventsLogger.Info(nameof(RaspberryWifi), $"Wi-Fi: удалено сохранённое соединение {uuid}");
        }

        RaiseChanged();
        return result;
    }

    /// <summary>
    /// Локальная проверка SSID и пароля.
    /// </summary>
    public static string? Validate(string ssid, string password)
    {
        // The SSID limit counts UTF-8 bytes, since 802.11 caps SSIDs at 32 octets; e.g. 11
        // Cyrillic letters are 22 bytes and pass, 17 are 34 and fail.
        var ssidLength = System.Text.Encoding.UTF8.GetByteCount(ssid ?? "");
        if (ssidLength is < 1 or > 32 || (ssid ?? "").Any(char.IsControl))
            return "wifiSsid";

        // The password is limited by UTF-16 character count and may be empty; control characters
        // are rejected in both fields.
        if ((password ?? "").Length > 64 || (password ?? "").Any(char.IsControl))
            return "wifiPassword";

        return null;
    }

    private static void FillDevice(WifiStateProxy state)
    {
        // The first line whose TYPE is "wifi" wins and later wifi devices are ignored; lines with
        // fewer than four fields, such as the trailing empty line, are skipped.
        foreach (var line in RaspberryNetwork.RunNmcli("-t", "-f", "DEVICE,TYPE,STATE,CONNECTION", "dev", "status").Output.Split('\n'))
        {
            var fields = RaspberryNetwork.SplitTerse(line.TrimEnd('\r'));
            if (fields.Count < 4 || fields[1] != "wifi")
                continue;

            state.Device = fields[0];
            state.State = fields[2];
            state.Connection = fields[3];
            return;
        }
    }

    private static void ReadVisible(string device, bool rescan, Dictionary<string, WifiNetworkInfo> networks)
    {
        var scan = RaspberryNetwork.RunNmcli(
            "-t",
            "-f",
            "IN-USE,SSID,SIGNAL,SECURITY,CHAN,FREQ",
            "dev",
            "wifi",
            "list",
            "ifname",
            device,
            "--rescan",
            rescan ? "yes" : "no");

        foreach (var line in scan.Output.Split('\n'))
        {
            var fields = RaspberryNetwork.SplitTerse(line.TrimEnd('\r'));
            if (fields.Count < 6)
                continue;

            // Entries are keyed by exact SSID, so names that differ only in case stay separate.
            var ssid = fields[1];
            if (ssid.Length == 0) // скрытая сеть, SSID неизвестен
                continue;

            // A signal that is not a number counts as 0.
            var signal = int.TryParse(fields[2], out var value) ? value : 0;
            // IN-USE holds "*" for the associated access point; OR-ing keeps the flag once any
            // access point of the SSID has it.
            var inUse = fields[0].Trim() == "*";

            if (!networks.TryGetValue(ssid, out var net))
            {
                net = new WifiNetworkInfo { Ssid = ssid };
                networks[ssid] = net;
            }

            net.InUse |= inUse;

            // у одного SSID несколько точек доступа — берём самый сильный сигнал
            if (!net.Visible || signal > net.Signal)
            {
                // The first sighting always fills the entry because Visible starts false; a later
                // access point replaces the details only with a strictly stronger signal, e.g. 45
                // then 70 keeps the channel and frequency of the 70 one.
                net.Visible = true;
                net.Signal = signal;
                // "--" is nmcli's placeholder for no security and is stored as an empty string.
                net.Security = fields[3] == "--" ? "" : fields[3].Trim();
                net.Channel = int.TryParse(fields[4], out var channel) ? channel : 0;
                // FREQ looks like "2437 MHz", and only the number before the space is kept.
                net.Frequency = int.TryParse(fields[5].Split(' ')[0], out var frequency) ? frequency : 0;
            }
        }
    }

    private static void ReadSaved(Dictionary<string, WifiNetworkInfo> networks)
    {
        // Each wireless profile costs one more nmcli call to fetch its real SSID, since a profile
        // name can differ from the SSID.
        foreach (var line in RaspberryNetwork.RunNmcli("-t", "-f", "NAME,UUID,TYPE", "con", "show").Output.Split('\n'))
        {
            var fields = RaspberryNetwork.SplitTerse(line.TrimEnd('\r'));
            if (fields.Count < 3 || fields[2] != WirelessType)
                continue;

            var result = RaspberryNetwork.RunNmcli("-g", "802-11-wireless.ssid", "con", "show", "uuid", fields[1]);
            var ssid = Unescape(result.Output.TrimEnd('\r', '\n'));
            // If the SSID query prints nothing, the profile name is used as the SSID.
            if (ssid.Length == 0)
                ssid = fields[0];

            // Profiles whose SSID was scanned merge into that entry; the others are added with
            // Visible false and Signal 0, which sorts them after visible networks.
            if (!networks.TryGetValue(ssid, out var net))
            {
                net = new WifiNetworkInfo { Ssid = ssid };
                networks[ssid] = net;
            }

            // если есть несколько профилей на один SSID — берём первый
            if (net.SavedUuid.Length == 0)
            {
                net.SavedUuid = fields[1];
                net.SavedName = fields[0];
            }
        }
    }

    /// <summary>
    /// Each backslash is dropped and the next character kept as is, e.g. "a\:b" becomes "a:b" and
    /// "\\" becomes "\"; a lone trailing backslash is kept.
    /// </summary>
    private static string Unescape(string value)
    {
        // nmcli -t выводит ":" внутри значений как "\:", развернём это
        var sb = new System.Text.StringBuilder();
        for (var i = 0; i < value.Length; i++)
        {
            if (value[i] == '\\' && i + 1 < value.Length)
                i++;

            sb.Append(value[i]);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Снимает программные rfkill-блокировки Wi-Fi.
    /// </summary>
    private static void Unblock()
    {
        try
        {
            if (!Directory.Exists("/sys/class/rfkill"))
                return;

            foreach (var dir in Directory.GetDirectories("/sys/class/rfkill"))
            {
                var typeFile = Path.Combine(dir, "type");
                var softFile = Path.Combine(dir, "soft");

                if (!File.Exists(typeFile) || !File.Exists(softFile))
                    continue;

                // Only wlan entries whose soft value is not "0" are written; writing needs write
                // access to sysfs, and any failure is logged and swallowed.
                if (File.ReadAllText(typeFile).Trim() != "wlan")
                    continue;

                if (File.ReadAllText(softFile).Trim() == "0")
                    continue;

                File.WriteAllText(softFile, "0");

                EventsLogger.Info(nameof(RaspberryWifi), $"Снята блокировка rfkill: {Path.GetFileName(dir)}");
            }
        }
        catch (Exception ex)
        {
            EventsLogger.Error(nameof(RaspberryWifi), ex, "{5A9D3E7B-2C4F-4E18-B6A0-D7F1C8E2B395}");
        }
    }

    private static NetworkApplyResult Run(int timeoutMs, params string[] args)
    {
        try
        {
            // Only the exit code decides success; stdout is ignored and stderr becomes the failure
            // message.
            var result = RaspberryNetwork.RunNmcli(timeoutMs, args);
            if (result.ExitCode == 0)
                return new NetworkApplyResult { Ok = true };

            var message = result.Error.Trim();
            return Fail(ErrorCode(message), message);
        }
        catch (Exception ex)
        {
            EventsLogger.Error(nameof(RaspberryWifi), ex, "{E2B7C5A1-9F3D-4D6E-8A2C-1F5B9D7E0C43}");
            // Exceptions from running nmcli become code "nmcli" carrying the exception text.
            return Fail("nmcli", ex.Message);
        }
    }

    /// <summary>
    /// Сопоставляет сообщение nmcli с кодом ошибки интерфейса.
    /// </summary>
    private static string ErrorCode(string message)
    {
        // A case-insensitive substring search on nmcli's stderr; any text that matches none of
        // these falls back to "nmcli".
        if (message.Contains("Secrets were required", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("802-1x supplicant", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("psk: property is invalid", StringComparison.OrdinalIgnoreCase))
            return "wifiAuth";

        if (message.Contains("No network with SSID", StringComparison.OrdinalIgnoreCase))
            return "wifiNotFound";

        return "nmcli";
    }

    /// <summary>
    /// A null message is stored as an empty string.
    /// </summary>
    private static NetworkApplyResult Fail(string code, string message = "")
        => new() { Ok = false, Error = code, Message = message ?? "" };

    private static void RaiseChanged()
    {
        // One notification now and a second after 5 s on a thread-pool task that is not awaited,
        // so callers return without waiting.
        Notify();

        // NetworkManager ещё не успел подняться — через паузу обновляется
        _ = Task.Run(async () =>
        {
            await Task.Delay(5000).ConfigureAwait(false);
            Notify();
        });
    }

    private static void Notify()
    {
        try
        {
            // Handler exceptions are logged so that a throwing subscriber neither reaches the
            // caller nor skips the RaspberryNetwork notification below.
            Changed?.Invoke();
        }
        catch (Exception ex)
        {
            EventsLogger.Error(nameof(RaspberryWifi), ex, "{8F4A1C6D-3B7E-4A92-9D5C-E0B3A7F2D618}");
        }

        // одно изменение меняет и интерфейсы, и Wi-Fi
        RaspberryNetwork.RaiseChanged();
    }
}
