/*
 * Maps typed values onto a ModBus register image held in a Stream, where each As* call handles one
 * value at the current stream position. WriteWrapper decodes bytes from the stream and hands the
 * value to the setter, which applies an incoming register write. ReadWrapper takes the value from
 * the getter and encodes it into the stream to answer a register read. A single sequence of As*
 * calls can therefore describe a register layout and run in either direction, depending on which
 * wrapper is passed.
 */
using Rennodex.ModBus.Helpers;

namespace Rennodex.ModBusServer.Helpers;

public abstract class StreamWrapper(Stream stream)
{
    protected readonly Stream Stream = stream;

    /// <summary>
    /// Address counts 16-bit registers, so the byte position is halved: position 10 gives address
    /// 5, and setting address 5 moves to byte 10; an odd position such as 11 also yields 5.
    /// </summary>
    public int Address
    {
        get => (int)(Stream.Position / 2);
        set => Stream.Position = value * 2;
    }

    /// <summary>
    /// Each subclass uses only one of the two delegates: WriteWrapper ignores the getter and
    /// ReadWrapper ignores the setter.
    /// </summary>
    public abstract void AsInt32(Func<int> getter, Action<int> setter);
    public abstract void AsInt16(Func<short> getter, Action<short> setter);
    public abstract void AsUInt32(Func<uint> getter, Action<uint> setter);
    public abstract void AsUInt16(Func<ushort> getter, Action<ushort> setter);
    /// <summary>
    /// The inverse flag is passed unchanged to ModBusStreamReader or ModBusStreamWriter, which
    /// decide the byte layout.
    /// </summary>
    public abstract void AsSingle(Func<float> getter, Action<float> setter, bool inverse = false);
    public abstract void AsDouble(Func<double> getter, Action<double> setter, bool inverse = false);
    /// <summary>
    /// length is the byte count the string occupies; ReadWrapper pads or truncates to it, and
    /// WriteWrapper passes it to ReadString.
    /// </summary>
    public abstract void AsString(Func<string> getter, Action<string> setter, int length);
    public abstract void AsInt64(Func<long> getter, Action<long> setter, bool inverse = false);
}

public class WriteWrapper : StreamWrapper
{
    public WriteWrapper(Stream stream) : base(stream)
    {
    }

    public override void AsInt32(Func<int> getter, Action<int> setter)
    {
        setter.Invoke(ModBusStreamReader.ReadInt32(Stream));
    }

    public override void AsInt16(Func<short> getter, Action<short> setter)
    {
        setter.Invoke(ModBusStreamReader.ReadInt16(Stream));
    }

    public override void AsUInt32(Func<uint> getter, Action<uint> setter)
    {
        setter.Invoke(ModBusStreamReader.ReadUInt32(Stream));
    }

    public override void AsUInt16(Func<ushort> getter, Action<ushort> setter)
    {
        setter.Invoke(ModBusStreamReader.ReadUInt16(Stream));
    }

    public override void AsSingle(Func<float> getter, Action<float> setter, bool inverse = false)
    {
        setter.Invoke(ModBusStreamReader.ReadSingle(Stream, inverse));
    }

    public override void AsDouble(Func<double> getter, Action<double> setter, bool inverse = false)
    {
        setter.Invoke(ModBusStreamReader.ReadDouble(Stream, inverse));
    }

    public override void AsString(Func<string> getter, Action<string> setter, int length)
    {
        setter.Invoke(ModBusStreamReader.ReadString(Stream, length));
    }

    public override void AsInt64(Func<long> getter, Action<long> setter, bool inverse = false)
    {
        setter.Invoke(ModBusStreamReader.ReadInt64(Stream, inverse));
    }
}

internal class ReadWrapper : StreamWrapper
{
    public ReadWrapper(Stream stream) : base(stream)
    {
    }

    public override void AsInt32(Func<int> getter, Action<int> setter)
    {
        ModBusStreamWriter.WriteInt32(Stream, getter.Invoke());
    }

    public override void AsInt16(Func<short> getter, Action<short> setter)
    {
        ModBusStreamWriter.WriteInt16(Stream, getter.Invoke());
    }

    public override void AsUInt32(Func<uint> getter, Action<uint> setter)
    {
        ModBusStreamWriter.WriteUInt32(Stream, getter.Invoke());
    }

    public override void AsUInt16(Func<ushort> getter, Action<ushort> setter)
    {
        ModBusStreamWriter.WriteUInt16(Stream, getter.Invoke());
    }

    public override void AsSingle(Func<float> getter, Action<float> setter, bool inverse = false)
    {
        ModBusStreamWriter.WriteSingle(Stream, getter.Invoke(), inverse);
    }

    public override void AsDouble(Func<double> getter, Action<double> setter, bool inverse = false)
    {
        ModBusStreamWriter.WriteDouble(Stream, getter.Invoke(), inverse);
    }

    public override void AsString(Func<string> getter, Action<string> setter, int length)
    {
        // The string is encoded into a scratch buffer so it can be forced to exactly length bytes.
        // For example, 3 encoded bytes with length 8 gain 5 zero bytes, while 10 bytes with length
        // 8 lose the last 2. This keeps the values that follow at fixed offsets.
        using var buffer = new MemoryStream();
        ModBusStreamWriter.WriteString(buffer, getter.Invoke());
        var bytes = buffer.ToArray();
        Array.Resize(ref bytes, length);
        Stream.Write(bytes, 0, bytes.Length);
    }

    public override void AsInt64(Func<long> getter, Action<long> setter, bool inverse = false)
    {
        ModBusStreamWriter.WriteInt64(Stream, getter.Invoke(), inverse);
    }
}
