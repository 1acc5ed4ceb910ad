/*
 * Packet whose Serialize adds no fields and whose Id starts at 0, so it carries no payload data.
 */
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.Pump
{
    public class InitPacket : IPacket, IBinarySerializable
    {
        public InitPacket()
        {
            Id = 0;
        }

        public void Serialize(Wrapper wrapper)
        {}
        public byte Id { get; set; }
    }
}
