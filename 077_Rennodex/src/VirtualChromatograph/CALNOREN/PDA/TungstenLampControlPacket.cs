/*
 * Describes tungsten-lamp frames for the PDA in the same layout as the deuterium-lamp packet:
 * header-only on (0x11) or off (0x12), a 0x19 frame with no time payload, or a 0x3D frame carrying
 * use time and lamp time. Every variant is zero-padded to FrameSize.
 */
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    internal class TungstenLampControlPacket : HeaderPacket
    {
        private uint _tungstenLampUseTime;
        private uint _tungstenLampTime;

        /// <summary>
        /// Code 0x19 with both times zeroed; Serialize adds no payload for it.
        /// </summary>
        public TungstenLampControlPacket() : base(code: 0x19, dataSize: 2,
            id: nameof(TungstenLampControlPacket))
        {
            _tungstenLampUseTime = 0;
            _tungstenLampTime = 0;
        }

        public TungstenLampControlPacket(uint tungstenLampUseTime, uint tungstenLampTime) : base(code: 0x3D, dataSize: 2,
            id: nameof(TungstenLampControlPacket))
        {
            _tungstenLampUseTime = tungstenLampUseTime;
            _tungstenLampTime = tungstenLampTime;
        }

        public TungstenLampControlPacket(bool isTungstenLampOn) : base(
            code: (uint)(isTungstenLampOn ? 0x11 : 0x12), dataSize: 0,
            id: nameof(TungstenLampControlPacket))
        {
            _tungstenLampUseTime = 0;
            _tungstenLampTime = 0;
        }

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);
            // Only the 0x3D variant carries the times, use time first and then lamp time.
            if (0x3D == ((IPacket)this).Code)
            {
                wrapper.AsSingle(() => _tungstenLampUseTime, v => _tungstenLampUseTime = v);
                wrapper.AsSingle(() => _tungstenLampTime, v => _tungstenLampTime = v);
            }

            var padSize = (int) (FrameSize - wrapper.Position);
            wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
        }
    }
}
