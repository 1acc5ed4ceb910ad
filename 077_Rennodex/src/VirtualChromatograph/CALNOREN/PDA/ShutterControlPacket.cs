/*
 * Describes a header-only PDA shutter command, code 0x0B when isOn is true and 0x0C when false,
 * written as the header plus zero padding.
 */
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    internal class ShutterControlPacket : HeaderPacket
    {
        public ShutterControlPacket(bool isOn) : base(code: (uint)(isOn ? 0x0B : 0x0C), dataSize: 0, id: nameof(ShutterControlPacket))
        {
        }

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);
            // With no payload, Position here marks the end of the header.
            var padSize = (int)(FrameSize - wrapper.Position);
            // Zero-filled padding brings the frame up to FrameSize.
            wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
        }
    }
}
