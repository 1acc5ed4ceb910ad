/*
 * Turns the bytes of a register image back into numbers and strings by undoing the writer's steps
 * in reverse order: register order first, then the machine's byte order. Each read takes exactly
 * the bytes its type needs, or throws when the stream ends first.
 */
using System;
using System.IO;
using System.Text;

namespace Rennodex.ModBus.Helpers;

/// <summary>
/// Reads values from a register image in the order <see cref="ModBusStreamWriter"/> writes them.
/// A string is read as length bytes, one per character, without its trailing zeros.
/// </summary>
public static class ModBusStreamReader
{
    public static short ReadInt16(Stream stream) => BitConverter.ToInt16(ReadRegisters(stream, 2, false), 0);

    public static ushort ReadUInt16(Stream stream) => BitConverter.ToUInt16(ReadRegisters(stream, 2, false), 0);

    public static int ReadInt32(Stream stream) => BitConverter.ToInt32(ReadRegisters(stream, 4, false), 0);

    public static uint ReadUInt32(Stream stream) => BitConverter.ToUInt32(ReadRegisters(stream, 4, false), 0);

    public static long ReadInt64(Stream stream, bool inverse = false) => BitConverter.ToInt64(ReadRegisters(stream, 8, inverse), 0);

    public static float ReadSingle(Stream stream, bool inverse = false) => BitConverter.ToSingle(ReadRegisters(stream, 4, inverse), 0);

    public static double ReadDouble(Stream stream, bool inverse = false) => BitConverter.ToDouble(ReadRegisters(stream, 8, inverse), 0);

    public static string ReadString(Stream stream, int length)
    {
        var bytes = ReadBytes(stream, length);
        // Zero padding at the end is cut off, so a value that really ends in zero characters loses
        // them as well.
        return Encoding.GetEncoding(28591).GetString(bytes).TrimEnd('\0');
    }

    private static byte[] ReadRegisters(Stream stream, int count, bool inverse)
    {
        var bytes = ReadBytes(stream, count);
        // For ReadInt32 on a little-endian machine, the stream bytes 56 78 12 34 become 12 34 56
        // 78 after the register swap and then 78 56 34 12, which BitConverter reads as 0x12345678.
        if (!inverse)
            ModBusStreamWriter.ReverseRegisters(bytes);
        if (BitConverter.IsLittleEndian)
            Array.Reverse(bytes);
        return bytes;
    }

    private static byte[] ReadBytes(Stream stream, int count)
    {
        var bytes = new byte[count];
        var read = 0;
        // Read may return fewer bytes than asked for, so it loops; a return of 0 means the stream
        // ended.
        while (read < count)
        {
            var n = stream.Read(bytes, read, count - read);
            if (n == 0)
                throw new EndOfStreamException();
            read += n;
        }
        return bytes;
    }
}
