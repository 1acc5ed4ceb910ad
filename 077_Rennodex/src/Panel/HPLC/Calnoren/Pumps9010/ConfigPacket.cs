/*
 * Holds the pump configuration record and maps it to fixed byte offsets through one Serialize
 * method that serves both directions: each field is handed to the wrapper as a getter and setter
 * pair, and the wrapper uses whichever one it needs. Every field is placed with an explicit Seek,
 * so the layout does not depend on call order. Updated fires once after a ReaderWrapper pass. The
 * packet length is measured lazily from a fresh instance and shared by all instances.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010
{
    public class ConfigPacket : NotifyPropertyChanged, IPacket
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
        /// Serialize indexes elements 0 to 3 of this array, so any array assigned through Pid must
        /// keep at least four elements, or the read or write throws IndexOutOfRangeException.
        /// </summary>
        private float[] _pid = new float[4];
        private byte _leakCheck;


        uint IPacket.Code => 0x90101;

        long IPacket.MaxLength => MaxLength.Value;

        string IComposite.Id => _id;


        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            // Mode takes one byte at offset 0. The Seek to 4 on the next line skips bytes 1 to 3,
            // so every following four-byte field starts on a multiple of four.
            wrapper.Seek(00).AsByte(() => Mode, v => Mode = v);
            wrapper.Seek(04).AsSingle(() => MaxFlow, v => MaxFlow = v);
            wrapper.Seek(08).AsSingle(() => MaxPressure, v => MaxPressure = v);
            wrapper.Seek(12).AsSingle(() => HeadVolume, v => HeadVolume = v);
            wrapper.Seek(16).AsSingle(() => ConvRatio, v => ConvRatio = v);
            // The two flags are stored as four-byte unsigned integers at offsets 20 and 24, not as
            // single bytes.
            wrapper.Seek(20).AsUInt32(() => IsValveCalibDataOUsed, v => IsValveCalibDataOUsed = v);
            wrapper.Seek(24).AsUInt32(() => IsValveCalibDataIUsed, v => IsValveCalibDataIUsed = v);
            wrapper.Seek(28).AsSingle(() => CompressibilityFactorO, v => CompressibilityFactorO = v);
            wrapper.Seek(32).AsSingle(() => CompressibilityFactorI, v => CompressibilityFactorI = v);
            wrapper.Seek(36).AsSingle(() => ElasticityFactorO, v => ElasticityFactorO = v);
            wrapper.Seek(40).AsSingle(() => ElasticityFactorI, v => ElasticityFactorI = v);
            wrapper.Seek(44).AsUInt32(() => StartPhase, v => StartPhase = v);

            for (int i = 0; i < 4; ++i)
            {
                // The copy gives each lambda its own index. Capturing i directly would share one
                // loop variable that ends at 4, so a later call to the getter or setter would
                // index past the array.
                int ii = i;
                // Offsets run 48 + i * 4, giving 48, 52, 56 and 60 for i = 0 to 3 and ending at
                // 64, where LeakCheck starts.
                wrapper.Seek(48 + i * 4).AsSingle(() => Pid[ii], v => Pid[ii] = v);
            }
            wrapper.Seek(64).AsByte(() => LeakCheck, v => LeakCheck = v);

            // Only a ReaderWrapper pass notifies subscribers. It does so once, after every field
            // has been handled, so they see the whole packet rather than one field at a time.
            if (wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        public event System.Action<IPacket> Updated;
        private void RaiseUpdated() => Updated?.Invoke(this);


        [ParamsModelPresenter.AssignedParameter]
        public PumpType Mode
        {
            get => _mode;
            set => SetProperty(ref _mode, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public float MaxFlow
        {
            get => _maxFlow;
            set => SetProperty(ref _maxFlow, value);
        }

        [ParamsModelPresenter.MeasuredParameter]
        public float MaxPressure
        {
            get => _maxPressure;
            set => SetProperty(ref _maxPressure, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public float HeadVolume
        {
            get => _headVolume;
            set => SetProperty(ref _headVolume, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public float ConvRatio
        {
            get => _convRatio;
            set => SetProperty(ref _convRatio, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public bool IsValveCalibDataOUsed
        {
            get => _isValveCalibDataOUsed;
            set => SetProperty(ref _isValveCalibDataOUsed, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public bool IsValveCalibDataIUsed
        {
            get => _isValveCalibDataIUsed;
            set => SetProperty(ref _isValveCalibDataIUsed, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public float CompressibilityFactorO
        {
            get => _compressibilityFactorO;
            set => SetProperty(ref _compressibilityFactorO, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public float CompressibilityFactorI
        {
            get => _compressibilityFactorI;
            set => SetProperty(ref _compressibilityFactorI, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public float ElasticityFactorO
        {
            get => _elasticityFactorO;
            set => SetProperty(ref _elasticityFactorO, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public float ElasticityFactorI
        {
            get => _elasticityFactorI;
            set => SetProperty(ref _elasticityFactorI, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public uint StartPhase
        {
            get => _startPhase;
            set => SetProperty(ref _startPhase, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public float[] Pid
        {
            // Serialize writes single elements in place through this getter, so element changes do
            // not pass through SetProperty; only replacing the whole array does.
            get => _pid;
            set => SetProperty(ref _pid, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public byte LeakCheck
        {
            get => _leakCheck;
            set => SetProperty(ref _leakCheck, value);
        }


        public ConfigPacket(string id = "ConfigPacket") => _id = id;

        /// <summary>
        /// Computed once on first use from the Length of a throwaway instance, then shared by every
        /// ConfigPacket.
        /// </summary>
        private static readonly System.Lazy<long> MaxLength = new(() => new ConfigPacket(nameof(ConfigPacket)).Length());
    }
}
