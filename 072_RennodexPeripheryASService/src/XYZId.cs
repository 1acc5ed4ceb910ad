/*
 * Counted from Id = 1: RamX to RamCRC are 3 to 6, and EepX to EepCRC are 7 to 10.
 */
using System;
using Rennodex.Periphery.Connection;

namespace Rennodex.Periphery.ASService
{
    public enum XYZId : int
    {
        Id = 1,
        Type,
        RamX,
        RamY,
        RamZ,
        RamCRC,
        EepX,
        EepY,
        EepZ,
        EepCRC
    }
}
