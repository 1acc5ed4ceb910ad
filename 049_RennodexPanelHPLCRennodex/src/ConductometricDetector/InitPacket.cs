/*
 * Id 0 init packet with an empty Serialize, so only its header is sent.
 */
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.ConductometricDetector
{
    public class InitPacket : IPacket
    {
        public InitPacket()
        {
            Id = 0;
        }
        public void Serialize(Wrapper wrapper)
        {

        }

        public byte Id { get; set; }
    }
}
