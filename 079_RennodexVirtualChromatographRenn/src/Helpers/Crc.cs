using System.Collections.Generic;
using System.Linq;

namespace Rennodex.VirtualChromatograph.Rennodex.Helpers
{
    /// <summary>
    /// The CRC closing a module frame (C0 … C1, 7D escapes — the PM3 framing): CRC-16/X-25, low byte first.
    /// </summary>
    internal static class Crc
    {
        public static ushort CalcCrc(IEnumerable<byte> data)
        {
            var crc = 0xFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
                }
            }
            return (ushort)(crc ^ 0xFFFF);
        }

        /// <summary>
        /// True when the last two bytes are the CRC of the bytes before them.
        /// </summary>
        public static bool CheckCrc(IList<byte> frame)
        {
            if (frame.Count < 2) return false;
            var crc = CalcCrc(frame.Take(frame.Count - 2));
            return frame[frame.Count - 2] == (byte)crc && frame[frame.Count - 1] == (byte)(crc >> 8);
        }

        /// <summary>
        /// The frame without its CRC (a copy).
        /// </summary>
        public static byte[] TrimCrc(IList<byte> frame)
        {
            return frame.Take(System.Math.Max(0, frame.Count - 2)).ToArray();
        }
    }
}
