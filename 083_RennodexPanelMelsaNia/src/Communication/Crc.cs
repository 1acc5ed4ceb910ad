using System;
using System.Collections.Generic;

namespace Rennodex.Panel.MelsaNia.Communication
{
    /// <summary>
    /// CRC-16/X-25 of the frames (polynomial 0x1021 reflected, initial value and final xor 0xFFFF),
    /// sent after the payload, low byte first.
    /// </summary>
    public static class Crc
    {
        public static ushort Calc(IEnumerable<byte> data)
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
        /// Whether the last two bytes of the frame are the CRC of the bytes before them.
        /// </summary>
        public static bool CheckCrc(ArraySegment<byte> frame)
        {
            if (frame.Array == null || frame.Count < 2)
            {
                return false;
            }

            var payload = new ArraySegment<byte>(frame.Array, frame.Offset, frame.Count - 2);
            var crc = frame.Array[frame.Offset + frame.Count - 2] | (frame.Array[frame.Offset + frame.Count - 1] << 8);
            return crc == Calc(payload);
        }
    }
}
