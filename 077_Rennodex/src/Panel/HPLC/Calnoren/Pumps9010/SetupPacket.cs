/*
 * Holds the pump setup record: a command, a program count, an initial event, flow and pressure
 * limits, external input and output settings, default switch states and a diagnosis block.
 * Serialize places each field at a fixed offset with Seek and hands the two nested packets to
 * AsComposite, so their own Serialize methods fill their part in place. The constructor creates
 * the nested InitEvent and Diagnosis once, with ids derived from this packet's id, and never
 * replaces them, so references to them stay valid across reads. Updated fires once after a
 * ReaderWrapper pass.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010
{
    public class SetupPacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;
        private Command _command;
        private uint _programCount;
        private readonly EventPacket _initEvent;
        private float _maxFlow;
        private float _minFlow;
        private float _maxPressure;
        private float _minPressure;
        private float _pressure;
        private StartInput _startExtIn;
        private InputState _readyExtIn;
        private ContactState _startExtOut;
        private ContactState _readyExtOut;
        private bool _defaultSwitchI;
        private bool _defaultSwitchIi;
        private ContactState _defaultMarkOut;
        private uint _extoutTime;
        private readonly Diagnosis _diagnosis;


        uint IPacket.Code => 0x90102;

        long IPacket.MaxLength => MaxLength.Value;

        string IComposite.Id => _id;


        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.Seek(00).AsByte(() => Command, v => Command = v);
            wrapper.Seek(04).AsUInt32(() => ProgramCount, v => ProgramCount = v);
            // InitEvent writes its fields one after another from offset 8. Its six four-byte
            // singles and four bytes make 28 bytes, ending exactly at 36, where MaxFlow starts.
            wrapper.Seek(08).AsComposite(InitEvent);
            wrapper.Seek(36).AsSingle(() => MaxFlow, v => MaxFlow = v);
            // MinFlow is a four-byte single at offset 40, like the other limits.
            wrapper.Seek(40).AsSingle(() => MinFlow, v => MinFlow = v);
            wrapper.Seek(44).AsSingle(() => MaxPressure, v => MaxPressure = v);
            wrapper.Seek(48).AsSingle(() => MinPressure, v => MinPressure = v);
            wrapper.Seek(52).AsSingle(() => Pressure, v => Pressure = v);
            // Offsets 56 to 62 hold one byte each, including the two bool defaults. The Seek to 64
            // skips byte 63, so ExtoutTime starts on a multiple of four.
            wrapper.Seek(56).AsByte(() => StartExtIn, v => StartExtIn = v);
            wrapper.Seek(57).AsByte(() => ReadyExtIn, v => ReadyExtIn = v);
            wrapper.Seek(58).AsByte(() => StartExtOut, v => StartExtOut = v);
            wrapper.Seek(59).AsByte(() => ReadyExtOut, v => ReadyExtOut = v);
            wrapper.Seek(60).AsByte(() => DefaultSwitchI, v => DefaultSwitchI = v);
            wrapper.Seek(61).AsByte(() => DefaultSwitchII, v => DefaultSwitchII = v);
            wrapper.Seek(62).AsByte(() => DefaultMarkOut, v => DefaultMarkOut = v);
            wrapper.Seek(64).AsUInt32(() => ExtoutTime, v => ExtoutTime = v);
            // Diagnosis is the last field, so the packet ends wherever Diagnosis's own layout
            // ends.
            wrapper.Seek(68).AsComposite(Diagnosis);

            // Fires once per ReaderWrapper pass, after the nested packets' fields as well as this
            // packet's own fields have been handled.
            if (wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        public event System.Action<IPacket> Updated;
        private void RaiseUpdated() => Updated?.Invoke(this);


        [ParamsModelPresenter.AssignedParameter]
        public Command Command
        {
            get => _command;
            // Unlike the other properties, this setter bypasses SetProperty and calls
            // RaisePropertyChanged on every assignment, even when the value is unchanged.
            set
            {
                _command = value;
                RaisePropertyChanged(nameof(Command));
            }
        }

        [ParamsModelPresenter.AssignedParameter]
        public uint ProgramCount
        {
            get => _programCount;
            set => SetProperty(ref _programCount, value);
        }

        /// <summary>
        /// Read-only, so callers change the embedded event's fields rather than swap out the object
        /// that Serialize writes into.
        /// </summary>
        public EventPacket InitEvent => _initEvent;

        [ParamsModelPresenter.MeasuredParameter]
        public float MaxFlow
        {
            get => _maxFlow;
            set => SetProperty(ref _maxFlow, value);
        }

        [ParamsModelPresenter.MeasuredParameter]
        public float MinFlow
        {
            get => _minFlow;
            set => SetProperty(ref _minFlow, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public float MaxPressure
        {
            get => _maxPressure;
            set => SetProperty(ref _maxPressure, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public float MinPressure
        {
            get => _minPressure;
            set => SetProperty(ref _minPressure, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public float Pressure
        {
            get => _pressure;
            set => SetProperty(ref _pressure, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public StartInput StartExtIn
        {
            get => _startExtIn;
            set => SetProperty(ref _startExtIn, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public InputState ReadyExtIn
        {
            get => _readyExtIn;
            set => SetProperty(ref _readyExtIn, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public ContactState StartExtOut
        {
            get => _startExtOut;
            set => SetProperty(ref _startExtOut, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public ContactState ReadyExtOut
        {
            get => _readyExtOut;
            set => SetProperty(ref _readyExtOut, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public bool DefaultSwitchI
        {
            get => _defaultSwitchI;
            set => SetProperty(ref _defaultSwitchI, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public bool DefaultSwitchII
        {
            get => _defaultSwitchIi;
            set => SetProperty(ref _defaultSwitchIi, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public ContactState DefaultMarkOut
        {
            get => _defaultMarkOut;
            set => SetProperty(ref _defaultMarkOut, value);
        }

        [ParamsModelPresenter.AssignedParameter]
        public uint ExtoutTime
        {
            get => _extoutTime;
            set => SetProperty(ref _extoutTime, value);
        }

        public Diagnosis Diagnosis => _diagnosis;


        /// <summary>
        /// With the default id, the nested packets get the ids "SetupPacket.InitEvent" and
        /// "SetupPacket.Diagnosis".
        /// </summary>
        public SetupPacket(string id = "SetupPacket")
        {
            _id = id;
            _initEvent = new EventPacket(id + ".InitEvent");
            _diagnosis = new Diagnosis(id + ".Diagnosis");
        }

        /// <summary>
        /// Measured once, on first use, from a fresh SetupPacket including its nested packets, and
        /// shared by every instance.
        /// </summary>
        private static readonly System.Lazy<long> MaxLength = new(() => new SetupPacket(nameof(SetupPacket)).Length());
    }
}
