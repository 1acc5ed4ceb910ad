/*
 * Lets one Serialize method describe a binary layout for both directions: each field is declared
 * once with a getter and a setter. ReaderWrapper calls only the setter, with a value read from a
 * BinaryReader. WriterWrapper calls only the getter and writes its value with a BinaryWriter. The
 * base class keeps a logical byte Position that each field advances by its width, plus an optional
 * window that limits which fields are actually read or written. Skip, Seek and AsComposite build
 * on the field methods, so padding and nested objects share the same Position.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Rennodex.Panel.HPLC.Rennodex.Helpers;

public abstract class Wrapper
{
    protected static readonly Encoding Encoding = Encoding.Default;

    /// <summary>
    /// Window bounds in logical bytes: a field is handled only if it starts at or after _range1 and
    /// ends at or before _range2.
    /// </summary>
    private readonly long _range1;
    private readonly long _range2;

    /// <summary>
    /// A negative position is treated as 0, and a negative count leaves the window open to the end.
    /// The subclasses default to 0 and -1, so by default every field is handled.
    /// </summary>
    protected Wrapper(int position, int count)
    {
        _range1 = position >= 0 ? position : 0;
        _range2 = count >= 0 ? _range1 + count : long.MaxValue;
    }

    public long Position { get; private set; }

    public abstract int Size { get; }

    public abstract void AsString(int count, Func<string> getter, Action<string> setter);

    public abstract void AsBytes(int count, Func<byte[]> getter, Action<byte[]> setter);

    public abstract void AsByte<T>(Func<T> getter, Action<T> setter) where T : IConvertible;

    public abstract void AsUInt16<T>(Func<T> getter, Action<T> setter) where T : IConvertible;

    public abstract void AsInt16<T>(Func<T> getter, Action<T> setter) where T : IConvertible;
    
    public abstract void AsUInt32<T>(Func<T> getter, Action<T> setter) where T : IConvertible;

    public abstract void AsInt32<T>(Func<T> getter, Action<T> setter) where T : IConvertible;

    public abstract void AsSingle<T>(Func<T> getter, Action<T> setter) where T : IConvertible;

    /// <summary>
    /// Advances Position even for fields outside the window, so later fields keep their offsets;
    /// the callers then leave the stream untouched. Example with position 2 and count 4 (window
    /// 2..6): a 4-byte field at 0 fails the start test and returns false, leaving Position at 4. A
    /// 2-byte field at 4 passes both tests and ends at 6. A following byte would end at 7, past 6,
    /// and is dropped.
    /// </summary>
    protected bool IncPosition(int count)
    {
        var res = _range1 <= Position;
        Position += count;
        return res && Position <= _range2;
    }

    /// <summary>
    /// Pads or consumes count single bytes through AsByte: a writer emits zeros, and a reader reads
    /// and discards the bytes. Both pass through the window check.
    /// </summary>
    public Wrapper Skip(int count)
    {
        for (var i = 0; i < count; i++)
        {
            AsByte<int>(() => 0, v => { });
        }
        
        return this;
    }

    /// <summary>
    /// Moves forward to an absolute logical offset by skipping the difference. It cannot move
    /// backwards and throws when position is behind Position. Example: at Position 3, Seek(8) skips
    /// 5 bytes.
    /// </summary>
    public Wrapper Seek(long position)
    {
        position -= Position;
        if (position < 0L) throw new ArgumentOutOfRangeException();
        return position == 0 ? this : Skip((int)position);
    }

    public void AsComposite<T>(T value) where T : IBinarySerializable
    {
        value.Serialize(this);
    }
}

public class ReaderWrapper : Wrapper
{
    private readonly BinaryReader _reader;

    public ReaderWrapper(BinaryReader reader, int position = 0, int count = -1) : base(position, count)
    {
        _reader = reader;
    }

    /// <summary>
    /// Enum targets are built from the raw number with Enum.ToObject, because Convert.ChangeType
    /// does not convert to enum types; all other types go through ChangeType.
    /// </summary>
    private static T Cast<T>(object value)
    {
        var type = typeof(T);
        return type.IsEnum ? (T)Enum.ToObject(type, value) : (T)Convert.ChangeType(value, type);
    }

    public override int Size => (int)_reader.BaseStream.Length;

    public override void AsString(int count, Func<string> getter, Action<string> setter)
    {
        byte[] bytes = null;
        AsBytes(count, null, v => bytes = v);
        // When the field lies outside the window the setter is never called, so the caller's value
        // is left as it was. Any zero padding is decoded along with the text and is not trimmed.
        if (bytes != null) setter(Encoding.GetString(bytes));
    }

    public override void AsBytes(int count, Func<byte[]> getter, Action<byte[]> setter)
    {
        var inc = IncPosition(count);
        
        if (inc) setter(_reader.ReadBytes(count));
    }

    public override void AsByte<T>(Func<T> getter, Action<T> setter)
    {
         var inc = IncPosition(1);
         if (inc) setter(Cast<T>(_reader.ReadByte()));
        
    }

    public override void AsUInt16<T>(Func<T> getter, Action<T> setter)
    {
        var inc = IncPosition(2);
        if (inc) setter(Cast<T>(_reader.ReadUInt16()));
    }

    public override void AsInt16<T>(Func<T> getter, Action<T> setter)
    {
        var inc = IncPosition(2);
        if (inc) setter(Cast<T>(_reader.ReadInt16()));
    }

    public override void AsUInt32<T>(Func<T> getter, Action<T> setter)
    {
        var inc = IncPosition(4);
        if (inc) setter(Cast<T>(_reader.ReadUInt32()));
    }

    public override void AsInt32<T>(Func<T> getter, Action<T> setter)
    {
        var inc = IncPosition(4);
        if (inc) setter(Cast<T>(_reader.ReadInt32()));
    }

    public override void AsSingle<T>(Func<T> getter, Action<T> setter)
    {
        var inc = IncPosition(4);
        if (inc) setter(Cast<T>(_reader.ReadSingle()));
    }
}

public class WriterWrapper : Wrapper
{
    private readonly BinaryWriter _writer;

    public WriterWrapper(BinaryWriter writer, int position = 0, int count = -1) : base(position, count)
    {
        _writer = writer;
    }

    private static readonly IFormatProvider FormatProvider = CultureInfo.InvariantCulture;
    
    public override int Size => (int)_writer.BaseStream.Length;

    public override void AsString(int count, Func<string> getter, Action<string> setter)
    {
        // A null string is written as count zero bytes. Otherwise the text is encoded with the
        // shared Encoding and then fitted to count by AsBytes.
        AsBytes(count, () => Encoding.GetBytes(getter() ?? string.Empty), null);
    }

    public override void AsBytes(int count, Func<byte[]> getter, Action<byte[]> setter)
    {
        var inc = IncPosition(count);
        if (!inc) return;
        var bytes = getter();
        // Fixes the field width: longer data is truncated and shorter data is padded with zero
        // bytes. A null array from the getter becomes count zeros.
        Array.Resize(ref bytes, count);
        _writer.Write(bytes);
    }

    /// <summary>
    /// Values go through IConvertible with the invariant culture. For built-in numeric types,
    /// fractional values are rounded and out-of-range values throw OverflowException rather than
    /// wrapping.
    /// </summary>
    public override void AsByte<T>(Func<T> getter, Action<T> setter)
    {
        var inc = IncPosition(1);
        if (inc) _writer.Write(getter().ToByte(FormatProvider));
    }

    public override void AsUInt16<T>(Func<T> getter, Action<T> setter)
    {
        var inc = IncPosition(2);
        if (inc) _writer.Write(getter().ToUInt16(FormatProvider));
    }

    public override void AsInt16<T>(Func<T> getter, Action<T> setter)
    {
        var inc = IncPosition(2);
        if (inc) _writer.Write(getter().ToInt16(FormatProvider));
    }

    public override void AsUInt32<T>(Func<T> getter, Action<T> setter)
    {
        var inc = IncPosition(4);
        if (inc) _writer.Write(getter().ToUInt32(FormatProvider));
    }

    public override void AsInt32<T>(Func<T> getter, Action<T> setter)
    {
        var inc = IncPosition(4);
        if (inc) _writer.Write(getter().ToInt32(FormatProvider));
    }

    public override void AsSingle<T>(Func<T> getter, Action<T> setter)
    {
        var inc = IncPosition(4);
        if (inc) _writer.Write(getter().ToSingle(FormatProvider));
    }
}
