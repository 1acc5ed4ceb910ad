using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    /// <summary>
    /// Header-only query frame with no payload; the remainder of the frame is zero-filled so every
    /// frame has FrameSize bytes.
    /// </summary>
    internal class QuerySystemStatusPacket: HeaderPacket
    {
        public QuerySystemStatusPacket() : base(code: 0x26, dataSize: 0, id: nameof(QuerySystemStatusPacket))
        {
        }

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);
            // Padding is whatever the header left unwritten, so it adjusts if the header size
            // changes.
            var padSize = (int)(FrameSize - wrapper.Position);
            wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
        }
    }
}
