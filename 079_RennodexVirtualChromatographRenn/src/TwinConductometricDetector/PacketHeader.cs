/*
 * Header packet whose Serialize handles only the one-byte Id. NumCell is a plain property outside
 * that layout and has to be set separately.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.TwinConductometricDetector
{
    /// <summary>
    /// пакет - заголовок
    /// </summary>
    class PacketHeader : IPacket
    {
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Id, b => Id = b);
        }

        public byte Id { get; set; }
        public byte NumCell { get; set; }
    }
}
