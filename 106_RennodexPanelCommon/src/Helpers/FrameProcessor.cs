using System;
using System.Collections.Generic;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Frames of the instrument protocol: FrameBof, payload and its CRC-16 (X.25, low byte first)
    /// with FrameBof, FrameEof and FrameEscape bytes escaped as FrameEscape + (byte ^ FrameEscapeMask),
    /// FrameEof. For example the payload 01 goes as C0 01 F1 E1 C1.
    /// </summary>
    public class FrameProcessor
    {
        public const byte FrameBof = 0xC0;
        public const byte FrameEof = 0xC1;
        public const byte FrameEscape = 0x7D;
        public const byte FrameEscapeMask = 0x20;

        private readonly byte[] _receiveBuffer = new byte[1024 * 100];

        /// <summary>
        /// -1 while no frame is open: bytes up to the next FrameBof are dropped.
        /// </summary>
        private int _position = -1;
        private bool _escaped;

        /// <summary>
        /// Gets each frame read, unescaped, as payload followed by its two CRC bytes (the callers
        /// drop them); the segment shares the receive buffer and is valid only during the call.
        /// </summary>
        public Action<ArraySegment<byte>> PacketReaded { get; set; }

        public void Read(ArraySegment<byte> data)
        {
            if (data.Array == null)
            {
                return;
            }

            for (var i = data.Offset; i < data.Offset + data.Count; i++)
            {
                var b = data.Array[i];
                switch (b)
                {
                    case FrameBof:
                        _position = 0;
                        _escaped = false;
                        break;
                    case FrameEof:
                        if (_position >= 2)
                        {
                            var payloadLength = _position - 2;
                            var crc = (ushort)(_receiveBuffer[payloadLength] | (_receiveBuffer[payloadLength + 1] << 8));
                            if (crc != CalcCrc(new ArraySegment<byte>(_receiveBuffer, 0, payloadLength)))
                            {
                                EventsLogger.Info(this, "Crc Error");
                            }

                            PacketReaded?.Invoke(new ArraySegment<byte>(_receiveBuffer, 0, _position));
                        }

                        Reset();
                        break;
                    case FrameEscape:
                        _escaped = _position >= 0;
                        break;
                    default:
                        if (_position < 0)
                        {
                            break;
                        }

                        if (_position >= _receiveBuffer.Length)
                        {
                            // A frame longer than the buffer is dropped.
                            Reset();
                            break;
                        }

                        _receiveBuffer[_position++] = _escaped ? (byte)(b ^ FrameEscapeMask) : b;
                        _escaped = false;
                        break;
                }
            }
        }

        public void Reset()
        {
            _position = -1;
            _escaped = false;
        }

        /// <summary>
        /// The frame for the payload.
        /// </summary>
        public ArraySegment<byte> CreatePacket(IEnumerable<byte> payload)
        {
            var data = new List<byte>(payload);
            var crc = CalcCrc(data);
            data.Add((byte)crc);
            data.Add((byte)(crc >> 8));

            var frame = new List<byte>(data.Count + 8) { FrameBof };
            foreach (var b in data)
            {
                if (b == FrameBof || b == FrameEof || b == FrameEscape)
                {
                    frame.Add(FrameEscape);
                    frame.Add((byte)(b ^ FrameEscapeMask));
                }
                else
                {
                    frame.Add(b);
                }
            }

            frame.Add(FrameEof);
            return new ArraySegment<byte>(frame.ToArray());
        }

        /// <summary>
        /// CRC-16/X-25: polynomial 0x1021 reflected, initial value and final xor 0xFFFF.
        /// </summary>
        public static ushort CalcCrc(IEnumerable<byte> data)
        {
            var crc = 0xFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
                }
            }

            return (ushort)(crc ^ 0xFFFF);
        }
    }
}
