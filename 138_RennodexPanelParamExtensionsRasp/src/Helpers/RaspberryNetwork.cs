/*
 * Reads and changes the IPv4 settings of wired and Wi-Fi interfaces by running nmcli, reading /sys
 * and using the .NET interface list. GetInterfaces merges nmcli device status, each profile's
 * configured ipv4 values and the live address into NetworkInterfaceInfo records. The apply methods
 * re-read those records through Prepare before validating and writing. ApplyWithRollback writes
 * the profile, keeps the old settings in memory and in a JSON file, and starts a timer that calls
 * Rollback unless Confirm comes first; RecoverPending restores from that file after a restart.
 * Profile writes run under one lock, while activating the profile and raising Changed happen
 * outside it.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.Json;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.ParamExtensions.RaspberryPiPlugin.Helpers;

/// <summary>
/// Prefix 0 means no prefix. Dns may hold addresses separated by commas, semicolons or spaces,
/// which Normalize turns into a comma list.
/// </summary>
public class NetworkSettings
{
    public bool Dhcp { get; set; }
    public string Address { get; set; } = "";
    public int Prefix { get; set; }
    public string Gateway { get; set; } = "";
    public string Dns { get; set; } = "";
}

public class NetworkInterfaceInfo
{
    public string Device { get; set; } = "";
    public string Type { get; set; } = "";
    public bool Active { get; set; }
    public string Connection { get; set; } = "";
    public bool Editable { get; set; }
    public string Mac { get; set; } = "";
    public bool Link { get; set; }
    /// <summary>
    /// Null when the device has no NetworkManager connection; the apply methods then fail with
    /// noConnection.
    /// </summary>
    public NetworkSettings Configured { get; set; }
    /// <summary>
    /// The Actual fields come from the running interface and can differ from Configured until the
    /// profile is brought up.
    /// </summary>
    public string ActualAddress { get; set; } = "";
    public int ActualPrefix { get; set; }
    public string ActualGateway { get; set; } = "";
}

public class NetworkPendingInfo
{
    public string Device { get; set; } = "";
    public string Connection { get; set; } = "";
    public NetworkSettings Old { get; set; }
    public NetworkSettings New { get; set; }
    public int SecondsLeft { get; set; }
}

public class NetworkApplyResult
{
    public bool Ok { get; set; }
    public string Error { get; set; } = "";  // код для UI: needDhcpOrAddress и т.п.
    public string Message { get; set; } = "";
    public int RollbackSeconds { get; set; }
}

public static class RaspberryNetwork
{
    private const string PendingFileName = "network-rollback.json";
    internal const int CommandTimeoutMs = 30_000;
    /// <summary>
    /// Guards _pending, _deadline and _rollbackTimer. Only one pending change can exist, and both
    /// apply methods answer "pending" while it does.
    /// </summary>
    private static readonly object Sync = new();
    private static NetworkPendingInfo _pending;
    private static DateTime _deadline;
    private static Timer _rollbackTimer;

    public static string StateDirectory { get; set; } = AppContext.BaseDirectory;
    /// <summary>
    /// Raised after each apply, confirm and rollback, and again once the delayed activation ends.
    /// RaiseChanged logs handler exceptions instead of passing them to the caller.
    /// </summary>
    public static event Action Changed;

    public static bool Supported => OperatingSystem.IsLinux();
    private static string PendingFile => Path.Combine(StateDirectory ?? AppContext.BaseDirectory, PendingFileName);

    #region Чтение

    public static NetworkInterfaceInfo[] GetInterfaces()
    {
        var result = new List<NetworkInterfaceInfo>();
        if (!Supported)
            return result.ToArray();

        try
        {
            // Terse output gives one profile name per line. An empty line yields one empty field,
            // which the filter drops.
            var connections = RunNmcli("-t", "-f", "NAME", "con", "show")
                .Output.Split('\n')
                .Select(l => SplitTerse(l.TrimEnd('\r'))[0])
                .Where(n => n.Length > 0).ToArray();

            foreach (var line in RunNmcli("-t", "-f", "DEVICE,TYPE,STATE,CONNECTION", "dev", "status")
                         .Output.Split('\n'))
            {
                var p = SplitTerse(line.TrimEnd('\r'));
                // For "eth0:ethernet:connected:Wired connection 1" the fields are device, type,
                // state and connection. Loopback, bridges and other types are skipped.
                if (p.Count < 4)
                    continue;

                var type = p[1];
                if (type != "ethernet" && type != "wifi")
                    continue;

                // Active covers any state beginning with "connected". Ethernet is always editable,
                // but Wi-Fi only while a connection is attached. A device with no connection is
                // matched against saved profiles by FindConnection, which runs nmcli once per
                // profile.
                var info = new NetworkInterfaceInfo
                {
                    Device = p[0],
                    Type = type,
                    Active = p[2].StartsWith("connected", StringComparison.Ordinal),
                    Connection = p[3].Length > 0 ? p[3] : FindConnection(connections, p[0]),
                    Editable = type == "ethernet" || p[3].Length > 0,
                    Mac = ReadSys(p[0], "address"),
                    Link = ReadSys(p[0], "carrier") == "1"
                };
                if (info.Connection.Length > 0)
                    info.Configured = ReadConfigured(info.Connection);

                FillActual(info);
                result.Add(info);
            }
        }
        catch (Exception ex)
        {
            // An nmcli failure or timeout stops the scan, but devices gathered before it are still
            // returned.
            EventsLogger.Error(nameof(RaspberryNetwork), ex, "{7C1F4E2A-9B3D-4E8F-A6C1-2D5B8E0F3A71}");
        }

        return result.ToArray();
    }

    public static NetworkInterfaceInfo GetInterface(string device) =>
        GetInterfaces().FirstOrDefault(i => i.Device == device);

    public static NetworkPendingInfo GetPending()
    {
        lock (Sync)
        {
            if (_pending == null)
                return null;

            // Rounded up, so 0.3 s remaining reads as 1, and clamped to 0 after the deadline. The
            // caller receives the shared pending record itself.
            _pending.SecondsLeft = Math.Max(0, (int)Math.Ceiling((_deadline - DateTime.UtcNow).TotalSeconds));
            return _pending;
        }
    }

    private static string FindConnection(string[] connections, string device)
    {
        foreach (var name in connections)
        {
            // Returns the first profile whose interface-name equals the device, or an empty
            // string.
            if (RunNmcli("-g", "connection.interface-name", "con", "show", name).Output.Trim() == device)
                return name;
        }
        return "";
    }

    private static NetworkSettings ReadConfigured(string connection)
    {
        // With -g, nmcli prints one value per line in the order requested: 0 is the method, 1 the
        // addresses, 2 the gateway and 3 the DNS. Missing lines read as empty.
        var lines = RunNmcli("-g", "ipv4.method,ipv4.addresses,ipv4.gateway,ipv4.dns", "con", "show", connection)
            .Output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
        string Line(int i) => i < lines.Length ? lines[i].Trim() : "";

        var settings = new NetworkSettings
        {
            Dhcp = Line(0) != "manual",
            Gateway = Line(2),
            Dns = string.Join(",", SplitList(Line(3)))
        };

        var address = SplitList(Line(1)).FirstOrDefault() ?? "";
        var slash = address.IndexOf('/');
        if (slash > 0)
        {
            settings.Address = address.Substring(0, slash);
            settings.Prefix = int.TryParse(address.Substring(slash + 1), out var p) ? p : 0;
        }
        else
        {
            settings.Address = address;
        }
        return settings;
    }

    private static void FillActual(NetworkInterfaceInfo info)
    {
        // Matched by interface name. If no .NET interface has the nmcli device name, the Actual
        // fields stay empty.
        var ni = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.Name == info.Device);
        if (ni == null)
            return;

        var ipProps = ni.GetIPProperties();
        var ip = ipProps.UnicastAddresses.FirstOrDefault(a =>
            a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
        if (ip != null)
        {
            info.ActualAddress = ip.Address.ToString();
            info.ActualPrefix = ip.PrefixLength;
        }

        var gw = ipProps.GatewayAddresses.FirstOrDefault(g =>
            g.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
        if (gw != null && !gw.Address.Equals(IPAddress.Any))
            info.ActualGateway = gw.Address.ToString();
    }

    private static string ReadSys(string device, string file)
    {
        try
        {
            // A missing or unreadable sysfs file gives an empty string, which makes Link false and
            // Mac empty.
            return File.ReadAllText($"/sys/class/net/{device}/{file}").Trim();
        }
        catch
        {
            return "";
        }
    }

    #endregion

    #region Проверка адресов

    // null – всё в порядке; иначе код ошибки.
    public static string Validate(NetworkSettings s)
    {
        if (s == null)
            return "address";

        if (!s.Dhcp)
        {
            if (!TryParseIPv4(s.Address, out var ip))
                return "address";

            // сеть 0.0.0.0/8, loopback и мультикаст выставлять нельзя
            var firstOctet = ip >> 24;
            if (firstOctet == 0 || firstOctet == 127 || firstOctet >= 224)
                return "address";

            if (s.Prefix < 1 || s.Prefix > 32)
                return "prefix";

            // A C# shift of a 32-bit value by 32 uses a count of 0, which would leave the mask
            // empty. For /24 the mask is ~0x000000FF = 0xFFFFFF00.
            var mask = s.Prefix == 32 ? 0xFFFFFFFFu : ~(0xFFFFFFFFu >> s.Prefix);
            if (s.Prefix <= 30 && ((ip & ~mask) == 0 || (ip & ~mask) == ~mask))
                return "networkAddress"; // нельзя адрес сети и широковещательный

            if (!string.IsNullOrWhiteSpace(s.Gateway))
            {
                if (!TryParseIPv4(s.Gateway, out var gw) || gw == ip)
                    return "gateway";

                if ((gw & mask) != (ip & mask))
                    return "gatewaySubnet"; // шлюз вне подсети, иначе маршрут не поставится
            }
        }
        else if (!string.IsNullOrWhiteSpace(s.Gateway) && !TryParseIPv4(s.Gateway, out _))
        {
            return "gateway";
        }

        // Blank DNS text yields no entries and passes.
        return SplitList(s.Dns).Any(d => !TryParseIPv4(d, out _)) ? "dns" : null;
    }

    public static bool TryParseIPv4(string text, out uint value)
    {
        value = 0;
        var parts = (text ?? "").Trim().Split('.');
        if (parts.Length != 4)
            return false;

        foreach (var part in parts)
        {
            if (part.Length == 0 || part.Length > 3 || !part.All(char.IsDigit))
                return false;

            var octet = int.Parse(part);
            if (octet > 255)
                return false;

            value = (value << 8) | (uint)octet;
        }
        return true;
    }

    private static IEnumerable<string> SplitList(string text) =>
        (text ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
        .Select(t => t.Trim());

    #endregion

    #region Изменение

    // Применяет настройки, ждёт подтверждения; если его нет – возвращает прежние.
    public static NetworkApplyResult ApplyWithRollback(string device, NetworkSettings settings,
        int rollbackSeconds)
    {
        NetworkApplyResult result;
        string connection;
        lock (Sync)
        {
            if (_pending != null)
                return Fail("pending");

            var err = Prepare(device, settings, out var iface);
            if (err != null)
                return err;

            // Captured before Modify, because these old values are what Rollback and
            // RecoverPending write back.
            var oldSettings = iface.Configured;
            connection = iface.Connection;
            // Only rewrites the stored profile; the interface keeps its old address until
            // BringUpLater activates it.
            result = Modify(connection, Normalize(settings));
            if (!result.Ok)
                return result;

            _pending = new NetworkPendingInfo
            {
                Device = device, Connection = connection, Old = oldSettings, New = Normalize(settings)
            };
            _deadline = DateTime.UtcNow.AddSeconds(rollbackSeconds);
            // Written before the timer starts, so a restart during the trial lets RecoverPending
            // restore the old settings.
            SavePending();
            // One-shot timer that runs Rollback once after rollbackSeconds unless ClearPending
            // disposes it first.
            _rollbackTimer = new Timer(_ => Rollback(), null, TimeSpan.FromSeconds(rollbackSeconds),
                Timeout.InfiniteTimeSpan);
            result.RollbackSeconds = rollbackSeconds;
            EventsLogger.Info(nameof(RaspberryNetwork),
                $"{device}: пробные настройки {Describe(_pending.New)}, прежние {Describe(oldSettings)}, откат через {rollbackSeconds} с");
        }
        // Activation is queued and Changed raised after the lock is released, so handlers do not
        // run while Sync is held.
        BringUpLater(connection);
        RaiseChanged();
        return result;
    }

    /// <summary>Изменение без подтверждения и отката.</summary>
    public static NetworkApplyResult ApplyNow(string device, NetworkSettings settings)
    {
        NetworkApplyResult result;
        string connection;
        lock (Sync)
        {
            if (_pending != null)
                return Fail("pending");

            var err = Prepare(device, settings, out var iface);
            if (err != null)
                return err;

            connection = iface.Connection;
            // Same checks and write as ApplyWithRollback, but with no record, file or timer, so
            // nothing undoes this change.
            result = Modify(connection, Normalize(settings));
            if (!result.Ok)
                return result;

            EventsLogger.Info(nameof(RaspberryNetwork), $"{device}: настройки {Describe(Normalize(settings))}");
        }
        BringUpLater(connection);
        RaiseChanged();
        return result;
    }

    // Совместимость со старыми вызовами: все остальные настройки как сейчас.
    public static NetworkApplyResult ApplyNow(string device, Action<NetworkSettings> change)
    {
        // Unsupported systems and devices without a profile both fail with noConnection before the
        // callback runs.
        var iface = Supported ? GetInterface(device) : null;
        if (iface?.Configured == null)
            return Fail("noConnection");

        // The callback changes the settings just read from the profile, and all of them are then
        // validated and written, so untouched fields keep their values. Prepare runs GetInterfaces
        // a second time.
        var settings = iface.Configured;
        change(settings);
        return ApplyNow(device, settings);
    }

    // Подтверждение: откат отменяется, новые настройки остаются.
    public static bool Confirm()
    {
        lock (Sync)
        {
            if (_pending == null)
                return false;

            EventsLogger.Info(nameof(RaspberryNetwork),
                _pending.Device + ": настройки " + Describe(_pending.New) + " подтверждены");
            // Stops the timer and deletes the file; the applied profile stays as it is.
            ClearPending();
        }
        RaiseChanged();
        return true;
    }

    // Возврат прежних настроек: по отмене и по истечению времени
    public static bool Rollback()
    {
        string connection;
        lock (Sync)
        {
            if (_pending == null)
                return false;

            connection = _pending.Connection;
            var result = Modify(connection, _pending.Old);
            EventsLogger.Info(nameof(RaspberryNetwork), result.Ok
                ? _pending.Device + ": возвращены настройки " + Describe(_pending.Old)
                : $"{_pending.Device}: не удалось вернуть настройки {Describe(_pending.Old)}: {result.Message}");
            ClearPending();
        }
        BringUpLater(connection);
        RaiseChanged();
        return true;
    }

    public static void RecoverPending()
    {
        // Acts only on a file that SavePending wrote and that neither Confirm nor Rollback removed
        // before the process stopped.
        if (!Supported || !File.Exists(PendingFile))
            return;

        try
        {
            var pending = JsonSerializer.Deserialize<NetworkPendingInfo>(File.ReadAllText(PendingFile));
            // Deleted before the restore, so a failing restore is not retried on each start. No
            // _pending, timer or Changed event is recreated here.
            File.Delete(PendingFile);
            if (pending?.Old == null || string.IsNullOrEmpty(pending.Connection))
                return;

            var result = Modify(pending.Connection, pending.Old);
            EventsLogger.Info(nameof(RaspberryNetwork), result.Ok
                ? $"{pending.Device}: неподтверждённые настройки отменены после перезапуска, возвращены {Describe(pending.Old)}"
                : $"{pending.Device}: не удалось вернуть настройки после перезапуска: {result.Message}");
            if (result.Ok)
                BringUpLater(pending.Connection);
        }
        catch (Exception ex)
        {
            EventsLogger.Error(nameof(RaspberryNetwork), ex, "{3E8A1D6B-4F2C-4B9E-8D7A-5C1E9F2B6A04}");
        }
    }

    #endregion

    #region Внутреннее

    /// <summary>
    /// Returns null when the change may go ahead. Otherwise it returns the first failing code in
    /// the order unsupported, noDevice, notEditable, noConnection, then the Validate code. iface is
    /// set once the device is found.
    /// </summary>
    private static NetworkApplyResult Prepare(string device, NetworkSettings settings,
        out NetworkInterfaceInfo iface)
    {
        iface = null;
        if (!Supported)
            return Fail("unsupported");

        iface = GetInterface(device);
        if (iface == null)
            return Fail("noDevice");

        if (!iface.Editable)
            return Fail("notEditable");

        if (iface.Configured == null)
            return Fail("noConnection");

        var validation = Validate(settings);
        if (validation != null)
            return Fail(validation);

        return null;
    }

    private static NetworkSettings Normalize(NetworkSettings s) => new()
    {
        Dhcp = s.Dhcp,
        Address = s.Dhcp ? "" : (s.Address ?? "").Trim(),
        Prefix = s.Dhcp ? 0 : s.Prefix,
        Gateway = (s.Gateway ?? "").Trim(),
        Dns = string.Join(",", SplitList(s.Dns))
    };

    private static NetworkApplyResult Modify(string connection, NetworkSettings s)
    {
        var address = !string.IsNullOrEmpty(s.Address) ? $"{s.Address}/{s.Prefix}" : "";
        try
        {
            var r = RunNmcli("con", "mod", connection,
                "ipv4.method", s.Dhcp ? "auto" : "manual",
                "ipv4.addresses", address,
                "ipv4.gateway", s.Gateway ?? "",
                "ipv4.dns", s.Dns ?? "");
            // A non-zero exit becomes code nmcli with stderr as the message. A timeout or start
            // failure is caught below with the same code.
            if (r.ExitCode != 0)
                return Fail("nmcli", r.Error.Trim());
        }
        catch (Exception ex)
        {
            EventsLogger.Error(nameof(RaspberryNetwork), ex, "{9A4C2E7F-1B6D-4F3A-B8E2-7D0C5A9F1E36}");
            return Fail("nmcli", ex.Message);
        }

        return new NetworkApplyResult { Ok = true };
    }

    // nmcli con up рвёт SSH-сессию, поэтому в фоне и с задержкой.
    // устанавливаем сетевые реквизиты (отложенный)
    private static void BringUpLater(string connection)
    {
        if (string.IsNullOrEmpty(connection))
            return;

        // Not awaited, so the caller returns at once. The task waits one second before con up,
        // only logs failures, and raises Changed afterwards either way.
        _ = Task.Run(async () =>
        {
            await Task.Delay(1000).ConfigureAwait(false);
            try
            {
                var r = RunNmcli("con", "up", connection);
                if (r.ExitCode != 0)
                    EventsLogger.Info(nameof(RaspberryNetwork), "nmcli con up '" + connection + "': " +
                                                                r.Error.Trim());
            }
            catch (Exception ex)
            {
                EventsLogger.Error(nameof(RaspberryNetwork), ex, "{5D2B8F1A-6E3C-4A7D-9F0B-1C4E8A2D7B53}");
            }

            RaiseChanged();
        });
    }

    private static void SavePending()
    {
        try
        {
            // A write failure is only logged, and the trial continues without restart recovery.
            File.WriteAllText(PendingFile, JsonSerializer.Serialize(_pending));
        }
        catch (Exception ex)
        {
            EventsLogger.Error(nameof(RaspberryNetwork), ex, "{2F7E9C3B-8A1D-4E6F-B5C2-9D3A7E1F4B68}");
        }
    }

    /// <summary>
    /// Called under Sync by Confirm and Rollback. It stops the timer, forgets the record and
    /// removes the file.
    /// </summary>
    private static void ClearPending()
    {
        _rollbackTimer?.Dispose();
        _rollbackTimer = null;
        _pending = null;
        try
        {
            if (File.Exists(PendingFile))
                File.Delete(PendingFile);
        }
        catch (Exception ex)
        {
            EventsLogger.Error(nameof(RaspberryNetwork), ex, "{6B1A4D8E-3C9F-4F2B-A7D5-0E8C2B6F9A17}");
        }
    }

    private static NetworkApplyResult Fail(string code, string message = "") => new()
    {
        Ok = false, Error = code, Message = message ?? ""
    };

    private static string Describe(NetworkSettings s)
    {
        if (s == null)
            return "-";
        var address = s.Dhcp ? "DHCP" : $"{s.Address}/{s.Prefix}";
        return $"{address}, шлюз '{s.Gateway}', DNS '{s.Dns}'";
    }

    internal static void RaiseChanged()
    {
        try
        {
            Changed?.Invoke();
        } catch (Exception ex) { EventsLogger.Error(nameof(RaspberryNetwork), ex, "{8E3F1B7C-2D6A-4C9E-B1F4-6A0D3E8C5B29}"); }
    }

    internal static CommandResult RunNmcli(params string[] args) => RunNmcli(CommandTimeoutMs, args);

    /// <summary>
    /// Each argument is added on its own, so a profile name such as "Wired connection 1" reaches
    /// nmcli as a single argument.
    /// </summary>
    internal static CommandResult RunNmcli(int timeoutMs, params string[] args)
    {
        var psi = new ProcessStartInfo("nmcli")
        {
            RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            CreateNoWindow = true
        };
        foreach (var a in args)
            psi.ArgumentList.Add(a);

        using var process = Process.Start(psi) ?? throw new InvalidOperationException("nmcli не запустился");
        // Both streams are read asynchronously before waiting, so a child that fills a pipe buffer
        // cannot stall while this thread waits for it to exit.
        var outTask = process.StandardOutput.ReadToEndAsync();
        var errTask = process.StandardError.ReadToEndAsync();
        // After timeoutMs (30 000 by default) the process is killed, and the TimeoutException
        // names the first two arguments, such as "con mod".
        if (!process.WaitForExit(timeoutMs))
        {
            try
            {
                process.Kill();
            }
            catch
            {
                // ignored
            }

            throw new TimeoutException(
                $"nmcli {args.FirstOrDefault()} {args.Skip(1).FirstOrDefault()}: нет ответа за {timeoutMs / 1000} с");
        }

        return new CommandResult { ExitCode = process.ExitCode, Output = outTask.Result, Error = errTask.Result };
    }

    // Разбор вывода nmcli -t: разделитель ':', экранирование '\'
    internal static List<string> SplitTerse(string line)
    {
        var fields = new List<string>();
        var current = new System.Text.StringBuilder();
        for (var i = 0; i < line.Length; i++)
        {
            var c = line[i];
            if (c == '\\' && i + 1 < line.Length)
                current.Append(line[++i]);
            else if (c == ':')
            {
                fields.Add(current.ToString());
                current.Clear();
            }
            else
                current.Append(c);
        }
        fields.Add(current.ToString());
        return fields;
    }

    internal sealed class CommandResult
    {
        public int ExitCode;
        public string Output = "";
        public string Error = "";
    }

    #endregion
}

// Информация о точке из общего списка
public class WifiNetworkInfo
{
    public string Ssid { get; set; } = "";
    public int Signal { get; set; }
    public string Security { get; set; } = "";
    public int Channel { get; set; }
    public int Frequency { get; set; }
    public bool Visible { get; set; }
    public bool InUse { get; set; }
    public string SavedUuid { get; set; } = "";
    public string SavedName { get; set; } = "";
}
