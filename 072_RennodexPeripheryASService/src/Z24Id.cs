/*
 * Counted from Id = 0: Ram members are 1 to 4 and Eep members 5 to 8, in matching order.
 */
using Rennodex.Periphery.Connection;

namespace Rennodex.Periphery.ASService
{
    public enum Z24Id: int
    {
        Id = 0,
        RamVial1,
        RamVialSliv,
        RamEvaporator,
        RamCRC16,
        EepVial1,
        EepVialSliv,
        EepEvaporator,
        EepCRC16
    }
}
