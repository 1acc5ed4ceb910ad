/*
 * Modbus parameter kinds: input registers or holding registers, the protocol's two register
 * tables.
 */
namespace Rennodex.Panel3.Communication
{
    public enum ModBusParamCategory
    {
        Input,
        Holding,
    }
}
