/*
 * Value key made of a packet's three identity bytes. Two keys are equal when all three bytes
 * match, and hashing follows the same rule, so it can serve as a dictionary key.
 */
using System;
using Rennodex.Panel.MelsaNia.Helpers;

namespace Rennodex.Panel.MelsaNia.Packets
{
    /// <summary>
    /// The identity bytes M, P and C that open every packet on the wire.
    /// </summary>
    public readonly struct PacketKey : IEquatable<PacketKey>
    {
        public PacketKey(byte m, byte p, byte c)
        {
            M = m;
            P = p;
            C = c;
        }

        public PacketKey(IPacket packet) : this(packet.M, packet.P, packet.C)
        {
        }

        public byte M { get; }

        public byte P { get; }

        public byte C { get; }

        public bool Equals(PacketKey other) => M == other.M && P == other.P && C == other.C;

        public override bool Equals(object obj) => obj is PacketKey other && Equals(other);

        /// <summary>
        /// Each byte gets its own 8-bit range, so distinct keys never share a hash: 0x72/0x00/0x82
        /// gives 0x720082.
        /// </summary>
        public override int GetHashCode() => (M << 16) | (P << 8) | C;

        /// <summary>
        /// For example, "72/00/82".
        /// </summary>
        public override string ToString() => $"{M:X2}/{P:X2}/{C:X2}";
    }
}
