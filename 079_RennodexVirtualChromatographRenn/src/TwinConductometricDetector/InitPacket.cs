/*
 * Packet with Id 0 and an empty Serialize, so nothing beyond the Id goes through the wrapper.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.TwinConductometricDetector
{
    /// <summary>
    /// пакет - шлюз
    /// </summary>
    class InitPacket : IPacket
    {
        public InitPacket() { Id = 0; }
        public void Serialize(Wrapper wrapper) { }
        public byte Id { get; set; }
    }
}
