/*
 * Reading side of the wrapper pair: each field method takes its width from its name, asks the base
 * IncPosition whether to proceed, reads that many bytes and hands the converted value to the
 * setter. Getters are not used. When IncPosition refuses, nothing is read and the setter isn't
 * called, so the target keeps its old value.
 */
using System;
using System.IO;

namespace Rennodex.Panel.HPLC.Calnoren.Helpers
{
    public class ReaderWrapper : Wrapper
    {
        public BinaryReader BaseReader => _reader;

        private readonly BinaryReader _reader;

        /// <summary>
        /// Enums go through Enum.ToObject because Convert.ChangeType can't produce an enum; a byte
        /// 3 read into an enum type becomes that enum's value 3, while numeric targets get a plain
        /// conversion.
        /// </summary>
        private static T Cast<T>(object value)
        {
            var tType = typeof(T);

            if (tType.IsEnum)
                return (T)Enum.ToObject(tType, value);

            return (T)Convert.ChangeType(value, tType);
        }

        public override void AsString(int count, Func<string> getter, Action<string> setter)
        {
            // Stays null when AsBytes skips the field, which leaves the string property untouched.
            byte[] bytes = null;

            AsBytes(count
                , null
                , v => { bytes = v; });

            // Decoding uses the Encoding from the base class.
            if (bytes != null)
                setter(Encoding.GetString(bytes));
        }

        public override void AsBytes(int count, Func<byte[]> getter, Action<byte[]> setter)
        {
            if (!IncPosition(count))
                return;

            setter(_reader.ReadBytes(count));
        }

        public override void AsByte<T>(Func<T> getter, Action<T> setter)
        {
            if (!IncPosition(1))
                return;

            setter(Cast<T>(_reader.ReadByte()));
        }

        public override void AsUInt16<T>(Func<T> getter, Action<T> setter)
        {
            if (!IncPosition(2))
                return;

            setter(Cast<T>(_reader.ReadUInt16()));
        }

        public override void AsInt16<T>(Func<T> getter, Action<T> setter)
        {
            if (!IncPosition(2))
                return;

            setter(Cast<T>(_reader.ReadInt16()));
        }

        public override void AsUInt32<T>(Func<T> getter, Action<T> setter)
        {
            if (!IncPosition(4))
                return;

            setter(Cast<T>(_reader.ReadUInt32()));
        }

        public override void AsInt32<T>(Func<T> getter, Action<T> setter)
        {
            if (!IncPosition(4))
                return;

            setter(Cast<T>(_reader.ReadInt32()));
        }

        public override void AsSingle<T>(Func<T> getter, Action<T> setter)
        {
            if (!IncPosition(4))
                return;

            setter(Cast<T>(_reader.ReadSingle()));
        }

        /// <summary>
        /// Position and count go to the base wrapper; PacketSerializer passes a header's slot
        /// offset and body size here.
        /// </summary>
        public ReaderWrapper(BinaryReader reader, int position = 0, int count = -1) : base(position, count)
        {
            _reader = reader;
        }
    }
}
