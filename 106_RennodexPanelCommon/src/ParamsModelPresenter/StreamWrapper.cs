/*
 * Shared base of the reading and writing wrappers. It holds the stream both go through and fixes
 * the wire byte order once in the constructor. It also offers the two conversions they use:
 * ToInteger for writing a value as a whole number and FromValue for turning a read number into the
 * caller's type.
 */
using System;
using System.Globalization;
using System.IO;

namespace Rennodex.Panel.Common.ParamsModelPresenter
{
    /// <summary>
    /// Common part of ReaderWrapper and WriterWrapper: the stream, the byte order and the value
    /// conversions between the wire types and the caller's IConvertible types.
    /// </summary>
    public abstract class StreamWrapper : Wrapper
    {
        protected readonly Stream Stream;
        private readonly bool _reverse;

        protected StreamWrapper(Stream stream, string protocolVersion, ReverseFlag reverse)
        {
            Stream = stream;
            ProtocolVersion = protocolVersion;
            // Any set flag turns on reversed order for every value this wrapper handles.
            _reverse = reverse != ReverseFlag.None;
        }

        public override long Position => Stream.Position;

        public override int Size => (int)Stream.Length;

        public override Wrapper Back(int count)
        {
            Stream.Position -= count;
            return this;
        }

        /// <summary>
        /// BitConverter bytes in wire order.
        /// </summary>
        protected byte[] Order(byte[] bytes)
        {
            // The wire is big-endian when reversed and little-endian otherwise, whatever the host;
            // on a little-endian host the bytes are flipped only when reversed. The array is
            // reversed in place.
            if (_reverse == BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }

        protected static long ToInteger<T>(T value) where T : IConvertible
        {
            switch (value.GetTypeCode())
            {
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    // Math.Round rounds halves to even: 2.5 gives 2, 3.5 gives 4.
                    return (long)Math.Round(value.ToDouble(CultureInfo.InvariantCulture));
                case TypeCode.UInt64:
                    return unchecked((long)value.ToUInt64(CultureInfo.InvariantCulture));
                default:
                    return value.ToInt64(CultureInfo.InvariantCulture);
            }
        }

        protected static T FromValue<T>(IConvertible value) where T : IConvertible
        {
            var type = typeof(T);
            if (type.IsEnum)
            {
                return (T)Enum.ToObject(type, value.ToInt64(CultureInfo.InvariantCulture));
            }
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
