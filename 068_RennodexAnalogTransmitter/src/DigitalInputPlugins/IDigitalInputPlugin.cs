using Rennodex.Panel.Plugin.Common;

namespace Rennodex.AnalogTransmitter.DigitalInputPlugins;

/// <summary>
/// Плагин дискретных входов
/// </summary>
public interface IDigitalInputPlugin: IPluginInfo, IPluginMetadata
{
    /// <summary>
    /// Уникальный идентификатор плагина
    /// </summary>
    string Id { get; }

    /// <summary>
    /// Получить новый обработчик
    /// </summary>
    IDigitalInputProcessor GetProcessor();
}
