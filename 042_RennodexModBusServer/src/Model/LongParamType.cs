/*
 * 64-bit integer encoding, plain or inverse, matching StreamWrapper.AsInt64's flag.
 */
namespace Rennodex.ModBusServer.Model;

public enum LongParamType
{
    Long,
    LongInverse
}
