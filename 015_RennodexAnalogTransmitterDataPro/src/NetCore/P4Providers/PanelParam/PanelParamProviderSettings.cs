/*
 * Plain JSON-serialized configuration naming the instrument parameter to read and which of its
 * value kinds to publish.
 */
namespace Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.PanelParam
{
    public class PanelParamProviderSettings
    {
        public string InstrumentId { get; set; }
        public int InstrumentIndex { get; set; }
        public string DeviceId { get; set; }
        public string ParameterId { get; set; }
        public PanelParamType ParamType { get; set; }

        /// <summary>
        /// Defaults to 1 when absent from the JSON, and is passed to ParamFinder together with the
        /// ids.
        /// </summary>
        public int DeviceNumber { get; set; } = 1;
    }
}
