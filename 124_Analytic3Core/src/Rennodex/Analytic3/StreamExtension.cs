/*
 * Serializes primitives, nullable values and strings to a Stream as fixed-width binary through
 * BitConverter, so the byte order is the machine's. Every Write returns its byte count, which
 * WriteString adds up, and each Read consumes the width its Write produced. Nullable overloads
 * reserve one in-band value for null rather than adding a flag. Lengths pass through WriteCount
 * and ReadCount, whose position-based check word means data must be read back in write order at
 * the same offsets.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;


namespace Rennodex.Analytic3
{
    public static class StreamExtension
    {
        #region Fields

        /// <summary>
        /// One builder shared by every ReadString call; ReadString locks it while building a
        /// string.
        /// </summary>
        private static readonly StringBuilder StringBuilder = new StringBuilder();

        #endregion

        #region Public methods

        /// <summary>
        /// Returns the array length so the fixed-width writers can report the bytes they wrote.
        /// </summary>
        public static int Write(this Stream stream, byte[] value)
        {
            stream.Write(value, 0, value.Length);
            return value.Length;
        }

        /// <summary>
        /// Fills count bytes with one Stream.Read call; any bytes that call does not deliver stay
        /// zero.
        /// </summary>
        public static byte[] Read(this Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            stream.Read(buffer, 0, count);
            return buffer;
        }

        #region Int16

        public static int WriteShort(this Stream stream, short value)
        {
            // BitConverter emits 2 bytes in machine byte order, and ReadShort decodes them with
            // the same order.
            return stream.Write(BitConverter.GetBytes(value));
        }

        public static short ReadShort(this Stream stream)
        {
            byte[] buffer = stream.Read(2);
            return BitConverter.ToInt16(buffer, 0);
        }

        #endregion

        #region UInt16

        public static int WriteUShort(this Stream stream, ushort value)
        {
            return stream.Write(BitConverter.GetBytes(value));
        }

        public static ushort ReadUShort(this Stream stream)
        {
            byte[] buffer = stream.Read(2);
            return BitConverter.ToUInt16(buffer, 0);
        }

        #endregion

        #region UInt64

        public static int WriteULong(this Stream stream, ulong value)
        {
            return stream.Write(BitConverter.GetBytes(value));
        }

        public static ulong ReadULong(this Stream stream)
        {
            byte[] buffer = stream.Read(8);
            return BitConverter.ToUInt64(buffer, 0);
        }

        #endregion

        #region Int64

        public static int WriteLong(this Stream stream, long value)
        {
            return stream.Write(BitConverter.GetBytes(value));
        }

        public static long ReadLong(this Stream stream)
        {
            byte[] buffer = stream.Read(8);
            return BitConverter.ToInt64(buffer, 0);
        }

        #endregion

        #region UInt32

        public static int WriteUInt(this Stream stream, uint value)
        {
            return stream.Write(BitConverter.GetBytes(value));
        }

        public static uint ReadUInt(this Stream stream)
        {
            byte[] buffer = stream.Read(4);
            return BitConverter.ToUInt32(buffer, 0);
        }

        #endregion

        #region Int32

        public static int WriteInt(this Stream stream, int value)
        {
            return stream.Write(BitConverter.GetBytes(value));
        }

        public static int ReadInt(this Stream stream)
        {
            byte[] buffer = stream.Read(4);
            return BitConverter.ToInt32(buffer, 0);
        }

        public static int WriteCount(this Stream stream, int value)
        {
            int result = 0;
            result += stream.WriteInt(value);
            // The check word is value XOR the position just after the first int. Example: starting
            // at position 10 with value 5, it writes 5 at 10..13, then 5 ^ 14 = 11 at 14..17, 8
            // bytes in all.
            result += stream.WriteInt(value ^ (int)stream.Position);
            return result;
        }

        public static int ReadCount(this Stream stream)
        {
            // Reads the value, takes the position after it and requires the next int to equal
            // value XOR that position; in the example above 5 ^ 14 = 11 matches and 5 is returned,
            // while a mismatch, or data read back at other offsets, throws.
            int result = stream.ReadInt();
            int pos = (int)stream.Position;
            if ((result ^ pos) == stream.ReadInt())
                return result;

            throw new Exception("");
        }

        #endregion

        #region Nullable<Int32>

        public static int WriteInt(this Stream stream, int? value)
        {
            // Null is stored as int.MinValue + 1 (-2147483647), so a real value equal to that
            // sentinel comes back from ReadIntQ as null.
            return stream.WriteInt(value == null ? int.MinValue + 1 : value.Value);
        }

        public static int? ReadIntQ(this Stream stream)
        {
            byte[] buffer = stream.Read(4);
            int retValue = BitConverter.ToInt32(buffer, 0);
            if (retValue == int.MinValue + 1)
            {
                return null;
            }

            return retValue;
        }

        #endregion

        #region Double

        public static int WriteDouble(this Stream stream, double value)
        {
            return stream.Write(BitConverter.GetBytes(value));
        }

        public static double ReadDouble(this Stream stream)
        {
            byte[] buffer = stream.Read(8);
            return BitConverter.ToDouble(buffer, 0);
        }

        #endregion

        #region Nullable<Double>

        public static int WriteDouble(this Stream stream, double? value)
        {
            // Null is stored as NaN, so a non-null NaN also comes back from ReadDoubleQ as null.
            return stream.WriteDouble(value == null ? Double.NaN : value.Value);
        }

        public static double? ReadDoubleQ(this Stream stream)
        {
            byte[] buffer = stream.Read(8);
            double retValue = BitConverter.ToDouble(buffer, 0);
            if (!Double.IsNaN(retValue))
            {
                return retValue;
            }

            return null;
        }

        #endregion

        #region SByte

        public static int WriteSByte(this Stream stream, sbyte value)
        {
            return stream.Write(new byte[] { (byte)value });
        }

        public static sbyte ReadSByte(this Stream stream)
        {
            // Stream.ReadByte returns -1 at the end of the stream; the unchecked cast turns that
            // into -1 here and into 255 in ReadUByte.
            return (sbyte)stream.ReadByte();
        }

        #endregion

        #region Byte

        public static int WriteUByte(this Stream stream, byte value)
        {
            return stream.Write(new byte[] { value });
        }

        public static byte ReadUByte(this Stream stream)
        {
            return (byte)stream.ReadByte();
        }

        #endregion

        #region Bool

        public static int WriteBool(this Stream stream, bool value)
        {
            // BitConverter writes one byte, 1 for true and 0 for false, and ToBoolean on read
            // treats any nonzero byte as true.
            return stream.Write(BitConverter.GetBytes(value));
        }

        public static bool ReadBool(this Stream stream)
        {
            byte[] buffer = stream.Read(1);
            return BitConverter.ToBoolean(buffer, 0);
        }

        #endregion

        #region Char

        public static int WriteChar(this Stream stream, char value)
        {
            return stream.Write(BitConverter.GetBytes(value));
        }

        public static char ReadChar(this Stream stream)
        {
            byte[] buffer = stream.Read(2);
            return BitConverter.ToChar(buffer, 0);
        }

        #endregion

        #region String

        public static int WriteString(this Stream stream, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Writes the char count through WriteCount and then 2 bytes per char, returning 8
                // + 2 × Length; "ab" takes 12 bytes. Null and empty both write count 0, so both
                // read back as an empty string.
                return stream.WriteCount(value.Length) + value.Sum(chr => stream.WriteChar(chr));
            }

            return stream.WriteCount(0);
        }

        public static string ReadString(this Stream stream)
        {
            int cnt = stream.ReadCount();
            string retValue = null;
            // A negative count, or one larger than the bytes left, returns null after ReadCount
            // has consumed 8 bytes; Length requires a seekable stream. A count of 0 yields an
            // empty string.
            if (cnt >= 0 && cnt <= stream.Length - stream.Position)
            {
                lock (StringBuilder)
                {
                    StringBuilder.Clear();
                    for (int i = 0; i < cnt; i++)
                    {
                        StringBuilder.Append(stream.ReadChar());
                    }

                    retValue = StringBuilder.ToString();
                }
            }

            return retValue;
        }

        #endregion

        #region Nullable<Bool>

        public static int WriteBool(this Stream stream, bool? value)
        {
            // A nullable bool takes one signed byte: -1 for null, 1 for true, 0 for false.
            return stream.WriteSByte(value == null ? (sbyte)-1 : value.Value ? (sbyte)1 : (sbyte)0);
        }

        public static bool? ReadBoolQ(this Stream stream)
        {
            sbyte byteBool = stream.ReadSByte();
            if (byteBool != -1)
            {
                // Any byte other than 0 or -1 reads as true, and the end of the stream (ReadByte's
                // -1) reads as null.
                return byteBool == 0 ? false : true;
            }

            return null;
        }

        #endregion

        #region Float

        public static int WriteFloat(this Stream stream, float value)
        {
            return stream.Write(BitConverter.GetBytes(value));
        }

        public static float ReadFloat(this Stream stream)
        {
            byte[] buffer = stream.Read(4);
            return (float)BitConverter.ToSingle(buffer, 0);
        }

        #endregion

        #endregion
    }
}
