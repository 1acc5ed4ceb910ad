/*
 * Holds one timed step of pump settings: time, flow, four percentages, a curve byte, two switch
 * states and a mark-out state. Unlike the other packets here it uses no Seek, so its fields are
 * laid out one after another from wherever the wrapper stands. This lets SetupPacket embed it at
 * offset 8. The call order in Serialize is therefore the layout, and Updated fires once after a
 * ReaderWrapper pass.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010
{
    [System.Serializable]
    public class EventPacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;
        private float _time;
        private float _flow;
        private float _percentA;
        private float _percentB;
        private float _percentC;
        private float _percentD;
        private byte _curve;
        private SwitchState _switchI;
        private SwitchState _switchIi;
        private MarkoutState _markOut;


        uint IPacket.Code => 0x90103;

        long IPacket.MaxLength => MaxLength.Value;

        string IComposite.Id => _id;


        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            // Field order fixes the layout: six four-byte singles take 24 bytes, then four
            // one-byte fields follow, for 28 bytes in all. Reordering these calls moves every
            // later field.
            wrapper.AsSingle(() => Time, v => Time = v);
            wrapper.AsSingle(() => Flow, v => Flow = v);
            wrapper.AsSingle(() => PercentA, v => PercentA = v);
            wrapper.AsSingle(() => PercentB, v => PercentB = v);
            wrapper.AsSingle(() => PercentC, v => PercentC = v);
            wrapper.AsSingle(() => PercentD, v => PercentD = v);
            wrapper.AsByte(() => Curve, v => Curve = v);
            // SwitchState and MarkoutState values go through AsByte like Curve, so each takes one
            // byte.
            wrapper.AsByte(() => SwitchI, v => SwitchI = v);
            wrapper.AsByte(() => SwitchII, v => SwitchII = v);
            wrapper.AsByte(() => MarkOut, v => MarkOut = v);

            // Subscribers are told only after a ReaderWrapper pass, and only once, after all ten
            // fields have been handled.
            if (wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        public event System.Action<IPacket> Updated;
        private void RaiseUpdated() => Updated?.Invoke(this);


        [ParamsModelPresenter.AssignedParameter]
        public float Time
        {
            get => _time;
            set => SetProperty(ref _time, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public float Flow
        {
            get => _flow;
            set => SetProperty(ref _flow, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public float PercentA
        {
            get => _percentA;
            set => SetProperty(ref _percentA, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public float PercentB
        {
            get => _percentB;
            set => SetProperty(ref _percentB, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public float PercentC
        {
            get => _percentC;
            set => SetProperty(ref _percentC, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public float PercentD
        {
            get => _percentD;
            set => SetProperty(ref _percentD, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public byte Curve
        {
            get => _curve;
            set => SetProperty(ref _curve, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public SwitchState SwitchI
        {
            get => _switchI;
            set => SetProperty(ref _switchI, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public SwitchState SwitchII
        {
            get => _switchIi;
            set => SetProperty(ref _switchIi, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public MarkoutState MarkOut
        {
            get => _markOut;
            set => SetProperty(ref _markOut, value);
        }


        /// <summary>
        /// The default id applies to a standalone packet. SetupPacket passes its own id plus
        /// ".InitEvent" instead.
        /// </summary>
        public EventPacket(string id = "EventPacket") => _id = id;

        /// <summary>
        /// Measured once, on first use, from the Length of a fresh instance and shared by all
        /// EventPacket objects.
        /// </summary>
        private static readonly System.Lazy<long> MaxLength = new(() => new EventPacket(nameof(EventPacket)).Length());
    }
}
