using System;
using System.Linq;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.HPLC.Calnoren.Helpers
{
    /// <summary>
    /// Reassembles frames from a TCP stream. Each frame starts with its total length as a 32-bit
    /// value that counts the prefix itself.
    /// </summary>
    internal class FrameHelper   
    {
        private readonly byte[] _receiveBuffer = new byte[10*1024];
        private long _currentCount = -1;
        private int _position = 0;

        public void Read(ArraySegment<byte> data)
        {
            try
            {
                if (data.Array == null)
                {
                    return;
                }

                for (int i = data.Offset; i < data.Offset + data.Count; i++)
                {
                    if (_currentCount < 0)
                    {
                        // The four prefix bytes are gathered in the buffer, also across segments,
                        // before the length is read from them.
                        if (_position < 3)
                        {
                            _receiveBuffer[_position++] = data.Array[i];
                            continue;
                        }
                        _receiveBuffer[_position] = data.Array[i];
                        _currentCount = BitConverter.ToUInt32(_receiveBuffer, 0);
                        // A length below four or one longer than the 10 KiB buffer means the stream is
                        // out of step; the chunk is logged and the rest of it is dropped.
                        if (_currentCount < 4 || _currentCount > _receiveBuffer.Length)
                        {
                            EventsLogger.Info(this,
                                string.Join(" ", data.Array.Take(data.Count).Select(b => b.ToString("X2"))));
                            Reset();
                            return;
                        }
                    }

                    _receiveBuffer[_position++] = data.Array[i];
                    if (_position == _currentCount)
                    {
                        PacketReaded(new ArraySegment<byte>(_receiveBuffer, 0, _position));
                        // Parsing restarts at the next byte, so several frames in one segment are
                        // each delivered.
                        Reset();
                    }
                }
            }
            catch (Exception e)
            {
                EventsLogger.Error(this,e,$"Position = {{0}}",_position);
            }
        }
        public Action<ArraySegment<byte>> PacketReaded { get; set; }

        /// <summary>
        /// Clears the frame in progress; call it after a reconnect so old bytes are not merged with
        /// new ones.
        /// </summary>
        public void Reset()
        {
            _position = 0;
            _currentCount = -1;
        }
    }
}
