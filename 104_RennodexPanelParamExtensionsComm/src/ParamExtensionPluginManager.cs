using System;
using Rennodex.Panel.Common;
using Rennodex.Panel.Plugin.Common;


namespace Rennodex.Panel.ParamExtensions.Common;

/// <summary>
/// Загрузчик плагинов расширений параметров
/// </summary>
public class ParamExtensionPluginManager : PluginManager<IParamExtensionPlugin>
{
    /// <summary>
    /// Экземпляр менеджера
    /// </summary>
    private static ParamExtensionPluginManager _instance;

    /// <summary>
    /// Конструктор
    /// </summary>
    private ParamExtensionPluginManager()
    {
    }

    /// <summary>
    /// Получение экземпляра компоненты
    /// </summary>
    public static ParamExtensionPluginManager Instance => _instance ??= new ParamExtensionPluginManager();

    /// <summary>
    /// Имя подкаталога
    /// </summary>
    protected override string SubFolder => "";

    /// <summary>
    /// Фильтр загружаемых Dll
    /// </summary>
    protected override bool FileFilter(string fileName)
    {
        // Matches anywhere in the name, ignoring case, so "MyParamExtensions.dll" and
        // "paramextensions.x.dll" both load; a null name is rejected rather than thrown on.
        return fileName != null && fileName.IndexOf("ParamExtensions", StringComparison.InvariantCultureIgnoreCase) >= 0;
    }

    /// <summary>
    /// Ошибка
    /// </summary>
    protected override void OnError(Exception e, string message)
    {
        // Errors and debug messages go to the shared events logger with this manager as the
        // source.
        Converter.Logger.EventsLogger.Error(this, e, message);
    }

    /// <summary>
    /// Сообщение
    /// </summary>
    protected override void OnDebug(string message)
    {
        // Debug output only; nothing here stops or changes loading.
        Converter.Logger.EventsLogger.Debug(this, message);
    }
}
