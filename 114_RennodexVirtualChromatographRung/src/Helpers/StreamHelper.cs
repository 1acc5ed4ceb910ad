/*
 * Extension methods that find and cut marker-delimited frames from a seekable stream; they depend
 * on Length and Position and rewind when a frame is incomplete.
 */
using System.Collections.Generic;
using System.IO;

namespace Rennodex.VirtualChromatograph.Runge.Helpers
{
    /// <summary>
    /// Методы-расширения для потока Stream
    /// </summary>
    public static class StreamHelper
    {
        /// <summary>
        /// Перейти к маркеру
        /// </summary>
        public static bool SeekTo(this Stream stream, byte marker)
        {
            var b = -1;
            while (b != marker && stream.Length > stream.Position) b = stream.ReadByte();
            // Steps back so the position rests on the marker itself; without a marker the stream
            // stays at its end.
            if (b == marker) stream.Position--;

            return b == marker;
        }

        /// <summary>
        /// Прочитать до маркера
        /// </summary>
        public static byte[] ReadToMarker(this Stream stream, byte marker)
        {
            // Example: for bytes 41 42 0D 43 and marker 0D, the call returns 41 42 0D, marker
            // included, and leaves the position on 43.
            var buffer = new List<byte>();

            var b = -1;
            while (b != marker && stream.Length > stream.Position)
            {
                b = stream.ReadByte();
                buffer.Add((byte)b);
            }
            // On a miss the position returns to where the call began, and null is returned.
            if (b != marker)
                stream.Position -= buffer.Count;

            return b != marker ? null : buffer.ToArray();
        }

        /// <summary>
        /// Прочитать данные до разделителя
        /// </summary>
        public static byte[] ReadFrames(this Stream stream, byte delimeter)
        {
            var buffer = new List<byte>();

            byte[] frame;
            // Frames keep their delimiters; a trailing part without a delimiter stays unread, and
            // an empty stream gives an empty array.
            while ((frame = stream.ReadToMarker(delimeter)) != null)
                buffer.AddRange(frame);

            return buffer.ToArray();
        }

        /// <summary>
        /// Прочитать всё до конца
        /// </summary>
        public static byte[] ReadToEnd(this Stream stream)
        {
            var buffer = new byte[stream.Length - stream.Position];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }
    }
}
