/*
 * Defines three element kind codes, with zero meaning Unknown.
 */
using System;

namespace Rennodex.A4MSD.Data.StoreUtils
{
    public enum OldElementaryScanType
    {
        Unknown = 0x0,
        Sim = 0x1,
        Range = 0x2
    }
}
