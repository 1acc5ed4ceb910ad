using System;

namespace Rennodex.PowerTools.UpsClients
{
    /// <summary>
    /// нарезка фреймов при обмене данными по последовательной линии
    /// </summary>
    public class FrameProcessor
    {
        #region constants

        /// <summary>
        /// признак конца фрейма
        /// </summary>
        public const byte FrameEof = 0x0d;

        #endregion

        #region fields

        /// <summary>
        /// расположение в буфере
        /// </summary>
        private int _position;

        /// <summary>
        /// буфер для считывания данных
        /// </summary>
        private readonly byte[] _receiveBuffer = new byte[1024];

        #endregion

        #region methods

        /// <summary>
        /// разбирает считанные данные
        /// </summary>
        /// <param name="data">считанные данные</param>
        public void Read(ArraySegment<byte> data)
        {
            // A default segment has no array; nothing to read.
            if (data.Array == null)
            {
                return;
            }
            var end = data.Offset + data.Count;
            for (var i = data.Offset; i < end; i++)
            {
                var value = data.Array[i];
                if (value == FrameEof)
                {
                    // The segment points into the shared buffer and is valid only during the
                    // callback; it is overwritten afterward.
                    var array = new ArraySegment<byte>(_receiveBuffer, 0, _position);
                    // An empty packet is still raised for a lone carriage return.
                    PacketReaded(array);
                    _position = 0;
                    continue;
                }
                // An over-long frame wraps to the start of the buffer instead of overflowing; the
                // bytes before the wrap are lost.
                if (_position >= _receiveBuffer.Length)
                {
                    _position = 0;
                }

                _receiveBuffer[_position++] = value;
            }
        }

        /// <summary>
        /// оповещает, что пакет считан
        /// </summary>
        /// <param name="data">данные пакета</param>
        public Action<ArraySegment<byte>> PacketReaded { get; set; }

        /// <summary>
        /// сброс состояния
        /// </summary>
        public void Reset()
        {
            // Discards a partial frame, for example after a link loss.
            _position = 0;
        }
        
        #endregion
    }
}
