/*
 * Holds one detector reading. Serialize goes through a fixed field order: wavelength, sample
 * count, samples, then four status bytes. On read it fills the properties in that order and then
 * raises Updated, so listeners see a complete packet. Samples is the value tagged as the measured
 * "Signal".
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class DetectorDataPacket : NotifyPropertyChanged, IPacket<byte>, IBinarySerializable
    {
        #region Constants

        public static string WaveLengthPropertyName = "WaveLength";

        public static string ErrorCodePropertyName = "ErrorCode";

        public static string WaveLengthProgramFlagPropertyName = "WaveLengthProgramFlag";

        public static string FlagX3PropertyName = "FlagX3";

        public static string RefreshCodePropertyName = "RefreshCode";

        public static string SamplesPropertyName = "Samples";

        internal const byte ID = 0x58;

        #endregion

        #region Methods

        public void Serialize(Wrapper wrapper)
        {
            // The wavelength comes first as a 16-bit field.
            wrapper.AsUInt16(() => WaveLength, u => WaveLength = u);
            // Each sample read is multiplied by this factor before it is stored, so a received 0.2
            // becomes 90.
            const float Coefficient = 450f;

            {
                var count = 0;
                // The count byte decides how many single-precision samples follow, so there are at
                // most 255. A count of zero leaves Samples as an empty array.
                wrapper.AsByte(() => 0, i => count = i);

                // Samples are gathered into a fresh local array and assigned once at the end, so
                // the property change fires a single time with a fully filled array.
                var samples = new float[count];
                for (var i = 0; i < count; i++)
                    wrapper.AsSingle(() => samples[i], f => samples[i] = f*Coefficient);

                Samples = samples;
            }

            // The four status bytes follow the samples in exactly this order, and reordering these
            // calls would shift every field.
            wrapper.AsByte(() => ErrorCode, b => ErrorCode = b);
            wrapper.AsByte(() => WaveLengthProgramFlag, b => WaveLengthProgramFlag = b);
            wrapper.AsByte(() => FlagX3, b => FlagX3 = b);
            wrapper.AsByte(() => RefreshCode, b => RefreshCode = b);

            // Updated fires only after a read, once all fields are set; writing raises nothing.
            if (wrapper is ReaderWrapper)
                Updated?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region IPacket<byte> Members

        public byte Id => ID;

        /// <summary>
        /// Nothing here computes this value. The body size varies with the sample count: 7 bytes
        /// plus 4 per sample.
        /// </summary>
        public byte MaxLength { get; set; }

        public event EventHandler Updated;

        #endregion

        #region Properties & Indexers

        private ushort _waveLength;

        public ushort WaveLength
        {
            get { return _waveLength; }

            set { SetProperty(ref _waveLength, value, WaveLengthPropertyName); }
        }

        private byte _errorCode;

        public byte ErrorCode
        {
            get { return _errorCode; }

            set { SetProperty(ref _errorCode, value, ErrorCodePropertyName); }
        }

        private byte _waveLengthProgramFlag;

        public byte WaveLengthProgramFlag
        {
            get { return _waveLengthProgramFlag; }

            set { SetProperty(ref _waveLengthProgramFlag, value, WaveLengthProgramFlagPropertyName); }
        }

        private byte _flagX3;

        public byte FlagX3
        {
            get { return _flagX3; }

            set { SetProperty(ref _flagX3, value, FlagX3PropertyName); }
        }

        private byte _refreshCode;

        public byte RefreshCode
        {
            get { return _refreshCode; }

            set { SetProperty(ref _refreshCode, value, RefreshCodePropertyName); }
        }

        /// <summary>
        /// A one-element default keeps Samples non-null before the first read.
        /// </summary>
        private float[] _samples = new float[1];

        [MeasuredParameter(Alias = "Signal")]
        public float[] Samples
        {
            get { return _samples; }

            set { SetProperty(ref _samples, value, SamplesPropertyName); }
        }

        #endregion
    }
}
