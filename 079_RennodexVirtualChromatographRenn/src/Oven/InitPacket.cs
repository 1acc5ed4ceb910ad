/*
 * A packet with identifier zero whose Serialize adds no fields; Device queues it on every timer
 * tick.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.Oven
{
    internal class InitPacket : IPacket
    {
        public InitPacket()
        {
            Id = 0x00;
        }

        public byte Id { get; set; }

        public void Serialize(Wrapper wrapper)
        {

        }
    }
}
