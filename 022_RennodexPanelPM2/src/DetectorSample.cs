/*
 * Decodes a four-byte detector reading. Byte 0 feeds the service fields, and bytes 1 to 3 form a
 * big-endian 24-bit word carrying the analysis flag and Value.
 */
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2
{
    /// <summary>
    /// Отсчет детектора
    /// </summary>
    public class DetectorSample : Sample
    {
        /// <summary>
        /// Идет анализ
        /// </summary>
        public bool IsAnalysis { get => _isAnalysis; set => SetProperty(ref _isAnalysis, value); }

        protected override void DecodeSample(byte[] value)
        {
            DecodeService(value[0]);

            value[0] = 0;

            var data = value[1] << 16 | value[2] << 8 | (value[3]);

            IsAnalysis = (data & 1) == 1;

            // Bit 0 is taken first and then the four low bits are dropped. For example, bytes 00
            // 00 01 31 give 305, so analysis is on and Value is 19.
            data = data >> 4;

            Value = data;
        }
        private bool _isAnalysis;
    }
}
