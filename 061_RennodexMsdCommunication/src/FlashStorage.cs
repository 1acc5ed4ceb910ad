/*
 * Reads and writes flash at byte positions through the caller's page-level reader and writer,
 * using paged streams that span page boundaries. Each record can carry a CRC16 over every byte
 * passed through the stream; it is appended on write and checked on read. DumpPage gives a text
 * view of one page for diagnostics.
 */
using Rennodex.Msd.Communication.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Rennodex.Msd.Communication
{
    internal class FlashStorage
    {
        private readonly Func<ushort, byte[]> _reader;
        private readonly Func<ushort, IEnumerable<byte>, bool> _writer;

        /// <summary>
        /// Length without trailing 0xFF bytes. Example: 41 42 FF FF gives 2; an all-0xFF page gives
        /// 0.
        /// </summary>
        private static int GetNonEmptyCount(IList<byte> bytes)
        {
            for (int count = bytes.Count - 1; count >= 0; count--)
            {
                if (bytes[count] != Flash.EmptyByte)
                {
                    return count + 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Null when the reader returns no page, an empty string for an erased page. Otherwise it
        /// returns the hex of the non-empty bytes, then the same bytes as ASCII on a second line,
        /// e.g. "41-42" and "AB".
        /// </summary>
        public string DumpPage(int page)
        {
            byte[] bytes = _reader((ushort)page);
            if (bytes == null)
            {
                return null;
            }

            int count = GetNonEmptyCount(bytes);
            if (count <= 0)
            {
                return string.Empty;
            }

            StringBuilder result = new StringBuilder();
            result.Append(BitConverter.ToString(bytes, 0, count));

            string result2 = Encoding.ASCII.GetString(bytes, 0, count);
            if (!string.IsNullOrEmpty(result2))
            {
                result.AppendLine().Append(result2);
            }

            return result.ToString();
        }

        /// <summary>
        /// Returns the number of bytes consumed from position, including the CRC. A CRC mismatch
        /// throws InvalidDataException.
        /// </summary>
        public int Read(int position, bool useCrc16, Action<BinaryReader> read)
        {
            Crc16 crc = new Crc16();
            PageReadStream stream = new PageReadStream(Flash.BytesPerPage, position, page => _reader((ushort)page));
            stream.BytesProcessed += bytes => crc.Add(bytes);

            using (BinaryReader reader = new BinaryReader(stream))
            {
                read(reader);

                if (useCrc16)
                {
                    // The left operand is taken first, so the CRC covers only the bytes read by
                    // the callback, not the stored CRC being read next.
                    if (crc.Result != reader.ReadUInt16())
                    {
                        throw new InvalidDataException("CRC error");
                    }
                }
            }

            return (int)(stream.Position - position);
        }

        /// <summary>
        /// Returns the number of bytes written from position, including the CRC. The stream
        /// receives 0xFF as its empty byte.
        /// </summary>
        public int Write(int position, bool useCrc16, Action<BinaryWriter> write)
        {
            Crc16 crc = new Crc16();
            PageWriteStream stream = new PageWriteStream(Flash.BytesPerPage, position, (page, bytes) => _writer((ushort)page, bytes), Flash.EmptyByte);
            stream.BytesProcessed += bytes => crc.Add(bytes);

            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                write(writer);

                if (useCrc16)
                {
                    // The CRC covers every byte the callback wrote, matching how Read checks it.
                    writer.Write(crc.Result);
                }
            }

            return (int)(stream.Position - position);
        }

        public FlashStorage(Func<ushort, byte[]> reader, Func<ushort, IEnumerable<byte>, bool> writer)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            _reader = reader;
            _writer = writer;
        }
    }
}
