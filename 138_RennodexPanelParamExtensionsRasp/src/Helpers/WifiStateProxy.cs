using System;

namespace Rennodex.Panel.ParamExtensions.RaspberryPiPlugin.Helpers;

/// <summary>
/// Состояние Wi-Fi через NetworkManager.
/// </summary>
public class WifiStateProxy
{
    /// <summary>
    /// Есть ли nmcli и wifi-радиомодуль в системе.
    /// </summary>
    public bool Supported { get; set; }

    /// <summary>
    /// Включён ли Wi-Fi (NetworkManager WIFI).
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Включён ли радиомодуль WIFI (аппаратно).
    /// </summary>
    public bool HardwareEnabled { get; set; }

    /// <summary>
    /// Имя интерфейса wifi-устройства, например wlan0.
    /// Пустая строка, если устройства нет.
    /// </summary>
    public string Device { get; set; } = "";

    /// <summary>
    /// Состояние устройства NetworkManager, например connected.
    /// </summary>
    public string State { get; set; } = "";

    /// <summary>
    /// SSID текущей сети Wi-Fi, если подключено. Иначе пусто.
    /// </summary>
    public string Ssid { get; set; } = "";

    /// <summary>
    /// Имя активного соединения NetworkManager, пусто, если не подключено.
    /// </summary>
    public string Connection { get; set; } = "";

    /// <summary>
    /// Найденные и сохранённые сети Wi-Fi: сначала подключённая,
    /// затем доступные по убыванию сигнала, затем сохранённые.
    /// </summary>
    public WifiNetworkInfo[] Networks { get; set; } = Array.Empty<WifiNetworkInfo>();
}
