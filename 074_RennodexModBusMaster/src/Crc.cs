using System.Collections.Generic;

namespace Rennodex.ModBus.Master
{
    /// <summary>
    /// ModBus RTU frame check: CRC-16 with polynomial 0xA001 (0x8005 reflected), initial value
    /// 0xFFFF, sent low byte first. For example 01 03 00 00 00 01 gives 0x0A84 (84 0A on the wire).
    /// </summary>
    public static class Crc
    {
        public static ushort CalcCrc(IEnumerable<byte> data)
        {
            ushort crc = 0xFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }

            return crc;
        }

        /// <summary>
        /// True when the last two bytes of the frame are the CRC of the bytes before them.
        /// </summary>
        public static bool CheckCrc(byte[] frame)
        {
            if (frame == null || frame.Length < 3)
            {
                return false;
            }

            var length = frame.Length - 2;
            var crc = CalcCrc(new System.ArraySegment<byte>(frame, 0, length));
            return frame[length] == (byte)crc && frame[length + 1] == (byte)(crc >> 8);
        }
    }
}
