/*
 * Describes PDA fault frames: the parameterless form is code 0x58 with no payload, and the bool
 * form is code 0x50 carrying one flag. Both are zero-padded to FrameSize.
 */
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    internal class FaultControlPacket : HeaderPacket
    {
        private bool _isFaultOn;

        public FaultControlPacket() : 
            base(code: 0x58, dataSize: 0, 
                id: nameof(FaultControlPacket))
        {
            _isFaultOn = false;
        }

        /// <summary>
        /// sizeof(bool) is 1 in C#.
        /// </summary>
        public FaultControlPacket(bool isFaultOn) :
            base(code: 0x50, dataSize: sizeof(bool), 
                id: nameof(FaultControlPacket))
        {
            _isFaultOn = isFaultOn;
        }

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);

            // The flag is serialized only for code 0x50; the 0x58 form carries the header alone.
            if (0x50 == ((IPacket)this).Code)
            {
                wrapper.AsSingle(() => _isFaultOn, v => _isFaultOn = v);
            }

            var padSize = (int)(FrameSize - wrapper.Position);
            wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
        }
    }
}
