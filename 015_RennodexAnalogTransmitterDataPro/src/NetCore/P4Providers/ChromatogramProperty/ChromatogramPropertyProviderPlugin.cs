/*
 * Plugin entry with id "ChromatogramPropertyProvider"; each GetProvider call creates a new
 * ChromatogramPropertyProvider.
 */
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.ChromatogramProperty
{
    public class ChromatogramPropertyProviderPlugin : ITransmitterDataProviderPlugin
    {
        public string Id => "ChromatogramPropertyProvider";

        public string Name => "Chromatogram property";

        public ITransmitterDataProvider GetProvider()
        {
            return new ChromatogramPropertyProvider();
        }
    }
}
