/*
 * Integer identifiers counted from zero, so Id is 0 and MinZ is 5.
 */
using System;
using Rennodex.Periphery.Connection;

namespace Rennodex.Periphery.ASService
{
    public enum RealZ24Id : int
    {
        Id,
        Type,
        ZPos,
        RamZ,
        MaxZ,
        MinZ
    }
}
