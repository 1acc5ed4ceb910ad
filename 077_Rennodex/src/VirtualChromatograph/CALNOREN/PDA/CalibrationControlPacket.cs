/*
 * Describes the PDA calibration frame, code 0x27, holding four float values after the header and
 * zero-padded to FrameSize.
 */
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    internal class CalibrationControlPacket : HeaderPacket
    {
        /// <summary>
        /// Four entries, matching dataSize 4 and the four AsSingle calls in Serialize.
        /// </summary>
        private readonly float[] _calibration = new float[4];

        public CalibrationControlPacket(float[] calibration) :
            base(code: 0x27, dataSize: 4, 
                id: nameof(CalibrationControlPacket))
        {
            // Copies the caller's values; a longer array throws, a shorter one leaves the
            // remaining entries at 0.
            calibration.CopyTo(this._calibration, 0);
        }

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);
            wrapper.AsSingle(() => _calibration[0], v => _calibration[0] = v);
            wrapper.AsSingle(() => _calibration[1], v => _calibration[1] = v);
            wrapper.AsSingle(() => _calibration[2], v => _calibration[2] = v);
            wrapper.AsSingle(() => _calibration[3], v => _calibration[3] = v);
            var padSize = (int)(FrameSize - wrapper.Position);
            wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
        }
    }
}
