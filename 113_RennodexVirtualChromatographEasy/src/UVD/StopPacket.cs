/*
 * Command with no payload, distinguished only by id 0x47.
 */
namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class StopPacket : CommandPacket
    {
        internal const byte ID = 0x47;

        public override byte Id => ID;
    }
}
