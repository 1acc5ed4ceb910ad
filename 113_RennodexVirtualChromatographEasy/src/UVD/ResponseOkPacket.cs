/*
 * Reply type with id 0x11 and no fields of its own.
 */
namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class ResponseOkPacket : CommandPacket
    {
        internal const byte ID = 0x11;

        public override byte Id => ID;
    }
}
