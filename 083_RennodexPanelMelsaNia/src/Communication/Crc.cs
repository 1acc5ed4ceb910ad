using System;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.MelsaNia.Communication
{
    /// <summary>
    /// The CRC of the frames, as Panel.Common's FrameProcessor computes it (CRC-16/X-25), sent after the
    /// payload, low byte first.
    /// </summary>
    public static class Crc
    {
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
            return crc == FrameProcessor.CalcCrc(payload);
        }
    }
}
