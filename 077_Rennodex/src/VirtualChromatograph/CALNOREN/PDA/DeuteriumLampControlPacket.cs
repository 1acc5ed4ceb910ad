/*
 * Describes deuterium-lamp frames for the PDA, with the constructor choosing the code: header-only
 * on (0x0F) or off (0x10), a 0x18 frame with no time payload, or a 0x2C frame carrying use time
 * and lamp time. Every variant is zero-padded to FrameSize.
 */
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    internal class DeuteriumLampControlPacket : HeaderPacket
    {
        private uint _deuteriumLampUseTime;
        private uint _deuteriumLampTime;

        /// <summary>
        /// Code 0x18 with both times zeroed; Serialize adds no payload for it, so the frame is the
        /// header plus padding.
        /// </summary>
        public DeuteriumLampControlPacket() : base(code: 0x18, dataSize: 2,
            id: nameof(DeuteriumLampControlPacket))
        {
            _deuteriumLampUseTime = 0;
            _deuteriumLampTime = 0;
        }

        public DeuteriumLampControlPacket(uint deuteriumLampUseTime, uint deuteriumLampTime) : base(code: 0x2C, dataSize: 2,
            id: nameof(DeuteriumLampControlPacket))
        {
            _deuteriumLampUseTime = deuteriumLampUseTime;
            _deuteriumLampTime = deuteriumLampTime;
        }

        public DeuteriumLampControlPacket(bool isDeuteriumLampOn) : base(
            code: (uint)(isDeuteriumLampOn ? 0x0F : 0x10), dataSize: 0,
            id: nameof(DeuteriumLampControlPacket))
        {
            _deuteriumLampUseTime = 0;
            _deuteriumLampTime = 0;
        }

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);
            // Only the 0x2C variant carries the two times, use time first.
            if(0x2C == ((IPacket)this).Code)
            {
                wrapper.AsSingle(() => _deuteriumLampUseTime, v => _deuteriumLampUseTime = v);
                wrapper.AsSingle(() => _deuteriumLampTime, v => _deuteriumLampTime = v);
            }

            var padSize = (int)(FrameSize - wrapper.Position);
            wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
        }
    }
}
