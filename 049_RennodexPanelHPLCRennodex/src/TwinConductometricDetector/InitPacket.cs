/*
 * Packet with only an Id and an empty Serialize. Instrument.GetInitPacket returns it as the init
 * packet.
 */
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.TwinConductometricDetector
{
    public class InitPacket : IPacket
    {
        public InitPacket()
        {
            Id = (int)TxPacketId.Init;
        }

        public void Serialize(Wrapper wrapper)
        {
        }

        public byte Id { get; set; }
    }
}
