/*
 * Holds one spectrum scan result: start and stop wavelengths, a counted list of samples, then
 * error and refresh codes. Serialize handles both directions with one field order. On read it
 * rebuilds Samples from the stream and raises Updated once every field is filled. Samples is
 * tagged as the measured "SpectrumSignal".
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class DetectorSpectrumDataPacket : NotifyPropertyChanged, IPacket<byte>, IBinarySerializable
    {
        #region Constants

        public static string StartWaveLengthPropertyName = "StartWaveLength";

        public static string StopWaveLengthPropertyName = "StopWaveLength";

        public static string SamplesPropertyName = "Samples";

        public static string ErrorCodePropertyName = "ErrorCode";

        public static string RefreshCodePropertyName = "RefreshCode";

        internal const byte ID = 0x59;

        #endregion

        #region Methods

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsUInt16(() => StartWaveLength, u => StartWaveLength = u);
            wrapper.AsUInt16(() => StopWaveLength, u => StopWaveLength = u);

            {
                var count = 0;
                // A single count byte sets how many four-byte samples follow, from 0 to 255.
                wrapper.AsByte(() => 0, i => count = i);

                // The array is filled locally and assigned once, so listeners get one change
                // notification with a complete array.
                var samples = new float[count];
                for (var i = 0; i < count; i++)
                    wrapper.AsSingle(
                        () => samples[i],
                        f => samples[i] = float.IsNaN(f) || float.IsInfinity(f) ? 0 : f);

                Samples = samples;
            }

            // Both codes come after the samples, so where they sit in the stream depends on the
            // count.
            wrapper.AsByte(() => ErrorCode, b => ErrorCode = b);
            wrapper.AsByte(() => RefreshCode, b => RefreshCode = b);

            if (wrapper is ReaderWrapper)
                Updated?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region IPacket<byte> Members

        public byte Id => ID;

        /// <summary>
        /// This is not fixed: the body is 6 bytes (two wavelengths, the count and two code bytes)
        /// plus 4 per sample.
        /// </summary>
        public byte MaxLength { get; set; }

        public event EventHandler Updated;

        #endregion

        #region Properties & Indexers

        private ushort _startWaveLength;

        public ushort StartWaveLength
        {
            get { return _startWaveLength; }

            set { SetProperty(ref _startWaveLength, value, StartWaveLengthPropertyName); }
        }

        private ushort _stopWaveLength;

        public ushort StopWaveLength
        {
            get { return _stopWaveLength; }

            set { SetProperty(ref _stopWaveLength, value, StopWaveLengthPropertyName); }
        }

        /// <summary>
        /// A one-element default keeps Samples non-null before any read.
        /// </summary>
        private float[] _samples = new float[1];

        [MeasuredParameter(Alias = "SpectrumSignal")]
        public float[] Samples
        {
            get { return _samples; }

            set { SetProperty(ref _samples, value, SamplesPropertyName); }
        }

        private byte _errorCode;

        public byte ErrorCode
        {
            get { return _errorCode; }

            set { SetProperty(ref _errorCode, value, ErrorCodePropertyName); }
        }

        private byte _refreshCode;

        public byte RefreshCode
        {
            get { return _refreshCode; }

            set { SetProperty(ref _refreshCode, value, RefreshCodePropertyName); }
        }

        #endregion
    }
}
