/*
 * Five-byte scan request: start wavelength and stop wavelength (16 bits each), then a one-byte
 * resolution, in that order for both writing and reading. Unlike the data packets, it never raises
 * Updated after a read.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class StartSpectrumScanPacket : NotifyPropertyChanged, IPacket<byte>, IBinarySerializable
    {
        #region Constants

        public static string StartWaveLengthPropertyName = "StartWaveLength";

        public static string StopWaveLengthPropertyName = "StopWaveLength";

        public static string ScanResolutionPropertyName = "ScanResolution";

        internal const byte ID = 0x46;

        #endregion

        #region Methods

        public void Serialize(Wrapper wrapper)
        {
            // Field order here is the wire order. Swapping these two calls would swap how the two
            // wavelengths are read back.
            wrapper.AsUInt16(() => StartWaveLength, u => StartWaveLength = u);
            wrapper.AsUInt16(() => StopWaveLength, u => StopWaveLength = u);
            wrapper.AsByte(() => ScanResolution, b => ScanResolution = b);
        }

        #endregion

        #region IPacket<byte> Members

        public byte Id => ID;

        /// <summary>
        /// The 2+2+1 body bytes plus the four that every packet adds give 9.
        /// </summary>
        public byte MaxLength => 9;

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

        private byte _scanResolution;

        /// <summary>
        /// Held in one byte, so the resolution ranges from 0 to 255.
        /// </summary>
        public byte ScanResolution
        {
            get { return _scanResolution; }

            set { SetProperty(ref _scanResolution, value, ScanResolutionPropertyName); }
        }

        #endregion
    }
}
