/*
 * Holds a pump configuration record and maps it onto a fixed binary layout through the Wrapper in
 * Serialize. Each property is bound at an explicit byte offset with a getter and setter lambda
 * pair, and property writes go through SetProperty on the NotifyPropertyChanged base. The packet
 * code, identifier and maximum length are exposed only through explicit IPacket and IComposite
 * members, so callers must reach them through those interfaces.
 */
using System;
using System.Diagnostics;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Pumps9010
{
    internal class ConfigPacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;

        private PumpType _mode;
        private float _maxFlow;
        private float _maxPressure;
        private float _headVolume;
        private float _convRatio;
        private bool _isValveCalibDataOUsed;
        private bool _isValveCalibDataIUsed;
        private float _compressibilityFactorO;
        private float _compressibilityFactorI;
        private float _elasticityFactorO;
        private float _elasticityFactorI;
        private uint _startPhase;
        /// <summary>
        /// Allocated with four elements to match the four Pid slots that Serialize binds at offsets
        /// 48, 52, 56 and 60.
        /// </summary>
        private float[] _pid = new float[ 4 ];
        private byte _leakCheck;


        uint IPacket.Code
        {
            get { return 590081u; }
        }

        long IPacket.MaxLength
        {
            // Delegates to the shared static Lazy, so the length is measured once for the type
            // rather than once per packet.
            get { return MaxLength.Value; }
        }

        string IComposite.Id
        {
            get { return _id; }
        }

        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            // Mode takes one byte at offset 0. Bytes 1 to 3 are not bound, so the next field
            // starts at 4.
            wrapper.Seek(0)
                .AsByte(() => Mode, v => Mode = v);

            wrapper.Seek(4)
                .AsSingle(() => MaxFlow, v => MaxFlow = v);

            wrapper.Seek(8)
                .AsSingle(() => MaxPressure, v => MaxPressure = v);

            wrapper.Seek(12)
                .AsSingle(() => HeadVolume, v => HeadVolume = v);

            wrapper.Seek(16)
                .AsSingle(() => ConvRatio, v => ConvRatio = v);

            // Both flags are bound with AsUInt32, so each bool occupies four bytes, at offsets 20
            // and 24.
            wrapper.Seek(20)
                .AsUInt32(() => IsValveCalibDataOUsed, v => IsValveCalibDataOUsed = v);

            wrapper.Seek(24)
                .AsUInt32(() => IsValveCalibDataIUsed, v => IsValveCalibDataIUsed = v);

            wrapper.Seek(28)
                .AsSingle(() => CompressibilityFactorO, v => CompressibilityFactorO = v);

            wrapper.Seek(32)
                .AsSingle(() => CompressibilityFactorI, v => CompressibilityFactorI = v);

            wrapper.Seek(36)
                .AsSingle(() => ElasticityFactorO, v => ElasticityFactorO = v);

            wrapper.Seek(40)
                .AsSingle(() => ElasticityFactorI, v => ElasticityFactorI = v);

            wrapper.Seek(44)
                .AsUInt32(() => StartPhase, v => StartPhase = v);

            for (int i = 0; i < 4; i++)
            {
                // Copies the loop counter so that each lambda captures its own index. If the
                // lambdas captured i directly, they would share one variable across iterations,
                // and any lambda run after the loop would see 4 and index past the array.
                int index0 = i;

                // The offset is 48 + i*4: i = 0 gives 48 and i = 3 gives 60, and each slot is four
                // bytes wide. Assigning through Pid[index0] changes the existing array in place
                // and does not pass through the Pid setter.
                wrapper.Seek(48 + i*4)
                    .AsSingle(() => Pid[index0], v => Pid[index0] = v);
            }

            // LeakCheck is a single byte at offset 64 and is the last field bound.
            wrapper.Seek(64)
                .AsByte(() => LeakCheck, v => LeakCheck = v);
        }

        [ConfigParameter]
        public PumpType Mode
        {
            get { return _mode; }
            set { SetProperty(ref _mode, value); }
        }

        [ConfigParameter]
        public float MaxFlow
        {
            get { return _maxFlow; }
            set { SetProperty(ref _maxFlow, value); }
        }

        /// <summary>
        /// MaxPressure carries MeasuredParameter, while the neighbouring fields carry
        /// ConfigParameter.
        /// </summary>
        [MeasuredParameter]
        public float MaxPressure
        {
            get { return _maxPressure; }
            set { SetProperty(ref _maxPressure, value); }
        }

        [ConfigParameter]
        public float HeadVolume
        {
            get { return _headVolume; }
            set { SetProperty(ref _headVolume, value); }
        }

        [ConfigParameter]
        public float ConvRatio
        {
            get { return _convRatio; }
            set { SetProperty(ref _convRatio, value); }
        }

        [ConfigParameter]
        public bool IsValveCalibDataOUsed
        {
            get { return _isValveCalibDataOUsed; }
            set { SetProperty(ref _isValveCalibDataOUsed, value); }
        }

        [ConfigParameter]
        public bool IsValveCalibDataIUsed
        {
            get { return _isValveCalibDataIUsed; }
            set { SetProperty(ref _isValveCalibDataIUsed, value); }
        }

        [ConfigParameter]
        public float CompressibilityFactorO
        {
            get { return _compressibilityFactorO; }
            set { SetProperty(ref _compressibilityFactorO, value); }
        }

        [ConfigParameter]
        public float CompressibilityFactorI
        {
            get { return _compressibilityFactorI; }
            set { SetProperty(ref _compressibilityFactorI, value); }
        }

        [ConfigParameter]
        public float ElasticityFactorO
        {
            get { return _elasticityFactorO; }
            set { SetProperty(ref _elasticityFactorO, value); }
        }

        [ConfigParameter]
        public float ElasticityFactorI
        {
            get { return _elasticityFactorI; }
            set { SetProperty(ref _elasticityFactorI, value); }
        }

        [ConfigParameter]
        public uint StartPhase
        {
            get { return _startPhase; }
            set { SetProperty(ref _startPhase, value); }
        }

        [ConfigParameter]
        public float[] Pid
        {
            get { return _pid; }
            set { SetProperty(ref _pid, value); }
        }

        [ConfigParameter]
        public byte LeakCheck
        {
            get { return _leakCheck; }
            set { SetProperty(ref _leakCheck, value); }
        }

        public ConfigPacket(string id = "ConfigPacket")
        {
            // The assert runs only in debug builds; in a release build a null id is stored as it
            // is.
            Debug.Assert(id != null);
            _id = id;
        }

        /// <summary>
        /// Computed from Length() on a default-constructed packet the first time IPacket.MaxLength
        /// is read, then shared by every instance.
        /// </summary>
        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new ConfigPacket().Length());
    }
}
