using System.Xml.Serialization;

namespace Rennodex.AnalogTransmitter.DigitalInputPlugins;

/// <summary>
/// Обработчик дискретного входа
/// </summary>
public interface IDigitalInputProcessor
{
    /// <summary>
    /// Инициализация
    /// </summary>
    void Init(DigitalDeviceChannel channel);

    /// <summary>
    /// Установить значение входа
    /// </summary>
    void SetInputValue(bool value, DigitalDeviceChannel channel);

    /// <summary>
    /// Настройки
    /// </summary>
    string Settings { get; set; }

    /// <summary>
    /// Событие изменения настроек
    /// </summary>
    event Action<IDigitalInputProcessor>? SettingsChanged;
}
