/*
 * Shared building blocks for the binary formats: writer and reader factories over MSBinaryWriter
 * and MSBinaryReader, and a 64 KiB buffer wrapper. It also covers the leading int mark check,
 * ushort-counted arrays, one-byte enums and NaN-coded nullable doubles, plus the exceptions raised
 * on bad marks and unsupported content.
 */
using System;
using System.IO;

namespace Rennodex.A4MSD.Data.StoreUtils {
    public static class MSUtilsCommon {
        public static MSBinaryWriter GetWriter(this Stream stream) {
            return new MSBinaryWriter(stream);
        }

        public static MSBinaryReader GetReader(this Stream stream) {
            return new MSBinaryReader(stream);
        }

        public static Stream GetBuffer(this Stream stream) {
            return new BufferedStream(stream, 1 << 16);
        }

        public static void WriteMark(this BinaryWriter binWriter, int value) {
            binWriter.Write(value);
        }

        public static void CheckMark(this BinaryReader binReader, int value) {
            if (binReader.ReadInt32() != value) {
                // Any other int throws MSDMarkException; the four bytes are already consumed by
                // then.
                throw new MSDMarkException("Некорректная метка методики");
            }
        }

        public static T[] WriteArray<T>(this BinaryWriter binWriter, T[] values, Action<T> actionSave) {
            // Null is written as an empty array with count 0, and the array actually written is
            // returned.
            var array = values ?? new T[0];
            binWriter.WriteCount(array.Length);
            foreach (var value in array) {
                actionSave(value);
            }
            return array;
        }

        public static T[] ReadArray<T>(this BinaryReader binReader, Func<T> funcLoad) {
            // Reads the count, then calls funcLoad once per element in order; a count of 0 gives
            // an empty array.
            var count = binReader.ReadCount();
            var values = new T[count];
            for (var i = 0; i < count; i++) {
                values[i] = funcLoad();
            }
            return values;
        }

        public static void WriteString(this BinaryWriter binWriter, string value) {
            binWriter.Write(value ?? "");
        }

        public static void WriteEnum(this BinaryWriter binWriter, int value) {
            // Keeps only the low byte, e.g. 257 is written as 1.
            binWriter.Write((byte) value);
        }

        public static byte ReadEnum(this BinaryReader binReader) {
            return binReader.ReadByte();
        }

        public static void WriteDoubleQ(this BinaryWriter binWriter, double? value) {
            // Null becomes NaN; ReadDoubleQ turns any NaN back into null.
            binWriter.Write(value.HasValue ? value.Value : double.NaN);
        }

        public static double? ReadDoubleQ(this BinaryReader binReader) {
            double value = binReader.ReadDouble();
            return double.IsNaN(value) ? null : value;
        }

        public static void WriteCount(this BinaryWriter binWriter, int value) {
            // Counts fit in 0..65535; a larger int keeps only its low 16 bits, so 65536 is written
            // as 0.
            binWriter.Write((ushort) value);
        }

        public static ushort ReadCount(this BinaryReader binReader) {
            return binReader.ReadUInt16();
        }
    }

    public class MSDataException : Exception {
        public MSDataException(string text) : base(text) { }
    }

    public class MSDMarkException : Exception {
        public MSDMarkException(string text) : base(text) { }
    }
}
