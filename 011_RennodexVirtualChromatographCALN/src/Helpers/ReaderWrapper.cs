/*
 * The reading half of Wrapper: each As method reads its field from the BinaryReader and hands it
 * to the setter. The getter is not used. When IncPosition refuses a field, nothing is read and the
 * target keeps its value, which lets PacketSerializer fill only the slot a header names.
 */
using System;
using System.IO;

namespace Rennodex.VirtualChromatograph.CALNOREN.Helpers
{
    public class ReaderWrapper : Wrapper
    {
        private readonly BinaryReader _reader;

        public BinaryReader BaseReader
        {
            get { return _reader; }
        }

        /// <summary>
        /// The text is decoded with the base Encoding only if AsBytes actually read bytes.
        /// </summary>
        public override void AsString(int count, Func<string> getter, Action<string> setter)
        {
            byte[] resultBytes = null;

            AsBytes(count, null, value => resultBytes = value);

            if (resultBytes != null)
                setter(Encoding.GetString(resultBytes));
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

        /// <summary>
        /// Enums are built from the number with Enum.ToObject. Other types go through
        /// Convert.ChangeType, so a ReadUInt32 value of 3 becomes the matching enum member or an
        /// int 3.
        /// </summary>
        private static T Cast<T>(Object value)
        {
            Type type = typeof(T);
            if (type.IsEnum)
                return (T)Enum.ToObject(type, value);

            return (T)Convert.ChangeType(value, type);
        }

        /// <summary>
        /// Position and count give the window passed to Wrapper. PacketSerializer passes the
        /// header's SlotOffset and body length here.
        /// </summary>
        public ReaderWrapper(BinaryReader reader, int position = 0, int count = -1)
            : base(position, count)
        {
            _reader = reader;
        }
    }
}
