/*
 * Lets one serialize routine both read and write a fixed binary layout. Every field goes through
 * an As* call that takes a getter and a setter: ReaderWrapper reads the value from a BinaryReader
 * and passes it to the setter, while WriterWrapper takes it from the getter and writes it. The
 * base class tracks a logical Position and an optional byte window set in the constructor. A field
 * is only transferred when it lies wholly inside that window, so a caller can move just a slice of
 * a packet. Position still advances past skipped fields, which keeps later offsets correct.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Rennodex.VirtualChromatograph.Rennodex.Helpers
{
	public abstract class Wrapper
	{
		/// <summary>
		/// One shared encoding for the reader and the writer, so fixed-width strings decode with
		/// the same code page they were written in.
		/// </summary>
		protected static readonly Encoding Encoding = Encoding.Default;

		/// <summary>
		/// Start of the byte window; fields that begin before it are skipped.
		/// </summary>
		private readonly long _range1;
		/// <summary>
		/// End of the byte window; fields that end after it are skipped.
		/// </summary>
		private readonly long _range2;

		protected Wrapper(int position, int count)
		{
			// A negative position is clamped to 0, and a negative count means the window has no
			// upper bound.
			_range1 = position >= 0 ? position : 0;
			_range2 = count >= 0 ? _range1 + count : Int64.MaxValue;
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
		/// Returns whether the field now being handled fits the window, and advances Position
		/// either way. Example with position 4 and count 8, a window of 4..12: a 4-byte field at 2
		/// fails the start test, one at 8 ends at 12 and passes, and one at 10 ends at 14 and
		/// fails. A reader that gets false does not touch the stream.
		/// </summary>
		protected bool IncPosition(int count)
		{
			bool result = _range1 <= Position;
			Position += count;
			return result && !(Position > _range2);
		}

		/// <summary>
		/// Advances by count one-byte fields; the writer emits zeros and the reader discards what
		/// it reads. Both happen only inside the window.
		/// </summary>
		public Wrapper Skip(int count)
		{
			for (int i = 0; i < count; i++)
				AsByte<int>(() => 0, v => { });
			return this;
		}

		/// <summary>
		/// Only moves forward. A target behind Position throws ArgumentOutOfRangeException, and the
		/// offset is narrowed to int before skipping.
		/// </summary>
		public Wrapper Seek(long position)
		{
			long offset = position - Position;
			if (offset < 0)
				throw new ArgumentOutOfRangeException();
			if (offset == 0)
				return this;
			return Skip((int) offset);
		}

		/// <summary>
		/// A nested serializable runs on this same wrapper, so its fields continue from the current
		/// Position and obey the same window.
		/// </summary>
		public void AsComposite<T>(T value) where T : IBinarySerializable
		{
			value.Serialize(this);
		}
	}

	public class ReaderWrapper : Wrapper
	{
		private readonly BinaryReader _reader;

		/// <summary>
		/// Enum targets need Enum.ToObject, because Convert.ChangeType cannot convert to an enum
		/// type; all other targets go through Convert.ChangeType.
		/// </summary>
		private static T Cast<T>(object value)
		{
			Type type = typeof (T);
			if (type.IsEnum)
				return (T) Enum.ToObject(type, value);
			return (T) Convert.ChangeType(value, type);
		}

		/// <summary>
		/// Total length of the underlying stream, not the bytes left to read.
		/// </summary>
		public override int Size
		{
			get { return (int) _reader.BaseStream.Length; }
		}

		public override void AsString(int count, Func<string> getter, Action<string> setter)
		{
			// Stays null when the field falls outside the window, so the setter is then not called
			// at all.
			byte[] bytes1 = null;
			AsBytes(count, null, v => { bytes1 = v; });
			if (bytes1 != null)
				setter(Encoding.GetString(bytes1));
		}

		public override void AsBytes(int count, Func<byte[]> getter, Action<byte[]> setter)
		{
			if (IncPosition(count))
				setter(_reader.ReadBytes(count));
		}

		public override void AsByte<T>(Func<T> getter, Action<T> setter)
		{
			if (IncPosition(1))
				setter(Cast<T>(_reader.ReadByte()));
		}

		public override void AsUInt16<T>(Func<T> getter, Action<T> setter)
		{
			if (IncPosition(2))
				setter(Cast<T>(_reader.ReadUInt16()));
		}

		public override void AsInt16<T>(Func<T> getter, Action<T> setter)
		{
			if (IncPosition(2))
				setter(Cast<T>(_reader.ReadInt16()));
		}

		public override void AsUInt32<T>(Func<T> getter, Action<T> setter)
		{
			if (IncPosition(4))
				setter(Cast<T>(_reader.ReadUInt32()));
		}

		public override void AsInt32<T>(Func<T> getter, Action<T> setter)
		{
			if (IncPosition(4))
				setter(Cast<T>(_reader.ReadInt32()));
		}

		public override void AsSingle<T>(Func<T> getter, Action<T> setter)
		{
			if (IncPosition(4))
				setter(Cast<T>(_reader.ReadSingle()));
		}

		public ReaderWrapper(BinaryReader reader, int position = 0, int count = -1) : base(position, count)
		{
			_reader = reader;
		}
	}

	public class WriterWrapper : Wrapper
	{
		/// <summary>
		/// Invariant culture keeps IConvertible conversions independent of the machine's locale.
		/// </summary>
		private static readonly IFormatProvider FormatProvider = CultureInfo.InvariantCulture;

		private readonly BinaryWriter _writer;

		public override int Size
		{
			get { return (int) _writer.BaseStream.Length; }
		}

		public override void AsString(int count, Func<string> getter, Action<string> setter)
		{
			// A null string is written as an empty one, which becomes count zero bytes.
			AsBytes(count, () => Encoding.GetBytes(getter() ?? string.Empty), null);
		}

		public override void AsBytes(int count, Func<byte[]> getter, Action<byte[]> setter)
		{
			if (!IncPosition(count))
				return;
			byte[] bytes = getter();
			// Forces the field to exactly count bytes: short data is zero-padded, long data is
			// truncated, and a null array becomes count zeros.
			Array.Resize(ref bytes, count);
			_writer.Write(bytes);
		}

		public override void AsByte<T>(Func<T> getter, Action<T> setter)
		{
			if (IncPosition(1))
				_writer.Write(getter().ToByte(FormatProvider));
		}

		public override void AsUInt16<T>(Func<T> getter, Action<T> setter)
		{
			if (IncPosition(2))
				_writer.Write(getter().ToUInt16(FormatProvider));
		}

		public override void AsInt16<T>(Func<T> getter, Action<T> setter)
		{
			if (IncPosition(2))
				_writer.Write(getter().ToInt16(FormatProvider));
		}

		public override void AsUInt32<T>(Func<T> getter, Action<T> setter)
		{
			if (IncPosition(4))
				_writer.Write(getter().ToUInt32(FormatProvider));
		}

		public override void AsInt32<T>(Func<T> getter, Action<T> setter)
		{
			if (IncPosition(4))
				_writer.Write(getter().ToInt32(FormatProvider));
		}

		public override void AsSingle<T>(Func<T> getter, Action<T> setter)
		{
			if (IncPosition(4))
				_writer.Write(getter().ToSingle(FormatProvider));
		}

		public WriterWrapper(BinaryWriter writer, int position = 0, int count = -1) : base(position, count)
		{
			_writer = writer;
		}
	}
}
