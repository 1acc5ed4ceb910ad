/*
 * Sample information fields: sampling place, sample name and sampling date.
 */
namespace Rennodex.ModBusServer.Model.Panel
{
    public enum SampleInfoParamType
    {
        SamplingPlace,
        SampleName,
        SamplingDate
    }
}
