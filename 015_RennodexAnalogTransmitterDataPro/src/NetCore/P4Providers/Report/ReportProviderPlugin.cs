/*
 * Registers the report provider as a plugin under the fixed id "ReportProvider" with a display
 * name, and returns a new ReportProvider on each GetProvider call.
 */
using System.Resources;
using Rennodex.AnalogTransmitter.DataProvider.Properties;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.Report
{
    public class ReportProviderPlugin : ITransmitterDataProviderPlugin
    {
        private const string ID = "ReportProvider";
        private static string PluginName = "Measurement result";

        public string Id => ID;

        public string Name => PluginName;

        public ITransmitterDataProvider GetProvider()
        {
            return new ReportProvider();
        }
    }
}
