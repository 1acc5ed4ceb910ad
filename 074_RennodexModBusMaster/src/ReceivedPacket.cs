/*
 * Decodes the three header bytes shared by all replies; a source shorter than three bytes leaves
 * every field zero.
 */
namespace Rennodex.ModBus.Master
{
    public class ReceivedPacket
    {
        public ReceivedPacket(byte[] source)
        {
            if (source.Length < 3) return;

            DeviceId = source[0];
            FuncId = source[1];
            ByteCount = source[2];
        }

        public byte DeviceId { get; private set; }
        
        public byte FuncId { get; private set; }

        public byte ByteCount { get; private set; }
    }
}
