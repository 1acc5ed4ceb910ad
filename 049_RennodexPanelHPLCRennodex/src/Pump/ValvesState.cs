/*
 * Bit flags for valves A to D; they combine, e.g. A|C = 5.
 */
using System;

namespace Rennodex.Panel.HPLC.Rennodex.Pump
{
    [Flags]
    public enum ValvesState
    {
        A = 0x1,
        B = 0x2,
        C = 0x4,
        D = 0x8,
    }
}
