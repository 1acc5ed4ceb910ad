/*
 * Rebuilds one reply frame from chunks of received bytes, which may split or join frames
 * arbitrarily. Read copies bytes one at a time into a fixed buffer and, after each byte, asks
 * GetFrameLength how long the frame must be. Once that length is reached it raises PacketReaded
 * once with a segment over its own buffer. Further bytes are ignored until Reset, which must be
 * called before each new exchange.
 */
using System;

namespace Rennodex.ModBus.Master
{
    public class ModBusFrameProcessor
    {
        private const int FrameOverhead = 4;

        /// <summary>
        /// Reused for every frame, so a segment handed to PacketReaded is only valid until the next
        /// Reset and the receiver has to copy it.
        /// </summary>
        private readonly byte[] _receiveBuffer = new byte[1024];
        private int _position;
        /// <summary>
        /// Set when a whole frame has been reported; it blocks further bytes, so trailing or stray
        /// bytes cannot extend or overwrite the frame.
        /// </summary>
        private bool _completed;

        public void Read(ArraySegment<byte> data)
        {
            if (data.Array == null) return;

            for (int i = data.Offset; i < data.Offset + data.Count; i++)
            {
                // Bytes past the end of the buffer are dropped, and no callback fires for a frame
                // that does not fit.
                if (_completed || _position >= _receiveBuffer.Length) return;

                _receiveBuffer[_position++] = data.Array[i];

                var length = GetFrameLength();

                // Zero means the length is not yet known, so at least the header bytes must arrive
                // before completion is possible.
                if (length != 0 && _position >= length)
                {
                    _completed = true;
                    if (PacketReaded != null)
                    {
                        PacketReaded(new ArraySegment<byte>(_receiveBuffer, 0, _position));
                    }
                }
            }
        }

        private int GetFrameLength()
        {
            if (_position < 2) return 0;

            var functionCode = _receiveBuffer[1];

            // An exception reply is address, function, exception code and two check bytes: five
            // bytes.
            if ((functionCode & 0x80) != 0) return 5;

            switch ((ModBusFuncs) functionCode)
            {
                case ModBusFuncs.FuncWriteSingleCoil:
                case ModBusFuncs.FuncWriteSingleRegister:
                case ModBusFuncs.FuncWriteMultipleCoil:
                case ModBusFuncs.FuncWriteMultipleRegister:
                    // These write replies echo address, function, a two-byte address and a
                    // two-byte value or quantity, plus two check bytes: eight bytes.
                    return 8;

                default:
                    // Three header bytes, the byte count itself, and two check bytes: a byte count
                    // of 4 gives 3 + 4 + 2 = 9.
                    return _position < 3 ? 0 : 5 + _receiveBuffer[2];

            } 
        }

        public Action<ArraySegment<byte>> PacketReaded { get; set; }

        public void Reset()
        {
            _position = 0;
            _completed = false;
        }
    }
}
