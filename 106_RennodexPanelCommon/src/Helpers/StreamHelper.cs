/*
 * Reads and writes 16-bit, 32-bit and double values on a stream through BitConverter, reversing
 * the bytes when the requested order differs from the machine's. Reads loop until every byte
 * arrives, because one Stream.Read call may return fewer bytes than asked. ReadUInt16 and
 * ReadDouble are extension methods; the other methods take the stream as a plain argument.
 */
using System;
using System.IO;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Numbers read from and written to a stream, in little-endian order unless bigEndian.
    /// </summary>
    public static class StreamHelper
    {
        public static ushort ReadUInt16(this Stream stream, bool bigEndian = false)
        {
            return BitConverter.ToUInt16(Read(stream, 2, bigEndian), 0);
        }

        public static double ReadDouble(this Stream stream, bool bigEndian = false)
        {
            return BitConverter.ToDouble(Read(stream, 8, bigEndian), 0);
        }

        public static uint ReadUInt32(Stream stream, bool bigEndian = false)
        {
            return BitConverter.ToUInt32(Read(stream, 4, bigEndian), 0);
        }

        public static void WriteUInt16(Stream stream, ushort value, bool bigEndian = false)
        {
            Write(stream, BitConverter.GetBytes(value), bigEndian);
        }

        public static void WriteUInt32(Stream stream, uint value, bool bigEndian = false)
        {
            Write(stream, BitConverter.GetBytes(value), bigEndian);
        }

        public static void WriteDouble(Stream stream, double value, bool bigEndian = false)
        {
            Write(stream, BitConverter.GetBytes(value), bigEndian);
        }

        /// <summary>
        /// Throws EndOfStreamException when the stream ends before count bytes.
        /// </summary>
        private static byte[] Read(Stream stream, int count, bool bigEndian)
        {
            var bytes = new byte[count];
            for (var read = 0; read < count;)
            {
                // Stream.Read returns 0 only at the end of the stream, so zero means the data ran
                // out.
                var n = stream.Read(bytes, read, count - read);
                if (n == 0)
                    throw new EndOfStreamException();
                read += n;
            }
            // BitConverter works in machine order, so the bytes are reversed when the requested
            // order differs from it. For example, bytes 01 02 read as big-endian UInt16 on a
            // little-endian machine become 02 01, which gives 258.
            if (bigEndian == BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        private static void Write(Stream stream, byte[] bytes, bool bigEndian)
        {
            if (bigEndian == BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
