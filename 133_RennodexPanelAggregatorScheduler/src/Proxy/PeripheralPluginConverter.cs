/*
 * Maps a peripheral plugin to a PeripheralPluginProxy holding its id, name and icon.
 * IsDirectConnected depends only on the runtime type: it is true exactly when the plugin
 * implements IDirectConnectedPlugin.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Aggregator.Scheduler.Proxy
{
    public class PeripheralPluginProxy
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }

        public bool IsDirectConnected { get; set; }
    }

    public static class PeripheralPluginConverter
    {
        public static PeripheralPluginProxy ToProxy(this IPeripheralPlugin plugin)
        {
            return new PeripheralPluginProxy()
            {
                Id = plugin.Id,
                Name = plugin.Name,
                Icon = plugin.Icon,
                IsDirectConnected = plugin is IDirectConnectedPlugin
            };

        }
    }
}
