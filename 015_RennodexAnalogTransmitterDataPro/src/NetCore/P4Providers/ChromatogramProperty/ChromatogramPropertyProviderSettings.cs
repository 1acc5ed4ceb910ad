/*
 * ChromatogramPropertyProvider settings: project to watch, property path to read, optional
 * sampling-place filter.
 */
namespace Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.ChromatogramProperty
{
    public class ChromatogramPropertyProviderSettings
    {
        public string Project { get; set; }
        public string ValuePath { get; set; }
        public string SamplingPlaceFilter { get; set; }
    }
}
