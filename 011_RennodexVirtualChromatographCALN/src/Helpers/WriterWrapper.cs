/*
 * The writing half of Wrapper: each As method converts the getter's value and writes it in
 * little-endian order. The setter is not used. When IncPosition refuses a field, nothing is
 * written, so only the fields inside the window are sent.
 */
using System;
using System.Globalization;
using System.IO;

namespace Rennodex.VirtualChromatograph.CALNOREN.Helpers
{
    public class WriterWrapper : Wrapper
    {
        /// <summary>
        /// Invariant culture makes the IConvertible conversions independent of the local culture.
        /// </summary>
        private static readonly IFormatProvider FormatProvider = CultureInfo.InvariantCulture;

        private readonly BinaryWriter _writer;

        public BinaryWriter BaseWriter
        {
            get { return _writer; }
        }

        public override void AsString(int count, Func<string> getter, Action<string> setter)
        {
            // A null string is written as an empty one, which AsBytes then pads to count.
            AsBytes(count, () => Encoding.GetBytes(getter() ?? string.Empty), null);
        }

        public override void AsBytes(int count, Func<byte[]> getter, Action<byte[]> setter)
        {
            if (!IncPosition(count))
                return;

            var bytes = getter();
            // Resizing pads with zero bytes or truncates, so exactly count bytes are written; for
            // example, "ABC" with count 8 is written as three bytes and five zero bytes.
            Array.Resize(ref bytes, count);

            _writer.Write(bytes);
        }

        /// <summary>
        /// An out-of-range value throws during conversion; for example, an int 300 written with
        /// AsByte throws OverflowException.
        /// </summary>
        public override void AsByte<T>(Func<T> getter, Action<T> setter)
        {
            if (IncPosition(1))
                _writer.Write(getter().ToByte(FormatProvider));
        }

        public override void AsUInt16<T>(Func<T> getter, Action<T> setter)
        {
            if (IncPosition(2))
                _writer.Write(getter().ToUInt16(FormatProvider));
        }

        public override void AsInt16<T>(Func<T> getter, Action<T> setter)
        {
            if (IncPosition(2))
                _writer.Write(getter().ToInt16(FormatProvider));
        }

        public override void AsUInt32<T>(Func<T> getter, Action<T> setter)
        {
            if (IncPosition(4))
                _writer.Write(getter().ToUInt32(FormatProvider));
        }

        public override void AsInt32<T>(Func<T> getter, Action<T> setter)
        {
            if (IncPosition(4))
                _writer.Write(getter().ToInt32(FormatProvider));
        }

        public override void AsSingle<T>(Func<T> getter, Action<T> setter)
        {
            if (IncPosition(4))
                _writer.Write(getter().ToSingle(FormatProvider));
        }

        public WriterWrapper(BinaryWriter writer, int position = 0, int count = -1)
            : base(position, count)
        {
            _writer = writer;
        }
    }
}
