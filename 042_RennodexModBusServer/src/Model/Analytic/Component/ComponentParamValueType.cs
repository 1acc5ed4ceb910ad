/*
 * Float or double encoding of a component value, each plain or inverse.
 */
namespace Rennodex.ModBusServer.Model.Analytic.Component
{
    public enum ComponentParamValueType
    {
        Float,
        FloatInverse,
        Double,
        DoubleInverse,
    }
}
