/*
 * Plugin entry registered under id "ComponentProvider" and name "Component"; each GetProvider call
 * returns a new ComponentProvider with default settings.
 */
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.Component
{
    public class ChromatogramDataProviderPlugin : ITransmitterDataProviderPlugin
    {
        private const string ID = "ComponentProvider";

        private static string PluginName = "Component";

        public string Id => ID;

        public string Name => PluginName;

        public ITransmitterDataProvider GetProvider()
        {
            return new ComponentProvider();
        }
    }
}
