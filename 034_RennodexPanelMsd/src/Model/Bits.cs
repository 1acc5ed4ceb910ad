/*
 * Names each of the 32 bits of an unsigned 32-bit word, so Bn is 1 shifted left n places. Being
 * flags, the members combine with OR and are tested with a mask: B0 | B4 gives 0x11, and (value &
 * B4) != 0 tests bit 4.
 */
using System;

namespace Rennodex.Panel.MSD.Model
{
    [Flags]
    public enum Bits : UInt32
    {
        B0 = 0x00000001,
        B1 = 0x00000002,
        B2 = 0x00000004,
        B3 = 0x00000008,
        B4 = 0x00000010,
        B5 = 0x00000020,
        B6 = 0x00000040,
        B7 = 0x00000080,
        B8 = 0x00000100,
        B9 = 0x00000200,
        B10 = 0x00000400,
        B11 = 0x00000800,
        B12 = 0x00001000,
        B13 = 0x00002000,
        B14 = 0x00004000,
        B15 = 0x00008000,
        B16 = 0x00010000,
        B17 = 0x00020000,
        B18 = 0x00040000,
        B19 = 0x00080000,
        B20 = 0x00100000,
        B21 = 0x00200000,
        B22 = 0x00400000,
        B23 = 0x00800000,
        B24 = 0x01000000,
        B25 = 0x02000000,
        B26 = 0x04000000,
        B27 = 0x08000000,
        B28 = 0x10000000,
        B29 = 0x20000000,
        B30 = 0x40000000,
        B31 = 0x80000000
    }
}
