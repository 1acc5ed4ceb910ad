/*
 * A header that consists of a single byte holding the packet id.
 */
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PassiveDevices.PyrolyticEvaporator
{
    public class SelfHeaderPacket : HeaderPacket<byte>
    {
        public override void Serialize(Wrapper wrapper)
        {
            // Reads or writes the id inherited from HeaderPacket<byte> as one byte.
            wrapper.AsByte(() => Id, (b) => Id = b);
        }
    }
}
