/*
 * Reply type with id 0x10 and no fields of its own.
 */
namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class ResponseErrorPacket : CommandPacket
    {
        internal const byte ID = 0x10;

        public override byte Id => ID;
    }
}
