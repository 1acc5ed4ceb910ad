/*
 * Empty packet with type code 0x0 and no fields, which Device queues periodically after
 * connecting.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;

namespace Rennodex.VirtualChromatograph.Rennodex.Pump
{
    class InitPacket : IPacket, IBinarySerializable
    {
        public InitPacket()
        {
            Id = 0x0;
        }

        public void Serialize(Wrapper wrapper)
        {

        }
        public byte Id { get; set; }
    }
}
