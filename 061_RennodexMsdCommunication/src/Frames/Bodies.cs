/*
 * Small payload types for IFrameBody. Each one writes and reads its fields with BinaryWriter and
 * BinaryReader in one fixed, little-endian order, and the same order serves both directions.
 * ValueBody carries one primitive, BytesBody the rest of the frame, and TextsBody a counted list
 * of strings. The other types are fixed records for a DAC channel, digital lines and flash pages.
 */
using System;
using System.IO;

namespace Rennodex.Msd.Communication.Frames
{
    /// <summary>
    /// One value of a plain type.
    /// </summary>
    public class ValueBody<T> : IFrameBody
    {
        public T Value { get; set; }

        public ValueBody()
        {
        }

        public ValueBody(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Only bool, ushort, uint, byte and double are supported; any other T throws
        /// NotSupportedException here and in Write. The value is boxed into object so that it can
        /// be cast to T.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            object value;
            if (typeof(T) == typeof(bool)) value = reader.ReadBoolean();
            else if (typeof(T) == typeof(ushort)) value = reader.ReadUInt16();
            else if (typeof(T) == typeof(uint)) value = reader.ReadUInt32();
            else if (typeof(T) == typeof(byte)) value = reader.ReadByte();
            else if (typeof(T) == typeof(double)) value = reader.ReadDouble();
            else throw new NotSupportedException(typeof(T).Name);
            Value = (T)value;
        }

        public void Write(BinaryWriter writer)
        {
            // Pattern matching on the boxed value picks the BinaryWriter overload that matches T.
            switch (Value)
            {
                case bool b: writer.Write(b); break;
                case ushort u: writer.Write(u); break;
                case uint u: writer.Write(u); break;
                case byte u: writer.Write(u); break;
                case double d: writer.Write(d); break;
                default: throw new NotSupportedException(typeof(T).Name);
            }
        }
    }

    public class BytesBody : IFrameBody
    {
        public byte[] Bytes { get; set; } = new byte[0];

        public BytesBody()
        {
        }

        public BytesBody(byte[] bytes)
        {
            // A null array becomes empty, so Write never sees null.
            Bytes = bytes ?? new byte[0];
        }

        public void Read(BinaryReader reader)
        {
            // There is no length on the wire: Read takes every byte left in the stream, so this
            // body must come last in a payload.
            Bytes = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Bytes);
        }
    }

    public class TextsBody : IFrameBody
    {
        public string[] Texts { get; set; } = new string[0];

        public TextsBody()
        {
        }

        public TextsBody(params string[] texts)
        {
            Texts = texts;
        }

        public void Read(BinaryReader reader)
        {
            // The count is one byte, so a body holds at most 255 texts. Each text is
            // length-prefixed UTF-8, as BinaryWriter writes strings.
            Texts = new string[reader.ReadByte()];
            for (var i = 0; i < Texts.Length; i++) Texts[i] = reader.ReadString();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write((byte)Texts.Length);
            // Null texts go as empty strings.
            foreach (var text in Texts) writer.Write(text ?? string.Empty);
        }
    }

    public class DacBody : IFrameBody
    {
        public DacChannel Channel { get; set; }
        public double Value { get; set; }

        public void Read(BinaryReader reader)
        {
            Channel = (DacChannel)reader.ReadByte();
            Value = reader.ReadDouble();
        }

        public void Write(BinaryWriter writer)
        {
            // The channel goes as one byte, then the value as an 8-byte double.
            writer.Write((byte)Channel);
            writer.Write(Value);
        }
    }

    /// <summary>
    /// Digital lines to switch on and to switch off.
    /// </summary>
    public class DigitalBody : IFrameBody
    {
        public DigitalState On { get; set; }
        public DigitalState Off { get; set; }

        public void Read(BinaryReader reader)
        {
            On = (DigitalState)reader.ReadUInt32();
            Off = (DigitalState)reader.ReadUInt32();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write((uint)On);
            writer.Write((uint)Off);
        }
    }

    public class FlashPageBody : IFrameBody
    {
        public ushort Page { get; set; }
        public byte[] Bytes { get; set; } = new byte[0];

        public void Read(BinaryReader reader)
        {
            Page = reader.ReadUInt16();
            // The byte count follows the page number as a ushort; ReadBytes returns fewer bytes if
            // the payload is shorter.
            Bytes = reader.ReadBytes(reader.ReadUInt16());
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Page);
            // A page can hold at most 65535 bytes, the largest count the ushort prefix holds.
            writer.Write((ushort)Bytes.Length);
            writer.Write(Bytes);
        }
    }
}
