using System;

namespace Rennodex.PowerTools.UpsClients
{
    /// <summary>
    /// Обработчик кадров, принимаемых от ИБП
    /// </summary>
    public class FrameProcessor
    {
        /// <summary>
        /// Символ конца кадра
        /// </summary>
        public const byte FrameEof = 13;

        private readonly byte[] _receiveBuffer = new byte[1024];

        private int _position;

        /// <summary>
        /// Обработчик входных данных
        /// </summary>
        /// <param name="data"></param>
        public void Read(ArraySegment<byte> data)
        {
            if (data.Array == null)
            {
                return;
            }

            var end = data.Offset + data.Count;
            for (var i = data.Offset; i < end; i++)
            {
                var val = data.Array[i];
                // CR ends a frame; the segment handed on points into the shared buffer and is only
                // valid until the next byte is written.
                if (val == FrameEof)
                {
                    var segment = new ArraySegment<byte>(_receiveBuffer, 0, _position);
                    // A CR arriving right after a previous CR delivers an empty segment, which the
                    // Q1 parser rejects.
                    PacketReaded.Invoke(segment);
                    _position = 0;
                }
                else
                {
                    // A frame longer than the buffer without a CR wraps to the start, so the
                    // oldest bytes are overwritten rather than the array overflowing.
                    if (_position >= _receiveBuffer.Length)
                    {
                        _position = 0;
                    }

                    _receiveBuffer[_position++] = val;
                }
            }
        }

        /// <summary>
        /// Действие, вызываемое при приеме сообщения 
        /// </summary>
        public Action<ArraySegment<byte>> PacketReaded { get; set; }

        /// <summary>
        /// Обработчик сброса состояния
        /// </summary>
        public void Reset()
        {
            _position = 0;
        }
    }
}
