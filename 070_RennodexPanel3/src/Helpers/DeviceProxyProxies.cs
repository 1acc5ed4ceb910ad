/*
 * Plain data objects passed between DeviceProxy, the settings file and the web panel: the proxy
 * task, the task with its source and the command-line task, a snapshot of runtime state, and the
 * outcome of an apply or a reset.
 */
namespace Rennodex.Panel3.Helpers;

/// <summary>Задание прокси</summary>
public class DeviceProxySettingsProxy
{
    /// <summary>
    /// TryStart uses the default when MaxClients is out of range, and Validate uses the limit as
    /// the inclusive upper bound.
    /// </summary>
    public const int DefaultMaxClients = 3;
    public const int MaxClientsLimit = 32;

    public bool Enabled { get; set; }

    public int TargetPort { get; set; }

    public int ListenPort { get; set; }

    public string TargetHost { get; set; } = "";

    public int MaxClients { get; set; } = DefaultMaxClients;
}

/// <summary>Задание прокси и то, откуда оно взялось</summary>
public class DeviceProxyInfoProxy
{
    public DeviceProxySettingsProxy? Settings { get; set; }

    public DeviceProxySettingsSource Source { get; set; }

    /// <summary>
    /// The command-line task, filled in even while the file's task is in use.
    /// </summary>
    public DeviceProxySettingsProxy? Launch { get; set; }

    public string FilePath { get; set; } = "";
}

/// <summary>Состояние прокси</summary>
public class DeviceProxyStateProxy
{
    public bool Running { get; set; }

    public int ListenPort { get; set; }

    public bool DeviceConnected { get; set; }

    public int Clients { get; set; }

    public int MaxClients { get; set; }

    public DateTime? RunningSince { get; set; }

    public string Error { get; set; } = "";
}

/// <summary>Результат применения задания прокси</summary>
public class DeviceProxyApplyResult
{
    public bool Ok { get; set; }

    /// <summary>
    /// Short code such as targetHost, portBusy or save, with any exception text in Message.
    /// </summary>
    public string Error { get; set; } = "";

    public string Message { get; set; } = "";
}
