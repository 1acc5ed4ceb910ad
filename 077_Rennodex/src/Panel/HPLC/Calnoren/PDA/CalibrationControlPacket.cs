/*
 * Builds the packet that carries four float calibration coefficients to the detector under code
 * 0x27. The constructor copies the caller's values, and Serialize writes the header, then the four
 * values in index order, then zero padding up to offset 824.
 */
using Rennodex.Panel.HPLC.Calnoren.Common;

namespace Rennodex.Panel.HPLC.Calnoren.PDA
{
    /// <summary>
    /// Конфигурация мультиканальных ADC MCP3425A0T
    /// </summary>
    public class CalibrationControlPacket : HeaderPacket
    {
        /// <summary>
        /// Fixed at four slots to match requestParamsCount 4, so the packet keeps its own copy of
        /// the values.
        /// </summary>
        private readonly float[] _calibration = new float[4];

        /// <summary>
        /// Конфигурация мультиканальных ADC MCP3425A0T
        /// </summary>
        public CalibrationControlPacket(float[] calibration)
            : base(0x27, requestParamsCount: 4, nameof(CalibrationControlPacket))
        {
            // A shorter array leaves the remaining slots at 0, and a longer one makes CopyTo
            // throw, since the destination holds only four.
            calibration.CopyTo(_calibration, 0);
        }

        public override void Serialize(Helpers.Wrapper wrapper)
        {
            base.Serialize(wrapper);

            // Values go on the wire from index 0 to 3; each getter feeds a write and each setter
            // takes a value read back.
            wrapper.AsSingle(() => _calibration[0], v => _calibration[0] = v);
            wrapper.AsSingle(() => _calibration[1], v => _calibration[1] = v);
            wrapper.AsSingle(() => _calibration[2], v => _calibration[2] = v);
            wrapper.AsSingle(() => _calibration[3], v => _calibration[3] = v);

            // For example, with the wrapper at 40 after the coefficients, 784 zero bytes follow.
            var padSize = 824 - wrapper.Position;

            //Заполнение пакета нулями
            wrapper.AsBytes(
                (int)padSize,
                () => new byte[padSize],
                v => { });
        }
    }
}
