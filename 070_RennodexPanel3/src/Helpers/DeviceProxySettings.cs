/*
 * Keeps the proxy task in proxy.json, in the panel's data_dir or else the program's base
 * directory. Load prefers the file and otherwise builds the task from the proxy_target and
 * proxy_port arguments.
 */
using System.Net;
using System.Text.Json;

using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel3.Helpers;

/// <summary>Файл, в котором прокси запоминает задание. Лежит в каталоге данных панели или рядом с программой</summary>
internal static class DeviceProxySettings
{
    private const string FileName = "proxy.json";

    private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
    {
        WriteIndented = true
    };

    /// <summary>
    /// Computed again on each access, so it follows the current data_dir.
    /// </summary>
    public static string FilePath => Path.Combine(
        string.IsNullOrEmpty(CommandLine.data_dir) ? AppContext.BaseDirectory : CommandLine.data_dir,
        FileName);

    public static bool FileExists => File.Exists(FilePath);

    /// <summary>Задание из файла, или задание из командной строки, если файла нет</summary>
    public static DeviceProxySettingsProxy Load(out DeviceProxySettingsSource source)
    {
        if (FileExists)
        {
            try
            {
                // Uses default options, which match property names case-sensitively, the same
                // names that Save writes.
                var fromFile = JsonSerializer.Deserialize<DeviceProxySettingsProxy>(File.ReadAllText(FilePath));

                // JSON containing only null, or a read or parse error (logged), falls through to
                // the command line.
                if (fromFile != null)
                {
                    source = DeviceProxySettingsSource.File;
                    return fromFile;
                }
            }
            catch (Exception e)
            {
                Converter.Logger.EventsLogger.Error(nameof(DeviceProxySettings), e, "{4B7E2A9C-1D5F-4E3B-8C6A-9F2D0B7E1A35}");
            }
        }

        var fromCommandLine = FromCommandLine();
        // None means the command line does not enable a proxy, but the disabled task is still
        // returned.
        source = fromCommandLine.Enabled ? DeviceProxySettingsSource.CommandLine : DeviceProxySettingsSource.None;
        return fromCommandLine;
    }

    /// <summary>Задание из командной строки</summary>
    public static DeviceProxySettingsProxy FromCommandLine()
    {
        // A negative port is clamped to 0.
        var settings = new DeviceProxySettingsProxy { ListenPort = Math.Max(CommandLine.proxy_port, 0) };

        if (IPEndPoint.TryParse(CommandLine.proxy_target ?? "", out var target))
        {
            settings.TargetHost = target.Address.ToString();
            settings.TargetPort = target.Port;
        }

        // Both values are needed. For example, proxy_port=5300 alone gives a disabled task.
        settings.Enabled = CommandLine.proxy_port > 0 && settings.TargetHost.Length > 0;
        return settings;
    }

    /// <summary>
    /// Overwrites the whole file with indented JSON.
    /// </summary>
    public static void Save(DeviceProxySettingsProxy settings) =>
        File.WriteAllText(FilePath, JsonSerializer.Serialize(settings, JsonOptions));

    public static void Delete()
    {
        if (FileExists)
            File.Delete(FilePath);
    }
}
