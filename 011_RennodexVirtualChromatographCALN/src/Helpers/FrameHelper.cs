/*
 * Rebuilds length-prefixed frames from bytes that arrive in chunks of any size. The first four
 * bytes of a frame hold its total length, header included, as a uint in the machine's byte order.
 * Bytes go into one reusable buffer, and the position and expected length carry over between Read
 * calls, so a frame split across chunks is joined. When a frame is complete, PacketReaded receives
 * a segment over that buffer and the state is reset for the next frame.
 */
using System;
using System.Linq;
using Rennodex.Converter.Logger;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Helpers
{
    internal class FrameHelper
    {
        #region Public methods

        /// <summary>
        /// The segment points into the shared receive buffer, which the next frame overwrites, so a
        /// handler must copy any bytes it keeps. If no handler is set, the call fails and the error
        /// is logged by the inner catch.
        /// </summary>
        public Action<ArraySegment<byte>> PacketReaded { get; set; }
        public void Read(ArraySegment<byte> data)
        {
            try
            {
                if (data.Array == null)
                {
                    return;
                }
                // Offset and Count limit the walk to the caller's slice of the array.
                for (int i = data.Offset; i < data.Offset + data.Count; i++)
                {
                    // A negative expected length means the header is still being collected.
                    if (_currentCount < 0)
                    {
                        // Reads the length at the packet start. A header split across two Read
                        // calls is joined in the buffer before the length is taken.
                        if (_position < 3)
                        {
                            _receiveBuffer[_position++] = data.Array[i];
                            continue;
                        }
                        _receiveBuffer[_position] = data.Array[i];
                        // For example, the bytes 0A 00 00 00 on a little-endian machine give 10,
                        // so the frame is 10 bytes, of which 6 follow the header.
                        _currentCount = BitConverter.ToUInt32(_receiveBuffer, 0);
                        // A length below four, or a length larger than the 10240-byte buffer, drops the
                        // partial frame and the rest of this segment.
                        if (_currentCount < 4 || _currentCount > _receiveBuffer.Length)
                        {
                            EventsLogger.Info(
                                this,
                                string.Join(" ", data
                                .Array.Take(data.Count)
                                .Select(b => b.ToString("X2"))));
                            Reset();
                            return;
                        }
                    }
                    // The fourth header byte also reaches this line: it is stored again at index
                    // 3, and the position moves to 4.
                    _receiveBuffer[_position++] = data.Array[i];
                    if (_position == _currentCount)
                    {
                        // Handler errors are caught here so that the buffer is still reset and the
                        // remaining bytes of the segment are still read.
                        try
                        {
                            PacketReaded(new ArraySegment<byte>(_receiveBuffer, 0, _position));
                        }
                        catch (Exception ex)
                        {
                            EventsLogger.Error(this, ex, "Position = {0}", _position);
                        }
                        Reset();
                    }
                }
            }
            catch(Exception ex)
            {
                EventsLogger.Error(this, ex, "Position = {0}", _position);
            }
            
        }
        /// <summary>
        /// Drops any partial frame so that the next byte is read as the start of a header.
        /// </summary>
        public void Reset()
        {
            _position = 0;
            _currentCount = -1;
        }
        #endregion



        /// <summary>
        /// The buffer size sets the largest frame length that is accepted.
        /// </summary>
        private readonly byte[] _receiveBuffer = new byte[10240];
        private int _position;
        /// <summary>
        /// -1 is the marker for "length not yet known".
        /// </summary>
        private long _currentCount = -1;
    }
}
