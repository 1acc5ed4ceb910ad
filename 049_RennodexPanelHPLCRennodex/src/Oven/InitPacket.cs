/*
 * Packet with identifier 0 and an empty payload, returned by Instrument from GetInitPacket.
 */
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.Oven;

public class InitPacket : IPacket, IBinarySerializable {
    public InitPacket() {
        Id = 0;
    }

    public void Serialize(Wrapper wrapper) { }

    public byte Id { get; set; }
}
