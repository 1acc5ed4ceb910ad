/*
 * Packet contracts: each serializes itself through a Wrapper and exposes a byte Id, optionally a
 * SubId.
 */
using System.Collections.Concurrent;

namespace Rennodex.Panel.HPLC.Rennodex.Helpers
{
    public interface IBinarySerializable
    {
        void Serialize(Wrapper wrapper);
    }

    public interface IPacket : IBinarySerializable
    {
        byte Id { get; }
    }

    interface ISubIdPacket : IPacket
    {
        byte SubId { get; }
    }
}
