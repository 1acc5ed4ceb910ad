using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Periphery.Connection
{
    /// <summary>
    /// Frames ("cadrs") of the periphery devices: the instrument framing of FrameProcessor
    /// (C0 payload CRC C1).
    /// </summary>
    public static class CadrHelper
    {
        /// <summary>
        /// Payloads of the whole frames in the data, CRC bytes dropped; null data gives an empty list.
        /// </summary>
        public static List<byte[]> GetCadrs(this byte[] data)
        {
            var cadrs = new List<byte[]>();
            if (data == null)
                return cadrs;

            var processor = new FrameProcessor { PacketReaded = frame => cadrs.Add(frame.Slice(0, frame.Count - 2).ToArray()) };
            processor.Read(new ArraySegment<byte>(data));
            return cadrs;
        }

        /// <summary>
        /// The frame for the payload, with its CRC.
        /// </summary>
        public static byte[] WrapCadrByCrc(this byte[] data)
        {
            return new FrameProcessor().CreatePacket(data).ToArray();
        }
    }
}
