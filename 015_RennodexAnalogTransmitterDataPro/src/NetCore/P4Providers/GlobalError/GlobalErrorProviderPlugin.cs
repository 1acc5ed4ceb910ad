/*
 * Registers the global error provider under a fixed id and display name; each GetProvider call
 * builds a separate provider with its own settings and subscriptions.
 */
using Rennodex.AnalogTransmitter.DataProvider;

namespace Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.GlobalError
{
    public class GlobalErrorProviderPlugin : ITransmitterDataProviderPlugin
    {
        private const string ID = "GlobalErrorDataProvider";
        private static string PluginName = "Global error";

        public string Id => ID;

        public string Name => PluginName;

        public ITransmitterDataProvider GetProvider()
        {
            return new GlobalErrorDataProvider();
        }
    }
}
