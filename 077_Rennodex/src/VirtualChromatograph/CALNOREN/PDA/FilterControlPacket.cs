/*
 * Describes a header-only PDA filter command, code 0x0D when isOn is true and 0x0E when false,
 * with no payload and the rest of the frame zero-filled to FrameSize.
 */
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    internal class FilterControlPacket : HeaderPacket
    {
        public FilterControlPacket(bool isOn) : base(code: (uint)(isOn ? 0x0D : 0x0E), dataSize: 0, id: nameof(FilterControlPacket))
        {
        }

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);
            var padSize = (int)(FrameSize - wrapper.Position);
            wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
        }
    }
}
