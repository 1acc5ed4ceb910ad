/*
 * Float or double encoding, plain or inverse, matching the StreamWrapper inverse flag.
 */
namespace Rennodex.ModBusServer.Model
{
    public enum FloatingPointParamType
    {
        Float,
        FloatInverse,
        Double,
        DoubleInverse,
    }
}
