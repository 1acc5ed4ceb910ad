/*
 * Registers the instrument parameter provider under a fixed id and display name; each call returns
 * a new provider with its own timer.
 */
using Rennodex.AnalogTransmitter.DataProvider;

namespace Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.PanelParam
{
    public class PanelParamProviderPlugin : ITransmitterDataProviderPlugin
    {
        public string Id => "PanelParamProvider";
        public string Name => "Instrument parameter";

        public ITransmitterDataProvider GetProvider()
        {
            return new PanelParamProvider();
        }
    }
}
