using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;
using Rennodex.MSD.Settings.Properties;

namespace Rennodex.MSD.Settings
{
    /// <summary>
    /// Process-wide state shared by the settings library, plus extension helpers for ranges and for
    /// the binary stream format. Every Save and Load method reads and writes through these helpers.
    /// </summary>
    public static class Helper
    {
        #region MSDSettingsPath

        private static string _msdSettingsPath;

        public static string MSDSettingsPath
        {
            get => _msdSettingsPath;

            set => _msdSettingsPath = value;
        }

        #endregion

        #region ToString(CalibrationGas calibration)

        public static string ToString(CalibrationGas calibration)
        {
            switch(calibration)
            {
                case CalibrationGas.Off:
                    return Off;
                
                case CalibrationGas.SmallFlow:
                    return Resources.CalibrationGas_SmallFlow;

                case CalibrationGas.BigFlow:
                    return Resources.CalibrationGas_BigFlow;

                default:
                    return Unknown;
            }
        }

        #endregion

        #region SetupsList

        private static ObservableCollection<string> _setupsList;

        public static ObservableCollection<string> SetupsList
        {
            get => _setupsList;

            set => _setupsList = value;
        }

        #endregion

        #region SetupListCIPlus

        private static ObservableCollection<string> _setupListCIPlus;

        public static ObservableCollection<string> SetupListCIPlus
        {
            get => _setupListCIPlus;

            set => _setupListCIPlus = value;
        }

        #endregion

        #region SetupListCIMinus

        private static ObservableCollection<string> _setupListCIMinus;

        public static ObservableCollection<string> SetupListCIMinus
        {
            get => _setupListCIMinus;

            set => _setupListCIMinus = value;
        }

        #endregion

        #region MsdSettings

        private static MSDSettings _msdSettings;

        public static MSDSettings MsdSettings
        {
            get => _msdSettings;

            set => _msdSettings = value;
        }

        #endregion

        #region GetSetupList(Polarity ionPolarity)

        public static ObservableCollection<string> GetSetupList(Polarity ionPolarity)
        {
            // Returns null when no MSDSettings is set, or when the ionization type is neither EI
            // nor CI.
            if (MsdSettings.IsNull()) return null;

            switch (MsdSettings.TypeIonization)
            {
                // EI uses a single list, so the polarity argument is ignored.
                case TypeIonization.EI:
                    return SetupsList;

                case TypeIonization.CI:
                    return ionPolarity == Polarity.Positive ? SetupListCIPlus : SetupListCIMinus;
            }

            return null;
        }

        #endregion

        public static bool IsNull(this object value)
        {
            return ReferenceEquals(value, null);
        }

        public static bool IsNotNull(this object value)
        {
            return !IsNull(value);
        }

        #region ToString(double value)

        public static string ToString(double value)
        {
            return ToString(value, null);
        }

        #endregion

        #region ToString(double value, IFormatProvider provider)

        public static string ToString(double value, IFormatProvider provider)
        {
            // A null provider means the invariant culture. The provider only affects NaN and
            // infinity; every other value is formatted invariantly.
            if (provider.IsNull())
                provider = CultureInfo.InvariantCulture;

            if (double.IsNaN(value) || double.IsInfinity(value))
                return value.ToString(provider);

            // Only an exact zero, positive or negative, is below double.Epsilon in magnitude. It
            // returns "0" without going through the trimming below.
            if (Math.Abs(value - 0) < double.Epsilon)
                return "0";
            
            // "F20" always contains a '.', so the trimming loop stops at the point at the latest
            // and never touches the integer digits.
            string result = value.ToString("F20", CultureInfo.InvariantCulture);
            int i = result.Length - 1;
            // Strips trailing zeros, then the point if no decimals are left. For example, 2.5
            // becomes "2.50000000000000000000" and then "2.5"; 3.0 becomes "3".
            while (i > 0)
            {
                char c = result[i];
                if (c == '.')
                {
                    i--;
                    break;
                }
                if (result[i] != '0')
                {
                    break;
                }
                i--;
            }

            return result.Substring(0, i + 1);
        }

        #endregion

        #region GetValues(Type enumType)

        /// <summary>
        /// Returns the enum's values without the first element of Enum.GetValues, which is ordered
        /// by underlying value. The result is an object[] of boxed values. A null type gives null.
        /// </summary>
        public static Array GetValues(Type enumType)
        {
            if (enumType.IsNull())
                return null;

            Array result = Enum.GetValues(enumType);
            var values = new object[result.Length - 1];
            Array.Copy(result, 1, values, 0, result.Length - 1);
            return values;
        }

        #endregion

        #region In(int value, int min, int max)

        /// <summary>
        /// Inclusive range check. Reversed bounds are swapped, so In(5, 10, 0) is true.
        /// </summary>
        public static bool In(this int value, int min, int max)
        {
            if (min > max)
            {
                int buf = min;
                min = max;
                max = buf;
            }

            return min <= value && value <= max;
        }

        #endregion

        #region In(int value, long min, long max)

        /// <summary>
        /// Used with stream byte counts as the upper bound. A negative value is always false, even
        /// when the range reaches below zero: In(-1, -5L, 5L) is false.
        /// </summary>
        public static bool In(this int value, long min, long max)
        {
            if (min > max)
            {
                long buf = min;
                min = max;
                max = buf;
            }

            if (value < 0)
                return false;

            var lValue = (long)value;

            return min <= lValue && lValue <= max;
        }

        #endregion

        #region GetMinMax<T>(T value1, T value2, out T min, out T max)

        /// <summary>
        /// When the two values compare equal, value1 becomes min.
        /// </summary>
        public static void GetMinMax<T>(T value1, T value2, out T min, out T max)
            where T : IComparable<T>
        {
            if (value1.CompareTo(value2) > 0)
            {
                min = value2;
                max = value1;
            }
            else
            {
                min = value1;
                max = value2;
            }
        }

        #endregion

        #region In(double value, double min, double max)

        /// <summary>
        /// Inclusive, with bounds in either order. NaN is never in range.
        /// </summary>
        public static bool In(this double value, double min, double max)
        {
            GetMinMax(min, max, out min, out max);
            return min <= value && value <= max;
        }

        #endregion

        #region MakeIn(double value, double min, double max)

        /// <summary>
        /// Clamps into the range, with bounds in either order. Both comparisons are false for NaN,
        /// so NaN is returned unchanged.
        /// </summary>
        public static double MakeIn(this double value, double min, double max)
        {
            GetMinMax(min, max, out min, out max);
            if (value < min) value = min;
            if (value > max) value = max;
            return value;
        }

        #endregion

        #region Подписи значений

        /// <summary>
        /// These are read from Resources once, when the type initializes. Later changes to the
        /// resource culture do not update them.
        /// </summary>
        public static string Unknown = Resources.Helper_Unknown;
        public static string On = Resources.Helper_On;
        public static string Off = Resources.Helper_Off;

        #endregion

        #region Общие методы для работы с потоком

        #region Write(Stream stream, byte[] value)

        /// <summary>
        /// Записывает массив байтов в поток.
        /// </summary>
        /// <param name="stream">Поток, в который выполняется запись.</param>
        /// <param name="value">Массив записываемых байтов.</param>
        /// <returns>Количество записанных байтов.</returns>
        public static int Write(this Stream stream, byte[] value)
        {
            // Returns the byte count so that Save methods can add up the size of the record they
            // are writing.
            stream.Write(value, 0, value.Length);
            return value.Length;
        }

        #endregion

        #region Read(Stream stream, int count)

        /// <summary>
        /// Читает массив указанного количества байтов их потока.
        /// </summary>
        /// <param name="stream">Поток, из которого выполняется чтение.</param>
        /// <param name="count">Количество считываемых байтов.</param>
        /// <returns>Считанный массив байтов.</returns>
        public static byte[] Read(this Stream stream, int count)
        {
            var buffer = new byte[count];
            stream.Read(buffer, 0, count);
            return buffer;
        }

        #endregion

        #region WriteUShort(Stream stream, ushort value)

        /// <summary>
        /// Записывает двухбайтовое целое неозначное число в поток в формате little-endian.
        /// </summary>
        /// <param name="stream">Поток, в который выполняется запись.</param>
        /// <param name="value">Записываемоее число.</param>
        /// <returns>Количество записанных байтов.</returns>
        public static int WriteUShort(this Stream stream, ushort value)
        {
            return stream.Write(BitConverter.GetBytes(value));
        }

        #endregion

        #region ReadUShort(Stream stream)

        /// <summary>
        /// Читает двухбайтовое целое неозначное число из потока в формате little-endian.
        /// </summary>
        /// <param name="stream">Поток, из которого выполняется чтение.</param>
        /// <returns>Считанное число.</returns>
        public static ushort ReadUShort(this Stream stream)
        {
            var buffer = stream.Read(2);
            return BitConverter.ToUInt16(buffer, 0);
        }

        #endregion

        #region WriteInt(Stream stream, int value)

        /// <summary>
        /// Записывает четырёхбайтовое целое знаочное число в поток в формате little-endian.
        /// </summary>
        /// <param name="stream">Поток, в который выполняется запись.</param>
        /// <param name="value">Записываемоее число.</param>
        /// <returns>Количество записанных байтов.</returns>
        public static int WriteInt(this Stream stream, int value)
        {
            return stream.Write(BitConverter.GetBytes(value));
        }

        #endregion

        #region ReadInt(Stream stream)

        /// <summary>
        /// Читает четырёхбайтовое целое знаочное число из потока в формате little-endian.
        /// </summary>
        /// <param name="stream">Поток, из которого выполняется чтение.</param>
        /// <returns>Считанное число.</returns>
        public static int ReadInt(this Stream stream)
        {
            var buffer = stream.Read(4);
            return BitConverter.ToInt32(buffer, 0);
        }

        #endregion

        #region WriteInt(Stream stream, int? value)

        public static int WriteInt(this Stream stream, int? value)
        {
            // A null int is written as int.MinValue + 1. A real value of int.MinValue + 1 is read
            // back as null by ReadIntQ.
            return stream.WriteInt(value ?? int.MinValue + 1);
        }

        #endregion

        #region ReadIntQ(Stream stream)

        public static int? ReadIntQ(this Stream stream)
        {
            var buffer = stream.Read(4);
            var result = BitConverter.ToInt32(buffer, 0);
            // This sentinel must match the one used by WriteInt(int?).
            return result == int.MinValue + 1 ? default(int?) : result;
        }

        #endregion

        #region WriteDouble(Stream stream, double value)

        /// <summary>
        /// Записывает число двойной точности в поток в формате little-endian.
        /// </summary>
        /// <param name="stream">Поток, в который выполняется запись.</param>
        /// <param name="value">Записываемоее число.</param>
        /// <returns>Количество записанных байтов.</returns>
        public static int WriteDouble(this Stream stream, double value)
        {
            return stream.Write(BitConverter.GetBytes(value));
        }

        #endregion

        #region ReadDouble(Stream stream)

        /// <summary>
        /// Читает число двойной точности из потока в формате little-endian.
        /// </summary>
        /// <param name="stream">Поток, из которого выполняется чтение.</param>
        /// <returns>Считанное число.</returns>
        public static double ReadDouble(this Stream stream)
        {
            var buffer = stream.Read(8);
            return BitConverter.ToDouble(buffer, 0);
        }

        #endregion

        #region WriteDouble(Stream stream, double? value)

        public static int WriteDouble(this Stream stream, double? value)
        {
            // Null is written as NaN. ReadDoubleQ reads any NaN back as null, so a stored NaN does
            // not round-trip.
            return stream.WriteDouble(value ?? double.NaN);
        }

        #endregion

        #region ReadDoubleQ(Stream stream)

        public static double? ReadDoubleQ(this Stream stream)
        {
            var buffer = stream.Read(8);
            var result = BitConverter.ToDouble(buffer, 0);
            return double.IsNaN(result) ? default(double?) : result;
        }

        #endregion

        #region WriteSByte(Stream stream, sbyte value)

        /// <summary>
        /// Записывает однобайтовое целое число в поток в формате little-endian.
        /// </summary>
        /// <param name="stream">Поток, в который выполняется запись.</param>
        /// <param name="value">Записываемоее число.</param>
        /// <returns>Количество записанных байтов.</returns>
        public static int WriteSByte(this Stream stream, sbyte value)
        {
            return stream.Write(new[] {(byte)value});
        }

        #endregion

        #region ReadSByte(Stream stream)

        /// <summary>
        /// Читает однобайтовое целое число из потока в формате little-endian.
        /// </summary>
        /// <param name="stream">Поток, из которого выполняется чтение.</param>
        /// <returns>Считанное число.</returns>
        public static sbyte ReadSByte(this Stream stream)
        {
            // Stream.ReadByte returns -1 at end of stream, which this cast turns into -1.
            return (sbyte)stream.ReadByte();
        }

        #endregion

        #region WriteUByte(Stream stream, byte value)

        /// <summary>
        /// Записывает однобайтовое целое беззначное число в поток в формате little-endian.
        /// </summary>
        /// <param name="stream">Поток, в который выполняется запись.</param>
        /// <param name="value">Записываемоее число.</param>
        /// <returns>Количество записанных байтов.</returns>
        public static int WriteUByte(this Stream stream, byte value)
        {
            return stream.Write(new[] {value});
        }

        #endregion

        #region ReadUByte(Stream stream)

        /// <summary>
        /// Читает однобайтовое целое беззначное число из потока в формате little-endian.
        /// </summary>
        /// <param name="stream">Поток, из которого выполняется чтение.</param>
        /// <returns>Считанное число.</returns>
        public static byte ReadUByte(this Stream stream)
        {
            // At end of stream the -1 from ReadByte wraps to 255.
            return (byte)stream.ReadByte();
        }

        #endregion

        #region WriteBool(Stream stream, bool value)

        /// <summary>
        /// Записывает булево значение в поток в формате little-endian.
        /// </summary>
        /// <param name="stream">Поток, в который выполняется запись.</param>
        /// <param name="value">Записываемоее число.</param>
        /// <returns>Количество записанных байтов.</returns>
        public static int WriteBool(this Stream stream, bool value)
        {
            // BitConverter writes a bool as one byte, 1 or 0.
            return stream.Write(BitConverter.GetBytes(value));
        }

        #endregion

        #region ReadBool(Stream stream)

        /// <summary>
        /// Читает булево значение из потока в формате little-endian.
        /// </summary>
        /// <param name="stream">Поток, из которого выполняется чтение.</param>
        /// <returns>Считанное число.</returns>
        public static bool ReadBool(this Stream stream)
        {
            var buffer = stream.Read(1);
            // Any nonzero byte reads as true.
            return BitConverter.ToBoolean(buffer, 0);
        }

        #endregion

        #region WriteChar(Stream stream, char value)

        /// <summary>
        /// Записывает символ Unicode в поток в формате little-endian.
        /// </summary>
        /// <param name="stream">Поток, в который выполняется запись.</param>
        /// <param name="value">Записываемоее число.</param>
        /// <returns>Количество записанных байтов.</returns>
        public static int WriteChar(this Stream stream, char value)
        {
            return stream.Write(BitConverter.GetBytes(value));
        }

        #endregion

        #region ReadChar(Stream stream)

        /// <summary>
        /// Читает символ Unicode из потока в формате little-endian.
        /// </summary>
        /// <param name="stream">Поток, из которого выполняется чтение.</param>
        /// <returns>Считанное число.</returns>
        public static char ReadChar(this Stream stream)
        {
            var buffer = stream.Read(2);
            return BitConverter.ToChar(buffer, 0);
        }

        #endregion

        #region WriteString(Stream stream, string value)

        /// <summary>
        /// Записывает строку Unicode в поток в формате little-endian.
        /// </summary>
        /// <param name="stream">Поток, в который выполняется запись.</param>
        /// <param name="value">Записываемоея строка.</param>
        /// <returns>Количество записанных байтов.</returns>
        public static int WriteString(this Stream stream, string value)
        {
            // Null and empty are both written as a length of 0 and read back as an empty string. A
            // null does not round-trip.
            if (string.IsNullOrEmpty(value))
            {
                return stream.WriteInt(0);
            }

            // The prefix is a count of UTF-16 code units, not bytes. For example, "ab" is written
            // as a 4-byte prefix of 2 followed by 4 data bytes, and 8 is returned.
            return stream.WriteInt(value.Length) + stream.Write(Encoding.Unicode.GetBytes(value));
        }

        #endregion

        #region ReadString(Stream stream)

        /// <summary>
        /// Читает строку Unicode из потока в формате little-endian.
        /// </summary>
        /// <param name="stream">Поток, из которого выполняется чтение.</param>
        /// <returns>Считанная строка.</returns>
        public static string ReadString(this Stream stream)
        {
            int count = stream.ReadInt();
            // Requires a seekable stream. A negative count, or one larger than the remaining byte
            // count, returns null with the prefix already consumed.
            if (!count.In(0, stream.Length - stream.Position)) return null;
            // Each UTF-16 code unit takes two bytes.
            var buffer = new byte[count << 1];
            stream.Read(buffer, 0, buffer.Length);
            return Encoding.Unicode.GetString(buffer);
        }

        #endregion

        #region WriteBool(Stream stream, bool? value)

        public static int WriteBool(this Stream stream, bool? value)
        {
            // A nullable bool takes one signed byte: 1 for true, 0 for false, -1 for null.
            return stream.WriteSByte(value.HasValue ? value.Value ? (sbyte)1 : (sbyte)0 : (sbyte)-1);
        }

        #endregion

        #region ReadBoolQ(Stream stream)

        public static bool? ReadBoolQ(this Stream stream)
        {
            var value = stream.ReadSByte();
            // At end of stream ReadSByte returns -1, so this gives null. Any value other than 0
            // and -1 is true.
            return value == -1 ? null : value != 0;
        }

        #endregion

        #region WriteFloat(Stream stream, float value)

        /// <summary>
        /// Записывает число одинарной точности в поток в формате little-endian.
        /// </summary>
        /// <param name="stream">Поток, в который выполняется запись.</param>
        /// <param name="value">Записываемоее число.</param>
        /// <returns>Количество записанных байтов.</returns>
        public static int WriteFloat(this Stream stream, float value)
        {
            return stream.Write(BitConverter.GetBytes(value));
        }

        #endregion

        #region ReadFloat(Stream stream)

        /// <summary>
        /// Читает число одинарной точности из потока в формате little-endian.
        /// </summary>
        /// <param name="stream">Поток, из которого выполняется чтение.</param>
        /// <returns>Считанное число.</returns>
        public static float ReadFloat(this Stream stream)
        {
            var buffer = stream.Read(4);
            return BitConverter.ToSingle(buffer, 0);
        }

        #endregion

        #endregion
    }
}
