using System;
using System.IO;
using System.Text;

namespace Rennodex.ModBus.Helpers;

/// <summary>
/// Writes values into a register image: each 16-bit register high byte first; a value of several
/// registers low register first (32 bits "CDAB", 64 bits "GHEFCDAB", as the register map export
/// names them), with inverse high register first ("ABCD"). A string takes one byte per character.
/// </summary>
public static class ModBusStreamWriter
{
    public static void WriteInt16(Stream stream, short value) => WriteRegisters(stream, BitConverter.GetBytes(value), false);

    public static void WriteUInt16(Stream stream, ushort value) => WriteRegisters(stream, BitConverter.GetBytes(value), false);

    public static void WriteInt32(Stream stream, int value) => WriteRegisters(stream, BitConverter.GetBytes(value), false);

    public static void WriteUInt32(Stream stream, uint value) => WriteRegisters(stream, BitConverter.GetBytes(value), false);

    public static void WriteInt64(Stream stream, long value, bool inverse = false) => WriteRegisters(stream, BitConverter.GetBytes(value), inverse);

    public static void WriteSingle(Stream stream, float value, bool inverse = false) => WriteRegisters(stream, BitConverter.GetBytes(value), inverse);

    public static void WriteDouble(Stream stream, double value, bool inverse = false) => WriteRegisters(stream, BitConverter.GetBytes(value), inverse);

    public static void WriteString(Stream stream, string value)
    {
        var bytes = Encoding.GetEncoding(28591).GetBytes(value ?? string.Empty);
        stream.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Takes the bytes of a value in the machine's order and writes them in register order.
    /// </summary>
    internal static void WriteRegisters(Stream stream, byte[] bytes, bool inverse)
    {
        if (BitConverter.IsLittleEndian)
            Array.Reverse(bytes);
        if (!inverse)
            ReverseRegisters(bytes);
        stream.Write(bytes, 0, bytes.Length);
    }

    internal static void ReverseRegisters(byte[] bytes)
    {
        for (int i = 0, j = bytes.Length - 2; i < j; i += 2, j -= 2)
        {
            (bytes[i], bytes[j]) = (bytes[j], bytes[i]);
            (bytes[i + 1], bytes[j + 1]) = (bytes[j + 1], bytes[i + 1]);
        }
    }
}
