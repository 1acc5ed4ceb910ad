/*
 * Declares an empty provider class and a settings class with Project.
 */
namespace Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.Base
{
    internal class P4ProviderBase
    {
    }

    public class P4ProviderSettingsBase
    {
        public string Project { get; set; }
    }
}
