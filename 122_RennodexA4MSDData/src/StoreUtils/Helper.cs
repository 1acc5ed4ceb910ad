/*
 * General helpers: null checks, culture-independent number formatting, enum value listing, range
 * tests and clamping, and Stream extensions that write and read primitive values. Each writer
 * returns the number of bytes written and has a matching reader for the same layout. Numbers go
 * through BitConverter, so byte order follows the machine. Nullable ints, doubles and bools are
 * stored with in-band markers, and strings as a char count followed by UTF-16 bytes; ReadString
 * uses In to check that count against the bytes left in the stream.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Rennodex.A4MSD.Data.StoreUtils {
    public static class Helper {
        #region Вспомогательный код для работы со значениями
        /// <summary>
        /// Uses ReferenceEquals, so overloaded == operators are bypassed; as an extension it can be
        /// called on a null receiver.
        /// </summary>
        public static bool IsNull(this object value) {
            return ReferenceEquals(value, null);
        }

        public static bool IsNotNull(this object value) {
            return !value.IsNull();
        }

        #endregion

        #region Вспомогательный код для работы со строками

        public static string ToString(double value) {
            return ToString(value, null);
        }

        /// <summary>
        /// Finite values are always printed with the invariant culture, and provider affects only
        /// NaN and infinity. The F20 text loses its trailing zeros, and also the point when nothing
        /// is left after it: 1.5 gives "1.5", 2.0 gives "2".
        /// </summary>
        public static string ToString(double value, IFormatProvider provider) {
            if (provider.IsNull()) {
                provider = CultureInfo.InvariantCulture;
            }
            if (Double.IsNaN(value) || Double.IsInfinity(value)) {
                return value.ToString(provider);
            }
            // Only exact zero is below Double.Epsilon, so both positive and negative zero are
            // returned as "0".
            if (Math.Abs(value - 0) < Double.Epsilon) {
                return "0";
            }
            var s = value.ToString("F20", CultureInfo.InvariantCulture);
            int i = s.Length - 1;
            // Walks back from the end; on reaching the point it steps past it, so i ends on the
            // last character kept.
            for (; i > 0; i--) {
                if (s[i] == '.') {
                    --i;
                    break;
                }
                if (s[i] != '0')
                    break;
            }
            return s.Substring(0, i + 1);
        }

        #endregion

        #region Вспомогательный код для работы с перечислениями

        // возвращает все значения перечисления начиная со второго
        // первое всегда = '0' используется для обозначения, что значение для канала не задано
        public static Array GetValues(Type enumType) {
            if (enumType.IsNull())
                return null;
            var values = Enum.GetValues(enumType);
            // Values come back boxed in an object array rather than an array of the enum type; an
            // enum with one member gives an empty array.
            var result = new object[values.Length - 1];
            Array.Copy(values, 1, result, 0, values.Length - 1);
            return result;
        }

        #endregion

        #region Вспомогательный код для работы с границами

        /// <summary>
        /// Проверка попадания <see cref="value"/> в границы от <see cref="min"/> включительно 
        /// до <see cref="max"/> включительно, границы автоматически определяются, если указать их в
        /// обратном порядке
        /// </summary>
        public static bool In(this int value, int min, int max) {
            if (min > max) {
                var t = min;
                min = max;
                max = t;
            }
            return min <= value && value <= max;
        }

        /// <summary>
        /// Проверка попадания <see cref="value"/> в границы от <see cref="min"/> включительно 
        /// до <see cref="max"/> включительно, границы автоматически определяются, если указать их в
        /// обратном порядке
        /// </summary>
        public static bool In(this int value, long min, long max) {
            if (min > max) {
                var t = min;
                min = max;
                max = t;
            }
            // A negative value is always outside, even when min is negative; ReadString relies on
            // this to reject negative lengths read from the stream.
            if (value < 0) {
                return false;
            }
            var v = (long) value;
            return min <= v && v <= max;
        }

        public static void GetMinMax<T>(T value1, T value2, out T min, out T max) where T : IComparable<T> {
            // Equal values keep value1 as min.
            if (value1.CompareTo(value2) > 0) {
                min = value2;
                max = value1;
            } else {
                min = value1;
                max = value2;
            }
        }

        public static bool In(this double value, double min, double max) {
            GetMinMax(min, max, out min, out max);
            return min <= value && value <= max;
        }

        /// <summary>
        /// Clamps into the range after ordering the bounds, e.g. 15 with (10, 0) gives 10.
        /// </summary>
        public static double MakeIn(this double value, double min, double max) {
            GetMinMax(min, max, out min, out max);
            if (value < min) {
                value = min;
            }
            if (value > max) {
                value = max;
            }
            return value;
        }

        #endregion

        #region Вспомогательный код для записи/чтения в/из потока

        public static int Write(this Stream stream, byte[] value) {
            stream.Write(value, 0, value.Length);
            return value.Length;
        }

        /// <summary>
        /// Returns a new buffer of count bytes filled by one Stream.Read call.
        /// </summary>
        public static byte[] Read(this Stream stream, int count) {
            var buffer = new byte[count];
            stream.Read(buffer, 0, count);
            return buffer;
        }

        public static int WriteUShort(this Stream stream, ushort value) {
            return Write(stream, BitConverter.GetBytes(value));
        }

        public static ushort ReadUShort(this Stream stream) {
            return BitConverter.ToUInt16(stream.Read(2), 0);
        }

        public static int WriteUInt(this Stream stream, uint value) {
            return Write(stream, BitConverter.GetBytes(value));
        }

        public static uint ReadUInt(this Stream stream) {
            return BitConverter.ToUInt32(stream.Read(4), 0);
        }

        public static int WriteInt(this Stream stream, int value) {
            return Write(stream, BitConverter.GetBytes(value));
        }

        public static int ReadInt(this Stream stream) {
            return BitConverter.ToInt32(stream.Read(4), 0);
        }

        /// <summary>
        /// Null is written as -int.MaxValue, so a real -2147483647 reads back through ReadIntQ as
        /// null.
        /// </summary>
        public static int WriteInt(this Stream stream, int? value) {
            return stream.WriteInt(value.HasValue ? value.Value : -int.MaxValue);
        }

        public static int? ReadIntQ(this Stream stream) {
            var value = BitConverter.ToInt32(stream.Read(4), 0);
            return value == -int.MaxValue ? null : value;
        }

        public static int WriteDouble(this Stream stream, double value) {
            return Write(stream, BitConverter.GetBytes(value));
        }

        public static double ReadDouble(this Stream stream) {
            return BitConverter.ToDouble(stream.Read(8), 0);
        }

        /// <summary>
        /// Null is stored as NaN, so a stored NaN also reads back through ReadDoubleQ as null.
        /// </summary>
        public static int WriteDouble(this Stream stream, double? value) {
            return stream.WriteDouble(value ?? double.NaN);
        }

        public static double? ReadDoubleQ(this Stream stream) {
            double value = BitConverter.ToDouble(stream.Read(8), 0);
            return double.IsNaN(value) ? null : value;
        }

        public static int WriteSByte(this Stream stream, sbyte value) {
            return Write(stream, new[] {(byte) value});
        }

        /// <summary>
        /// At end of stream Stream.ReadByte returns -1, which stays -1 here, so ReadBoolQ then
        /// gives null.
        /// </summary>
        public static sbyte ReadSByte(this Stream stream) {
            return (sbyte) stream.ReadByte();
        }

        public static int WriteUByte(this Stream stream, byte value) {
            return Write(stream, new[] {value});
        }

        public static byte ReadUByte(this Stream stream) {
            return (byte) stream.ReadByte();
        }

        public static int WriteBool(this Stream stream, bool value) {
            return Write(stream, BitConverter.GetBytes(value));
        }

        public static bool ReadBool(this Stream stream) {
            return BitConverter.ToBoolean(stream.Read(1), 0);
        }

        public static int WriteChar(this Stream stream, char value) {
            return Write(stream, BitConverter.GetBytes(value));
        }

        public static char ReadChar(this Stream stream) {
            return BitConverter.ToChar(stream.Read(2), 0);
        }

        /// <summary>
        /// Writes the char count as an int, then UTF-16 bytes, two per char: "ab" takes 4 + 4 = 8
        /// bytes. Null and empty both write only a zero count and read back as an empty string.
        /// </summary>
        public static int WriteString(this Stream stream, string value) {
            if (string.IsNullOrEmpty(value)) {
                return stream.WriteInt(0);
            }
            return stream.WriteInt(value.Length) + Write(stream, Encoding.Unicode.GetBytes(value));
        }

        public static string ReadString(this Stream stream) {
            var length = stream.ReadInt();
            // A count below zero or above the remaining byte count gives null; the stream must
            // support Length and Position.
            if (!length.In(0, stream.Length - stream.Position)) {
                return null;
            }
            // Two bytes per char, matching Encoding.Unicode on write.
            var buffer = new byte[length << 1];
            stream.Read(buffer, 0, buffer.Length);
            return Encoding.Unicode.GetString(buffer);
        }

        public static int WriteBool(this Stream stream, bool? value) {
            // Stored as one signed byte: 1 for true, 0 for false, -1 for null.
            return stream.WriteSByte(value.HasValue ? (value.Value ? (sbyte)1 : (sbyte)0) : (sbyte)-1);
        }

        public static bool? ReadBoolQ(this Stream stream) {
            var value = stream.ReadSByte();
            // Any byte other than -1 and 0 reads as true.
            return value != -1 ? (value != 0) : null;
        }

        public static int WriteFloat(this Stream stream, float value) {
            return Write(stream, BitConverter.GetBytes(value));
        }

        public static float ReadFloat(this Stream stream) {
            return BitConverter.ToSingle(stream.Read(4), 0);
        }

        #endregion
    }
}
