/*
 * Encodings for panel parameter values, the same as AnalyticParamValueType without DateTime.
 */
namespace Rennodex.ModBusServer.Model.Panel
{
    public enum PanelParamValueType
    {
        Short,
        UShort,
        Int,
        UInt,
        Float,
        FloatInverse,
        Double,
        DoubleInverse,
        String
    }
}
