/*
 * Plain settings object for ReportProvider, carried as JSON; Occurrence starts at 1 on a fresh
 * instance, such as the fallback used on bad input.
 */
namespace Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.Report
{
    public class ReportProviderSettings
    {
        public string Project { get; set; }
        public string ValuePath { get; set; }
        public string ValueName { get; set; }
        public int Occurrence { get; set; } = 1;
        public string FilterPath { get; set; }
        public string FilterName { get; set; }
        public string FilterValue { get; set; }
    }
}
