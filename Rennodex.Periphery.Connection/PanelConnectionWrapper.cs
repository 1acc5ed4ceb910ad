using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Periphery.Connection
{
    /// <summary>
    /// Between a device's protocol and its link: payloads go out framed through the send
    /// delegate, received bytes are collected into frames and handed on as payloads.
    /// </summary>
    public class PanelConnectionWrapper
    {
        private readonly Action<byte[]> _send;
        private readonly FrameProcessor _processor = new FrameProcessor();

        public PanelConnectionWrapper(Action<byte[]> send)
        {
            _send = send;
            _processor.PacketReaded = frame => OnData?.Invoke(frame.Slice(0, frame.Count - 2).ToArray());
        }

        /// <summary>
        /// Payload of each frame received, CRC bytes dropped.
        /// </summary>
        public event Action<byte[]> OnData;

        public void Send(byte[] payload)
        {
            _send?.Invoke(payload.WrapCadrByCrc());
        }

        /// <summary>
        /// Bytes from the link; a frame may come in pieces. count &lt; 0 takes the whole array.
        /// </summary>
        public void Recive(byte[] data, int count = -1)
        {
            if (data == null)
                return;

            lock (_processor)
            {
                _processor.Read(new ArraySegment<byte>(data, 0, count < 0 ? data.Length : Math.Min(count, data.Length)));
            }
        }
    }
}
