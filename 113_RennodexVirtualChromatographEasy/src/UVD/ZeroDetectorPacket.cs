/*
 * Command with id 0x43 and no payload unless one is assigned.
 */
namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class ZeroDetectorPacket : CommandPacket
    {
        internal const byte ID = 0x43;

        public override byte Id => ID;
    }
}
