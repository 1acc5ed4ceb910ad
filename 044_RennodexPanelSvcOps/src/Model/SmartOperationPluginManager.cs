using System;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.SvcOps.Model;
/// <summary>
/// Менеджер модулей операций СО
/// </summary>
public class SmartOperationPluginManager : PluginManager<SmartOperationItem>
{
    /// <remarks>Указанная папка модулей</remarks>
    protected override string SubFolder { get; } = string.Empty;

    /// <summary>
    /// Private so the static Instance is the only manager.
    /// </summary>
    private SmartOperationPluginManager()
    {
    }

    /// <summary>
    /// Фильтр файлов модулей
    /// </summary>
    /// <param name="fileName">Имя файла</param>
    /// <returns>bool</returns>
    protected override bool FileFilter(string fileName)
    {
        // Only files whose names contain "SvcOps", ignoring case, are loaded as step modules; null
        // names are rejected.
        return fileName != null && fileName.IndexOf("SvcOps", StringComparison.InvariantCultureIgnoreCase) >= 0;
    }

    protected override void OnError(Exception e, string message)
    {
        EventsLogger.Error(this, e, message);
    }

    protected override void OnDebug(string message)
    {
        EventsLogger.Debug(this, message);
    }

    /// <summary>
    /// SmartOperationPluginManager Instance
    /// </summary>
    public static SmartOperationPluginManager Instance = new SmartOperationPluginManager();
}
