/*
 * Lets one field layout both read and write a register image held in a Stream: each layout step
 * names a field with a getter and a setter, and ReadWrapper decodes bytes from the stream into the
 * setter while WriteWrapper takes the getter's value and encodes it. StreamHelper holds the
 * encodings, where a register is two bytes in big-endian order on little-endian hosts and a 32-bit
 * value spans two registers, low register first. MoveToAddress turns a register address into a
 * stream position, so a layout can jump to a field before reading or writing it.
 */
using System;
using System.Globalization;
using System.IO;

namespace Rennodex.AnalogTransmitter
{
    public abstract class StreamWrapper
    {
        protected Stream Stream;

        /// <summary>
        /// Length is a count of two-byte registers.
        /// </summary>
        public abstract void AsString(Func<String> get, Action<String> set, Int32 length);
        public abstract void AsUInt16<T>(Func<T> get, Action<T> set);
        public abstract void AsUInt32<T>(Func<T> get, Action<T> set);
        /// <summary>
        /// Coeff scales between the stored integer and the float: reading divides by it, writing
        /// multiplies and truncates.
        /// </summary>
        public abstract void AsFloat32<T>(Func<T> get, Action<T> set, Single coeff);
        public abstract void AsFloat16<T>(Func<T> get, Action<T> set, Single coeff);
        public abstract void AsBool<T>(Func<T> get, Action<T> set);
        public abstract void AsEnum<T>(Func<T> get, Action<T> set);
        public abstract void AsByte<T>(Func<T> get, Action<T> set);

        protected StreamWrapper(Stream stream)
        {
            Stream = stream;
        }

        public void MoveToAddress(UInt16 address, UInt16 offset = 0)
        {
            Stream.SetAddress(address, offset);
        }
    }

    public class ReadWrapper : StreamWrapper
    {
        public ReadWrapper(Stream stream) : base(stream)
        {
        }

        public override void AsString(Func<string> @get, Action<string> @set, int length)
        {
            @set(Stream.ReadString(length));
        }

        public override void AsUInt16<T>(Func<T> @get, Action<T> @set)
        {
            // ChangeType converts the decoded number to the caller's field type, for example a
            // register read into an int property.
            @set((T)Convert.ChangeType(Stream.ReadUShort(), typeof(T)));
        }

        public override void AsUInt32<T>(Func<T> @get, Action<T> @set)
        {
            @set((T)Convert.ChangeType(Stream.ReadUInt32(), typeof(T)));
        }

        public override void AsFloat32<T>(Func<T> @get, Action<T> @set, float coeff)
        {
            @set((T)Convert.ChangeType(Stream.ReadFloat32(coeff), typeof(T)));
        }

        public override void AsFloat16<T>(Func<T> @get, Action<T> @set, float coeff)
        {
            @set((T)Convert.ChangeType(Stream.ReadFloat16(coeff), typeof(T)));
        }

        public override void AsBool<T>(Func<T> @get, Action<T> @set)
        {
            @set((T)Convert.ChangeType(Stream.ReadBool(), typeof(T)));
        }

        public override void AsEnum<T>(Func<T> @get, Action<T> @set)
        {
            // The register's number is parsed as a numeric string, so the enum is set by value,
            // and a number with no named member still parses.
            @set((T)Enum.Parse(typeof(T), Stream.ReadUShort().ToString(CultureInfo.InvariantCulture), true));
        }

        public override void AsByte<T>(Func<T> @get, Action<T> @set)
        {
            // Reads the single byte that the writer emits.
            @set((T)Convert.ChangeType((byte)Stream.ReadByte(), typeof(T)));
        }
    }

    public class WriteWrapper : StreamWrapper
    {
        public WriteWrapper(Stream stream) : base(stream)
        {
        }

        public override void AsString(Func<string> @get, Action<string> @set, int length)
        {
            Stream.WriteString(length, @get());
        }

        public override void AsUInt16<T>(Func<T> @get, Action<T> @set)
        {
            Stream.WriteUShort(Convert.ToUInt16(@get()));
        }

        public override void AsUInt32<T>(Func<T> @get, Action<T> @set)
        {
            Stream.WriteUInt32(Convert.ToUInt32(@get()));
        }

        public override void AsFloat32<T>(Func<T> @get, Action<T> @set, float coeff)
        {
            Stream.WriteFloat32(Convert.ToSingle(@get()), coeff);
        }

        public override void AsFloat16<T>(Func<T> @get, Action<T> @set, float coeff)
        {
            Stream.WriteFloat16(Convert.ToSingle(@get()), coeff);
        }

        public override void AsBool<T>(Func<T> @get, Action<T> @set)
        {
            Stream.WriteBool(Convert.ToBoolean(@get()));
        }

        public override void AsEnum<T>(Func<T> @get, Action<T> @set)
        {
            // Writes the enum's underlying number as one register, mirroring the read side.
            Stream.WriteUShort(Convert.ToUInt16(@get()));
        }

        public override void AsByte<T>(Func<T> @get, Action<T> @set)
        {
            Stream.WriteByte(Convert.ToByte(@get()));
        }
    }

    public static class StreamHelper
    {
        public static string ReadString(this Stream stream, int length)
        {
            // Reads two bytes per register and decodes them as ASCII; zero padding stays in the
            // returned string as '\0' characters.
            var buf = new byte[length * 2];
            stream.Read(buf, 0, buf.Length);
            return System.Text.Encoding.ASCII.GetString(buf);
        }

        public static void WriteString(this Stream stream, int length, string value)
        {
            var bytes = System.Text.Encoding.ASCII.GetBytes(value);
            // Length counts registers, so twice as many bytes are written; a short value is padded with zero bytes.
            var buf = new byte[length * 2];
            Array.Copy(bytes, buf, Math.Min(bytes.Length, buf.Length));
            stream.Write(buf, 0, buf.Length);
        }

        public static ushort ReadUShort(this Stream stream)
        {
            var buf = new byte[2];
            stream.Read(buf, 0, buf.Length);
            // The first byte is the high byte: bytes 12 34 give 0x1234.
            return BitConverter.ToUInt16(new[] { buf[1], buf[0] }, 0);
        }

        public static void WriteUShort(this Stream stream, ushort value)
        {
            var values = BitConverter.GetBytes(value);
            Array.Reverse(values);
            stream.Write(values, 0, values.Length);
        }

        public static uint ReadUInt32(this Stream stream)
        {
            var buf = new byte[4];
            stream.Read(buf, 0, buf.Length);
            // Swaps the two registers before assembling big-endian, so bytes 00 01 00 02 give
            // 0x00020001.
            byte[] buf_ret = { buf[2], buf[3], buf[0], buf[1] };
            uint temp = 0;
            foreach (byte val in buf_ret)
            {
                temp <<= 8;
                temp += val;
            }
            return temp;
        }

        public static void WriteUInt32(this Stream stream, uint value)
        {
            byte[] buff = new byte[4];
            for (int j = 0, i = 0; j < 4; j++, i += 8)
            {
                buff[j] = (byte)((value >> i) & 0xFF);
            }
            // buff starts least significant byte first; this reorder gives the layout ReadUInt32
            // expects, so 0x00020001 is written as 00 01 00 02.
            buff = new[] { buff[1], buff[0], buff[3], buff[2] };
            stream.Write(buff, 0, buff.Length);
        }

        public static float ReadFloat32(this Stream stream, float coef = 1)
        {
            return (ReadUInt32(stream)) / coef;
        }

        public static void WriteFloat32(this Stream stream, float value, float coef = 1)
        {
            // The cast truncates toward zero: 12.34 with coef 10 is stored as 123 and read back as
            // 12.3.
            var ffx = (uint)(value * coef);
            WriteUInt32(stream, ffx);
        }

        public static float ReadFloat16(this Stream stream, float coeff = 1)
        {
            return ReadUShort(stream) / coeff;
        }

        public static void WriteFloat16(this Stream stream, float value, float coeff = 1)
        {
            WriteUShort(stream, (ushort)(value * coeff));
        }

        public static bool ReadBool(this Stream stream)
        {
            // Only the low bit is tested: 3 reads as true, 2 as false.
            return (ReadUShort(stream) & 0x1) == 0x1;
        }

        public static void WriteBool(this Stream stream, bool value)
        {
            WriteUShort(stream, (ushort)(value ? 1 : 0));
        }

        public static ushort GetAdress(this Stream stream, ushort offset = 0)
        {
            // Register address is half the byte position plus offset; position 10 with offset 100
            // gives address 105.
            return (ushort)((stream.Position / 2)+ offset);
        }

        public static void SetAddress(this Stream stream, ushort address, ushort offset = 0)
        {
            // The inverse of GetAdress: address 105 with offset 100 moves to byte position 10.
            stream.Position = (address - offset) * 2;
        }
    }
}
