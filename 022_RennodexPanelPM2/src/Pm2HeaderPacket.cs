using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
    /// <summary>
    /// Frame header: the length byte, which counts the packet id and the body (so a variable-length
    /// packet's Length is this byte), then the packet id.
    /// </summary>
    public class Pm2HeaderPacket : HeaderPacket<byte>
    {
        /// <summary>
        /// Bytes of the header on the wire.
        /// </summary>
        public const int Size = 2;

        public override void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => (byte)(Length + 1), length => Length = (byte)(length - 1));
            wrapper.AsByte(() => Id, id => Id = id);
        }
    }
}
