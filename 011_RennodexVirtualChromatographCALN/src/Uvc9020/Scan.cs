/*
 * Holds six numeric scan settings as change-notifying properties. The explicit
 * IBinarySerializable.Serialize hands them to a Wrapper in one fixed order. Each Wrapper call gets
 * both a getter and a setter lambda, so the same sequence serves whichever direction the Wrapper
 * runs. The identifier given to the constructor stays fixed for the object's life and is visible
 * only through IComposite.Id.
 */
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Uvc9020
{
    internal class Scan : NotifyPropertyChanged, IComposite, IBinarySerializable
    {
        private readonly string _id;
        private ushort _startWavelength;
        private ushort _stopWavelength;
        private byte _scanInterval;
        private byte _samplingCount;
        private byte _dummyI;
        private byte _dummyIi;

        string IComposite.Id => _id;

        /// <summary>
        /// Call order sets field order: two 16-bit values, then four single bytes. Moving a line
        /// shifts every field after it.
        /// </summary>
        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsUInt16(() => StartWavelength, v => StartWavelength = v);
            wrapper.AsUInt16(() => StopWavelength, v => StopWavelength = v);
            wrapper.AsByte(() => ScanInterval, v => ScanInterval = v);
            wrapper.AsByte(() => SamplingCount, v => SamplingCount = v);
            wrapper.AsByte(() => DummyI, v => DummyI = v);
            wrapper.AsByte(() => DummyII, v => DummyII = v);
        }

        [ConfigParameter]
        public ushort StartWavelength
        {
            get { return _startWavelength; }
            set { SetProperty(ref _startWavelength, value, nameof(StartWavelength)); }
        }

        [ConfigParameter]
        public ushort StopWavelength
        {
            get { return _stopWavelength; }
            set { SetProperty(ref _stopWavelength, value, nameof(StopWavelength)); }
        }

        [ConfigParameter]
        public byte ScanInterval
        {
            get { return _scanInterval; }
            set { SetProperty(ref _scanInterval, value, nameof(ScanInterval)); }
        }

        [ConfigParameter]
        public byte SamplingCount
        {
            get { return _samplingCount; }
            set { SetProperty(ref _samplingCount, value, nameof(SamplingCount)); }
        }

        /// <summary>
        /// DummyI and DummyII carry IgnoreParameter instead of ConfigParameter, yet Serialize still
        /// handles both, so they keep their places in the sequence.
        /// </summary>
        [IgnoreParameter]
        public byte DummyI
        {
            get { return _dummyI; }
            set { SetProperty(ref _dummyI, value, nameof(DummyI)); }
        }

        [IgnoreParameter]
        public byte DummyII
        {
            get { return _dummyIi; }
            set { SetProperty(ref _dummyIi, value, nameof(DummyII)); }
        }

        /// <summary>
        /// With no argument the identifier is "Scan", and the readonly field keeps it fixed
        /// afterwards.
        /// </summary>
        public Scan(string id = "Scan")
        {
            _id = id;
        }
    }
}
