using System;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.MelsaNia.Communication
{
    /// <summary>
    /// Frames of the instrument link, as Panel.Common's FrameProcessor makes and reads them: start
    /// byte, the payload and its CRC with the control bytes escaped, end byte.
    /// </summary>
    public class ProtocolEncoder
    {
        private readonly FrameProcessor _frameProcessor = new FrameProcessor();

        /// <summary>
        /// Gets each frame read: the payload followed by its two CRC bytes.
        /// </summary>
        public Action<ArraySegment<byte>> PacketReaded
        {
            get => _frameProcessor.PacketReaded;
            set => _frameProcessor.PacketReaded = value;
        }

        /// <summary>
        /// Bytes as they come from the link; a frame split across calls is put together.
        /// </summary>
        public void AddBytes(ArraySegment<byte> data)
        {
            lock (_frameProcessor)
            {
                _frameProcessor.Read(data);
            }
        }

        public void Reset()
        {
            lock (_frameProcessor)
            {
                _frameProcessor.Reset();
            }
        }

        /// <summary>
        /// The frame to send for one serialized packet.
        /// </summary>
        public ArraySegment<byte> EncodePacket(ArraySegment<byte> payload) => _frameProcessor.CreatePacket(payload);
    }
}
