/*
 * Splits a byte stream into newline-terminated frames. Read can be fed chunks of any size and
 * keeps a partial frame across calls. Each completed frame goes to PacketReaded as a segment over
 * the internal buffer, so the handler must use or copy it before the next Read. Reset drops a
 * partial frame.
 */
using System;

namespace Rennodex.Panel.HPLC.Calnoren.RID
{
    public class FrameProcessor
    {
        public const byte FrameBof = (byte) ' ';
        public const byte FrameEof = (byte) '\n';

        private readonly byte[] _receiveBuffer = new byte[1024];
        private int _position;
        private bool _overflow;

        public void Read(ArraySegment<byte> data)
        {
            if(data.Array == null) return;

            for(int i = data.Offset; i < data.Offset + data.Count; i++)
            {
                byte @byte = data.Array[i];

                if(@byte == FrameEof)
                {
                    if(!_overflow)
                    {
                        var s = new ArraySegment<byte>(_receiveBuffer, 0, _position);
                        PacketReaded.Invoke(s);
                    }
                    _position = 0;
                    _overflow = false;
                    continue;
                }

                if(_overflow)
                    continue;

                // Only a leading space is dropped; spaces after the first stored byte are kept.
                if(_position == 0 && @byte == FrameBof)
                    continue;

                if(@byte == '\r')
                    continue;

                // A frame longer than 1024 bytes is discarded whole: the flag blocks storing and
                // delivery until the next newline clears it.
                if(_position >= _receiveBuffer.Length)
                {
                    _overflow = true;
                    continue;
                }

                _receiveBuffer[_position++] = @byte;
            }
        }

        public Action<ArraySegment<byte>> PacketReaded { get; set; }

        public void Reset()
        {
            _position = 0;
            _overflow = false;
        }
    }
}
