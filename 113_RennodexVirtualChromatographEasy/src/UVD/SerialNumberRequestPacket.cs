/*
 * Command with no payload, distinguished only by id 0x56.
 */
namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class SerialNumberRequestPacket : CommandPacket
    {
        internal const byte ID = 0x56;

        public override byte Id => ID;
    }
}
