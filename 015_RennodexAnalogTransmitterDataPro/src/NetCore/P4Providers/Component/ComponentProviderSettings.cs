/*
 * ComponentProvider settings: project, name to match, whether to match components or groups, value
 * category to sum, sampling-place filter.
 */
namespace Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.Component
{
    public class ComponentProviderSettings
    {
        public string Project { get; set; }
        public string ComponentName { get; set; }
        public ComponentProviderSource Source { get; set; }
        public ComponentProviderValueCategory Category { get; set; }
        public string SamplingPlaceFilter { get; set; }
    }
}
