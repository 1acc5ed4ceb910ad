/*
 * Bit flags for an Ippon UPS status value; only bit 7 (128) is defined.
 */
using System;

namespace Rennodex.PowerTools.UpsClients
{
    [Flags]
    public enum IpponUpsFlags : int
    {
        ACDown = 0b10000000,
    }
}
