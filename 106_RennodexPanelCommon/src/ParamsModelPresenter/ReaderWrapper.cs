/*
 * Deserialises values from a stream. Each As... method reads a fixed number of bytes and, for
 * multi-byte values, puts them into the order BitConverter expects through the base Order. It then
 * passes the result, converted to the caller's type by FromValue, to the setter. Reads go straight
 * through the shared stream, so the calls must come in the same order and with the same sizes as
 * the wire layout.
 */
using System;
using System.IO;

namespace Rennodex.Panel.Common.ParamsModelPresenter
{
    /// <summary>
    /// Reads values from a stream and hands them to the setters; getters are not called.
    /// </summary>
    public class ReaderWrapper : StreamWrapper
    {
        public ReaderWrapper(Stream stream, string protocolVersion, ReverseFlag reverse)
            : base(stream, protocolVersion, reverse)
        {
        }

        /// <summary>
        /// Reads count bytes; the zeros padding the string are dropped.
        /// </summary>
        public override void AsString(int count, Func<string> getter, Action<string> setter)
        {
            // Only trailing zeros are trimmed; a zero inside the text stays in the string.
            setter(Encoding.GetString(ReadBytes(count)).TrimEnd('\0'));
        }

        public override void AsBytes(int count, Func<byte[]> getter, Action<byte[]> setter)
        {
            setter(ReadBytes(count));
        }

        public override void AsByte<T>(Func<T> getter, Action<T> setter)
        {
            setter(FromValue<T>(ReadBytes(1)[0]));
        }

        public override void AsSByte<T>(Func<T> getter, Action<T> setter)
        {
            // The byte is reinterpreted as signed before conversion, so 0xFF gives -1, not 255.
            setter(FromValue<T>(unchecked((sbyte)ReadBytes(1)[0])));
        }

        public override void AsUInt16<T>(Func<T> getter, Action<T> setter)
        {
            // FromValue converts with Convert.ChangeType, so a value out of range for T, such as
            // 300 read into a byte property, throws OverflowException.
            setter(FromValue<T>(BitConverter.ToUInt16(ReadOrdered(2), 0)));
        }

        public override void AsInt16<T>(Func<T> getter, Action<T> setter)
        {
            setter(FromValue<T>(BitConverter.ToInt16(ReadOrdered(2), 0)));
        }

        public override void AsUInt32<T>(Func<T> getter, Action<T> setter)
        {
            setter(FromValue<T>(BitConverter.ToUInt32(ReadOrdered(4), 0)));
        }

        public override void AsInt32<T>(Func<T> getter, Action<T> setter)
        {
            setter(FromValue<T>(BitConverter.ToInt32(ReadOrdered(4), 0)));
        }

        public override void AsSingle<T>(Func<T> getter, Action<T> setter)
        {
            setter(FromValue<T>(BitConverter.ToSingle(ReadOrdered(4), 0)));
        }

        public override void AsDouble<T>(Func<T> getter, Action<T> setter)
        {
            setter(FromValue<T>(BitConverter.ToDouble(ReadOrdered(8), 0)));
        }

        private byte[] ReadOrdered(int count)
        {
            return Order(ReadBytes(count));
        }

        /// <summary>
        /// Throws EndOfStreamException when the stream holds fewer than count bytes.
        /// </summary>
        private byte[] ReadBytes(int count)
        {
            var bytes = new byte[count];
            var read = 0;
            while (read < count)
            {
                // Stream.Read may return fewer bytes than asked, so the loop keeps reading; a
                // return of zero means the stream ended before count bytes arrived.
                var n = Stream.Read(bytes, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return bytes;
        }
    }
}
