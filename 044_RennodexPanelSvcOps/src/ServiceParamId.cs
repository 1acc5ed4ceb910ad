/*
 * Address of one parameter: instrument id and index, then device id, device number and parameter
 * id.
 */
namespace Rennodex.Panel.SvcOps
{
    public class ServiceParamId
    {
        public string InstrumentId { get; set; }

        public int InstrumentIndex { get; set; }
        public string DeviceId { get; set; }
        public int DeviceNumber { get; set; }
        public string ParamId { get; set; }
    }
}
