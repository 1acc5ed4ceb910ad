/*
 * Splits a byte stream into newline-terminated lines, keeping a partial line across Read calls in
 * a fixed 1024-byte buffer. At each newline the collected bytes go to PacketBuilded, unless the
 * line grew past the buffer, in which case it is dropped. Reset clears the position and the
 * overflow flag.
 */
using System;

namespace Rennodex.Panel.Passive.Terminal
{
    internal class FrameProcessor
    {
        private readonly byte[] _buffer = new byte[1024];
        private int _position;
        private bool _overflow;

        public void Reset()
        {
            _position = 0;
            _overflow = false;
        }

        public Action<ArraySegment<byte>> PacketBuilded { get; set; }

        public void Read(ArraySegment<byte> data)
        {
            for (int i = 0; i < data.Count; i++)
            {
                byte b = data.Array[i];

                if (b == (byte)'\n')
                {
                    if (!_overflow)
                    {
                        // The segment points into the shared buffer, so the handler must use it
                        // before more bytes are written into it.
                        PacketBuilded(new ArraySegment<byte>(_buffer, 0, _position));
                    }
                    _position = 0;
                    _overflow = false;
                }
                else if (_position < _buffer.Length)
                {
                    _buffer[_position++] = b;
                }
                else
                {
                    // Once set, the rest of the line is discarded until the next newline, and that
                    // newline also clears the flag.
                    _overflow = true;
                }
            }
        }
    }
}
