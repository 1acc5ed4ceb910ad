/*
 * Minimal packet whose Serialize handles only the Id byte; Serialize never touches NumCell.
 */
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.TwinConductometricDetector
{
    public class PacketHeader : IPacket
    {
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Id, b => Id = b);
        }

        public byte Id { get; set; }

        public byte NumCell { get; set; }
    }
}
