/*
 * Plugin contract that adds a default connection parameters string.
 */
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.Common
{
    public interface IDevicePlugin : IPluginInfo, IPluginMetadata
    {
        string DefaultConnectionParameters { get; }
    }
}
