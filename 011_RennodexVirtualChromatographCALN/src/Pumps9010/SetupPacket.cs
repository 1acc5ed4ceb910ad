/*
 * Holds a pump setup record: a command, a program count, flow and pressure limits, external input
 * and output contact settings, and two nested composites, an init event and a diagnosis block.
 * Serialize binds every member to an explicit byte offset in the Wrapper and hands the nested
 * objects over with AsComposite, so their layout sits inside this one. The nested objects are
 * created once in the constructor, with identifiers derived from this packet's id, and are held in
 * readonly fields, so the bindings always target the same instances.
 */
using System;
using System.Diagnostics;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Pumps9010
{
    internal class SetupPacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;

        private Command _command;
        private uint _programCount;
        /// <summary>
        /// Readonly and built in the constructor, so Serialize always has an instance to pass to
        /// AsComposite.
        /// </summary>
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

        uint IPacket.Code
        {
            get { return 590082u; }
        }

        long IPacket.MaxLength
        {
            get { return MaxLength.Value; }
        }

        string IComposite.Id
        {
            get { return _id; }
        }

        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            // Command is a single byte at 0 and ProgramCount a four-byte value at 4, which leaves
            // bytes 1 to 3 unbound.
            wrapper.Seek(0)
                .AsByte(() => Command, v => Command = v);

            wrapper.Seek(4)
                .AsUInt32(() => ProgramCount, v => ProgramCount = v);

            // The init event starts at 8 and the next field starts at 36, so it has 28 bytes of
            // room.
            wrapper.Seek(8)
                .AsComposite(InitEvent);

            wrapper.Seek(36)
                .AsSingle(() => MaxFlow, v => MaxFlow = v);

            wrapper.Seek(40)
                .AsSingle(() => MinFlow, v => MinFlow = v);

            wrapper.Seek(44)
                .AsSingle(() => MaxPressure, v => MaxPressure = v);

            wrapper.Seek(48)
                .AsSingle(() => MinPressure, v => MinPressure = v);

            wrapper.Seek(52)
                .AsSingle(() => Pressure, v => Pressure = v);

            // Seven one-byte fields fill offsets 56 to 62. In ConfigPacket flags take four bytes,
            // but the two switch flags here are bound with AsByte.
            wrapper.Seek(56)
                .AsByte(() => StartExtIn, v => StartExtIn = v);

            wrapper.Seek(57)
                .AsByte(() => ReadyExtIn, v => ReadyExtIn = v);

            wrapper.Seek(58)
                .AsByte(() => StartExtOut, v => StartExtOut = v);

            wrapper.Seek(59)
                .AsByte(() => ReadyExtOut, v => ReadyExtOut = v);

            wrapper.Seek(60)
                .AsByte(() => DefaultSwitchI, v => DefaultSwitchI = v);

            wrapper.Seek(61)
                .AsByte(() => DefaultSwitchII, v => DefaultSwitchII = v);

            wrapper.Seek(62)
                .AsByte(() => DefaultMarkOut, v => DefaultMarkOut = v);

            // Offset 63 is left unbound, and ExtoutTime takes the four bytes at 64 to 67.
            wrapper.Seek(64)
                .AsUInt32(() => ExtoutTime, v => ExtoutTime = v);

            // Diagnosis is bound last, starting at 68, right after the four-byte ExtoutTime.
            wrapper.Seek(68)
                .AsComposite(Diagnosis);
        }

        [ModeParameter]
        public Command Command
        {
            get { return _command; }
            // Unlike the other setters, this one bypasses SetProperty and raises PropertyChanged
            // on every assignment, even when the same Command is assigned again.
            set
            {
                _command = value;
                RaisePropertyChanged(nameof(Command));
            }
        }

        [ModeParameter]
        public uint ProgramCount
        {
            get { return _programCount; }
            set { SetProperty(ref _programCount, value); }
        }

        /// <summary>
        /// There is no setter, so the property always returns the instance created in the
        /// constructor.
        /// </summary>
        public EventPacket InitEvent
        {
            get { return _initEvent; }
        }

        /// <summary>
        /// MaxFlow and MinFlow carry MeasuredParameter, while the other scalar properties carry
        /// ModeParameter.
        /// </summary>
        [MeasuredParameter]
        public float MaxFlow
        {
            get { return _maxFlow; }
            set { SetProperty(ref _maxFlow, value); }
        }

        [MeasuredParameter]
        public float MinFlow
        {
            get { return _minFlow; }
            set { SetProperty(ref _minFlow, value); }
        }

        [ModeParameter]
        public float MaxPressure
        {
            get { return _maxPressure; }
            set { SetProperty(ref _maxPressure, value); }
        }

        [ModeParameter]
        public float MinPressure
        {
            get { return _minPressure; }
            set { SetProperty(ref _minPressure, value); }
        }

        [ModeParameter]
        public float Pressure
        {
            get { return _pressure; }
            set { SetProperty(ref _pressure, value); }
        }

        [ModeParameter]
        public StartInput StartExtIn
        {
            get { return _startExtIn; }
            set { SetProperty(ref _startExtIn, value); }
        }

        [ModeParameter]
        public InputState ReadyExtIn
        {
            get { return _readyExtIn; }
            set { SetProperty(ref _readyExtIn, value); }
        }

        [ModeParameter]
        public ContactState StartExtOut
        {
            get { return _startExtOut; }
            set { SetProperty(ref _startExtOut, value); }
        }

        [ModeParameter]
        public ContactState ReadyExtOut
        {
            get { return _readyExtOut; }
            set { SetProperty(ref _readyExtOut, value); }
        }

        [ModeParameter]
        public bool DefaultSwitchI
        {
            get { return _defaultSwitchI; }
            set { SetProperty(ref _defaultSwitchI, value); }
        }

        [ModeParameter]
        public bool DefaultSwitchII
        {
            get { return _defaultSwitchIi; }
            set { SetProperty(ref _defaultSwitchIi, value); }
        }

        [ModeParameter]
        public ContactState DefaultMarkOut
        {
            get { return _defaultMarkOut; }
            set { SetProperty(ref _defaultMarkOut, value); }
        }

        [ModeParameter]
        public uint ExtoutTime
        {
            get { return _extoutTime; }
            set { SetProperty(ref _extoutTime, value); }
        }

        public Diagnosis Diagnosis
        {
            get { return _diagnosis; }
        }

        public SetupPacket(string id = "SetupPacket")
        {
            Debug.Assert(id != null);

            _id = id;

            // Nested ids are built from this id, so the default constructor produces
            // SetupPacket.InitEvent and SetupPacket.Diagnosis.
            _initEvent = new EventPacket(id + "." + nameof(InitEvent));
            _diagnosis = new Diagnosis(id + "." + nameof(Diagnosis));
        }

        /// <summary>
        /// Computed once from Length() on a default-constructed packet, which also constructs its
        /// nested event and diagnosis, then shared by every instance.
        /// </summary>
        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new SetupPacket().Length());
    }
}
