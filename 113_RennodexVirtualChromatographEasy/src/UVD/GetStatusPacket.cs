/*
 * Status request command with no payload; only its id is defined.
 */
namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class GetStatusPacket : CommandPacket
    {
        private const byte ID = 0x4B;

        public override byte Id => ID;
    }
}
