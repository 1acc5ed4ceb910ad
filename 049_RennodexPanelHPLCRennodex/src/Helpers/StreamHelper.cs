using System.Collections.Generic;
using System.IO;

namespace Rennodex.Panel.HPLC.Rennodex.Helpers
{
    /// <summary>
    /// Вспомогательный класс для работы с потоками
    /// </summary>
    static class StreamHelper
    {
        /// <summary>
        /// Ищет маркер в потоке, чтобы переместить указатель
        /// </summary>
        /// <param name="stream">Поток с данными</param>
        /// <param name="marker">Маркер до которого нужно переместить указатель</param>
        /// <returns>Истина, если удалось найти маркер</returns>
        public static bool SeekTo(this Stream stream, byte marker)
        {
            // -1 never equals a byte value, so the loop runs at least once when data remains.
            int b = -1;
            while (b != marker && stream.Length > stream.Position)
            {
                b = stream.ReadByte();
            }

            if (b == marker)
            {
                // Steps back one byte so the marker stays in the stream for the next reader.
                stream.Position--;
            }

            return b == marker;
        }

        /// <summary>
        /// Ищет маркер в потоке и прочитывает его
        /// </summary>
        /// <param name="stream">Поток для поиска маркера</param>
        /// <param name="marker">Маркер</param>
        /// <returns>Байты с прочитанными данными или null если не нашли маркер</returns>
        public static byte[] ReadToMarker(this Stream stream, byte marker)
        {
            List<byte> bytes = new List<byte>();
            int b = -1;
            // The marker, when found, is the last byte of the result.
            while (b != marker && stream.Length > stream.Position)
            {
                b = stream.ReadByte();
                bytes.Add((byte) b);
            }

            if (b != marker)
            {
                // When no marker is found, the position is moved back so the partial bytes can be
                // read again once more data arrives. This equals the start position only when
                // reading began at the end minus the count read.
                stream.Position = stream.Length - bytes.Count;
            }

            return b != marker ? null : bytes.ToArray();
        }

        /// <summary>
        /// Читает фрейм(данные заключенные между маркерами)
        /// </summary>
        /// <param name="stream">Поток для поиска фрейма</param>
        /// <param name="delimeter">Маркер - признак окончания фрейма</param>
        /// <returns>Байты с данными внутри фрейма</returns>
        public static byte[] ReadFrames(this Stream stream, byte delimeter)
        {
            List<byte> bytes = new List<byte>();
            byte[] frame;
            // Frames are joined with their delimiters kept. A trailing partial frame is left
            // unread.
            while ((frame = ReadToMarker(stream, delimeter)) != null)
            {
                bytes.AddRange(frame);
            }

            return bytes.ToArray();
        }

        /// <summary>
        /// Читает данные из потока до конца потока
        /// </summary>
        /// <param name="stream">Поток с данными</param>
        /// <returns>Данные</returns>
        public static byte[] ReadToEnd(this Stream stream)
        {
            // Needs a seekable stream for Length. One Read call may return fewer bytes than asked,
            // and the unread tail then stays zero.
            var buffer = new byte[stream.Length - stream.Position];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }
    }
}
