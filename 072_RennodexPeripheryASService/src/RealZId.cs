/*
 * Same member names as RealZ24Id, but counted from 1, so MinZ is 6.
 */
using System;
using Rennodex.Periphery.Connection;

namespace Rennodex.Periphery.ASService
{
    public enum RealZId : int
    {
        Id = 1,
        Type,
        ZPos,
        RamZ,
        MaxZ,
        MinZ
    }
}
