/*
 * Encoding of an analytic property value: integers, floats, doubles, strings or date-time.
 */
namespace Rennodex.ModBusServer.Model.Analytic.Property
{
    public enum AnalyticParamValueType
    {
        Short,
        UShort,
        Int,
        UInt,
        Float,
        FloatInverse,
        Double,
        DoubleInverse,
        String,
        DateTime
    }
}
