/*
 * Reads or writes detector settings as a fixed six-byte body: wavelength (16 bits), rise time in
 * tenths (one byte), capacity (one byte) and output range (16 bits). After a read it raises
 * Updated. SetDetectorSettingsPacket reuses this layout under another id through the virtual Id.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.VirtualChromatograph.EasySep.UVD
{
    internal class DetectorSettingsPacket : NotifyPropertyChanged, IPacket<byte>, IBinarySerializable
    {
        #region Constants

        public static string WaveLengthPropertyName = "WaveLength";

        public static string RiseTimePropertyName = "RiseTime";

        public static string CapacityPropertyName = "Capacity";

        public static string OutputDiapasonPropertyName = "OutputDiapason";

        internal const byte ID = 0x51;

        #endregion

        #region Methods

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsUInt16(() => WaveLength, u => WaveLength = u);
            // Rise time travels in tenths: a RiseTime of 1.5 is handed to the writer as 15, and a
            // received value is divided by ten.
            wrapper.AsByte(() => RiseTime*10, d => RiseTime = d/10);
            wrapper.AsByte(() => Capacity, b => Capacity = b);
            wrapper.AsUInt16(() => OutputDiapason, u => OutputDiapason = u);

            // Raised only after reading, when all four fields are set.
            if (wrapper is ReaderWrapper)
                Updated?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region IPacket<byte> Members

        /// <summary>
        /// Six body bytes plus the four extra bytes that CommandPacket.MaxLength also adds.
        /// </summary>
        public byte MaxLength => 10;

        public event EventHandler Updated;

        /// <summary>
        /// Virtual so a subclass can send the same body under a different id.
        /// </summary>
        public virtual byte Id => ID;

        #endregion

        #region Properties & Indexers

        private ushort _waveLength;

        public ushort WaveLength
        {
            get { return _waveLength; }

            set { SetProperty(ref _waveLength, value, WaveLengthPropertyName); }
        }

        private double _riseTime;

        public double RiseTime
        {
            get { return _riseTime; }

            set { SetProperty(ref _riseTime, value, RiseTimePropertyName); }
        }

        private byte _capacity;

        public byte Capacity
        {
            get { return _capacity; }

            set { SetProperty(ref _capacity, value, CapacityPropertyName); }
        }

        private ushort _outputDiapason;

        public ushort OutputDiapason
        {
            get { return _outputDiapason; }

            set { SetProperty(ref _outputDiapason, value, OutputDiapasonPropertyName); }
        }

        #endregion
    }
}
