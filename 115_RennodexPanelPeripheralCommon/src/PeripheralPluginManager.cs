using Rennodex.Converter.Logger;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// The periphery plugins of the program folder: assemblies whose names contain "Peripher"
/// (Rennodex.Periphery.*, *.Peripheral). One instance per plugin, shared, as the device
/// factories key their devices by plugin.
/// </summary>
public class PeripheralPluginManager : PluginManager<IPeripheralPlugin>
{
    private PeripheralPluginManager()
    {
        IsSingleInstancePlugin = true;
    }

    public static PeripheralPluginManager Instance { get; } = new PeripheralPluginManager();

    protected override string SubFolder => "";

    protected override bool FileFilter(string fileName)
    {
        return fileName != null && fileName.IndexOf("Peripher", StringComparison.InvariantCultureIgnoreCase) >= 0;
    }

    protected override void OnError(Exception e, string message)
    {
        EventsLogger.Error(this, e, message);
    }

    protected override void OnDebug(string message)
    {
        EventsLogger.Debug(this, message);
    }
}
