/*
 * Serialises values to a stream, mirroring the reader. Each As... method takes the getter's value
 * and either narrows it with ToInteger and an unchecked cast or converts it to float or double. It
 * orders the bytes for the wire and writes them at the current position. Strings and byte arrays
 * take a fixed width, so the layout matches what the reader expects.
 */
using System;
using System.Globalization;
using System.IO;

namespace Rennodex.Panel.Common.ParamsModelPresenter
{
    /// <summary>
    /// Writes the values given by the getters to a stream; setters are not called.
    /// </summary>
    public class WriterWrapper : StreamWrapper
    {
        /// <summary>
        /// No protocol version is given on this path, so ProtocolVersion stays null.
        /// </summary>
        public WriterWrapper(Stream stream, ReverseFlag reverse) : this(stream, null, reverse)
        {
        }

        public WriterWrapper(Stream stream, string protocolVersion, ReverseFlag reverse)
            : base(stream, protocolVersion, reverse)
        {
        }

        /// <summary>
        /// Exactly count bytes: a longer string is cut, a shorter one padded with zeros.
        /// </summary>
        public override void AsString(int count, Func<string> getter, Action<string> setter)
        {
            WriteFixed(count, Encoding.GetBytes(getter() ?? string.Empty));
        }

        public override void AsBytes(int count, Func<byte[]> getter, Action<byte[]> setter)
        {
            WriteFixed(count, getter() ?? Array.Empty<byte>());
        }

        public override void AsByte<T>(Func<T> getter, Action<T> setter)
        {
            Stream.WriteByte(unchecked((byte)ToInteger(getter())));
        }

        public override void AsSByte<T>(Func<T> getter, Action<T> setter)
        {
            // The value is cast through sbyte so a negative value keeps its two's-complement byte:
            // -1 is written as 0xFF.
            Stream.WriteByte(unchecked((byte)(sbyte)ToInteger(getter())));
        }

        public override void AsUInt16<T>(Func<T> getter, Action<T> setter)
        {
            // Out-of-range values wrap rather than throw: 70000 is written as 4464.
            Write(BitConverter.GetBytes(unchecked((ushort)ToInteger(getter()))));
        }

        public override void AsInt16<T>(Func<T> getter, Action<T> setter)
        {
            Write(BitConverter.GetBytes(unchecked((short)ToInteger(getter()))));
        }

        public override void AsUInt32<T>(Func<T> getter, Action<T> setter)
        {
            Write(BitConverter.GetBytes(unchecked((uint)ToInteger(getter()))));
        }

        public override void AsInt32<T>(Func<T> getter, Action<T> setter)
        {
            Write(BitConverter.GetBytes(unchecked((int)ToInteger(getter()))));
        }

        public override void AsSingle<T>(Func<T> getter, Action<T> setter)
        {
            Write(BitConverter.GetBytes(getter().ToSingle(CultureInfo.InvariantCulture)));
        }

        public override void AsDouble<T>(Func<T> getter, Action<T> setter)
        {
            Write(BitConverter.GetBytes(getter().ToDouble(CultureInfo.InvariantCulture)));
        }

        private void Write(byte[] bytes)
        {
            var ordered = Order(bytes);
            Stream.Write(ordered, 0, ordered.Length);
        }

        private void WriteFixed(int count, byte[] bytes)
        {
            // With count 8, the two bytes of "AB" are written followed by six zeros, and ten bytes
            // would be cut to their first eight. A null from the getter arrives here as an empty
            // array and gives count zeros.
            var length = Math.Min(count, bytes.Length);
            Stream.Write(bytes, 0, length);
            for (var i = length; i < count; i++)
            {
                Stream.WriteByte(0);
            }
        }
    }
}
