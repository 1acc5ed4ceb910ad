/*
 * Defines four fixed binary packet layouts, each with a type code, an identifier and a Serialize
 * method that maps its properties onto the wire. Every Serialize call pairs a getter with a setter
 * for each field, so the Wrapper can either read the property or assign it. EventPacket and
 * DiagDataPacket lay their fields end to end in call order, while StatePacket and SelfMsgPacket
 * put each field at a fixed byte offset with Seek. MaxLength is measured once per type from a
 * default instance, and the property setters raise change notifications.
 */
using System;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Pumps9010
{
    /// <summary>
    /// A timed program step made of time, flow, four percentages, a curve byte and three switch or
    /// markout states, serialized back to back with no offsets.
    /// </summary>
    [Serializable]
    class EventPacket : NotifyPropertyChanged, IPacket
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

        #region IPacket

        /// <summary>
        /// Computed at most once per type, on first access, by measuring a default-constructed
        /// EventPacket with Length; later reads reuse the cached value.
        /// </summary>
        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new EventPacket().Length());
        /// <summary>
        /// Code tells the packet types apart; the four types here use the consecutive values 590083
        /// to 590086.
        /// </summary>
        uint IPacket.Code => 590083u;
        long IPacket.MaxLength => MaxLength.Value;

        #endregion

        #region IComposite

        string IComposite.Id => _id;

        #endregion

        #region IBinarySerializable

        /// <summary>
        /// With no Seek, each field follows the previous one, so the order of calls is the layout:
        /// six 4-byte floats take bytes 0–23, then Curve, SwitchI, SwitchII and MarkOut follow.
        /// Moving one call shifts every later field.
        /// </summary>
        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            wrapper.AsSingle(() => Time, v => Time = v);
            wrapper.AsSingle(() => Flow, v => Flow = v);
            wrapper.AsSingle(() => PercentA, v => PercentA = v);
            wrapper.AsSingle(() => PercentB, v => PercentB = v);
            wrapper.AsSingle(() => PercentC, v => PercentC = v);
            wrapper.AsSingle(() => PercentD, v => PercentD = v);
            wrapper.AsByte(() => Curve, v => Curve = v);
            // The enum-typed switch and markout states each travel as a single byte through
            // AsByte.
            wrapper.AsByte(() => SwitchI, v => SwitchI = v);
            wrapper.AsByte(() => SwitchII, v => SwitchII = v);
            wrapper.AsByte(() => MarkOut, v => MarkOut = v);
        }

        #endregion

        #region public properties

        [ModeParameter]
        public float Time { get { return _time; } set { SetProperty(ref _time, value);} }

        [ModeParameter]
        public float Flow { get { return _flow; } set { SetProperty(ref _flow, value);} }

        [ModeParameter]
        public float PercentA { get { return _percentA; } set { SetProperty(ref _percentA, value);} }

        [ModeParameter]
        public float PercentB { get { return _percentB; } set { SetProperty(ref _percentB, value);} }

        [ModeParameter]
        public float PercentC { get { return _percentC; } set { SetProperty(ref _percentC, value);} }

        [ModeParameter]
        public float PercentD { get { return _percentD; } set { SetProperty(ref _percentD, value);} }

        [ModeParameter]
        public byte Curve { get { return _curve; } set { SetProperty(ref _curve, value); } }

        [ModeParameter]
        public SwitchState SwitchI { get { return _switchI; } set { SetProperty(ref _switchI, value); } }

        [ModeParameter]
        public SwitchState SwitchII { get { return _switchIi; } set { SetProperty(ref _switchIi, value); } }

        [ModeParameter]
        public MarkoutState MarkOut { get { return _markOut; } set { SetProperty(ref _markOut, value); } }

        #endregion

        #region .ctor

        /// <summary>
        /// The id defaults to the class name and can be read only through IComposite.Id.
        /// </summary>
        public EventPacket(string id = "EventPacket")
        {
            _id = id;
        }

        #endregion
    }

    /// <summary>
    /// A status snapshot made of state, error code, step, elapsed time, flow, pressure, four
    /// solvent values and an external-ready flag.
    /// </summary>
    class StatePacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;
        private State _state;
        private ErrorCode _errorCode;
        private uint _evenStep;
        private float _elapseTime;
        private float _flow;
        private float _pressure;
        private float _slvntA;
        private float _slvntB;
        private float _slvntC;
        private float _slvntD;
        private bool _readyExtIn;

        #region IPacket

        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new StatePacket().Length());
        uint IPacket.Code => 590084u;
        long IPacket.MaxLength => MaxLength.Value;

        #endregion

        #region IComposite

        string IComposite.Id => _id;

        #endregion

        #region IBinarySerializable

        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            // Each field sits at an explicit offset. State takes byte 0, bytes 1–3 are skipped so
            // that ErrorCode starts at 4, the floats run from 12 to 36 four bytes apart, and
            // ReadyExtIn is the byte at 40. Reordering these calls leaves the layout unchanged,
            // but editing an offset moves that field.
            wrapper.Seek(0).AsByte(() => State, v => State = v);
            wrapper.Seek(4).AsUInt32(() => ErrorCode, v => ErrorCode = v);
            wrapper.Seek(8).AsUInt32(() => EvenStep, v => EvenStep = v);
            wrapper.Seek(12).AsSingle(() => ElapseTime, v => ElapseTime = v);
            wrapper.Seek(16).AsSingle(() => Flow, v => Flow = v);
            wrapper.Seek(20).AsSingle(() => Pressure, v => Pressure = v);
            wrapper.Seek(24).AsSingle(() => SlvntA, v => SlvntA = v);
            wrapper.Seek(28).AsSingle(() => SlvntB, v => SlvntB = v);
            wrapper.Seek(32).AsSingle(() => SlvntC, v => SlvntC = v);
            wrapper.Seek(36).AsSingle(() => SlvntD, v => SlvntD = v);
            wrapper.Seek(40).AsByte(() => ReadyExtIn, v => ReadyExtIn = v);
        }

        #endregion

        #region public properties

        public State State { get { return _state; } set { SetProperty(ref _state, value); } }

        public ErrorCode ErrorCode { get { return _errorCode; } set { SetProperty(ref _errorCode, value); } }

        public uint EvenStep { get { return _evenStep; } set { SetProperty(ref _evenStep, value); } }

        public float ElapseTime { get { return _elapseTime; } set { SetProperty(ref _elapseTime, value); } }

        /// <summary>
        /// Flow, Pressure and the four solvent setters assign the field and raise PropertyChanged
        /// directly instead of calling SetProperty like the other properties.
        /// </summary>
        public float Flow { get { return _flow; } set { _flow = value; RaisePropertyChanged(nameof(Flow)); } }

        public float Pressure { get { return _pressure; } set { _pressure = value; RaisePropertyChanged(nameof(Pressure)); } }

        public float SlvntA { get { return _slvntA; } set { _slvntA = value; RaisePropertyChanged(nameof(SlvntA)); } }

        public float SlvntB { get { return _slvntB; } set { _slvntB = value; RaisePropertyChanged(nameof(SlvntB)); } }

        public float SlvntC { get { return _slvntC; } set { _slvntC = value; RaisePropertyChanged(nameof(SlvntC)); } }

        public float SlvntD { get { return _slvntD; } set { _slvntD = value; RaisePropertyChanged(nameof(SlvntD)); } }

        public bool ReadyExtIn { get { return _readyExtIn; } set { SetProperty(ref _readyExtIn, value); } }

        #endregion

        #region .ctor

        public StatePacket(string id = "StatePacket")
        {
            _id = id;
        }

        #endregion
    }

    /// <summary>
    /// Reports a message type with an old and a new 16-bit value and an error code.
    /// </summary>
    class SelfMsgPacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;
        private MessageType _message;
        private short _oldValue;
        private short _newValue;
        private ErrorCode _errorCode;

        #region IPacket

        /// <summary>
        /// Measured once from a default SelfMsgPacket, as with the other packet types.
        /// </summary>
        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new SelfMsgPacket().Length());
        uint IPacket.Code => 590085u;
        long IPacket.MaxLength => MaxLength.Value;

        #endregion

        #region IComposite

        string IComposite.Id => _id;

        #endregion

        #region IBinarySerializable

        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            // The offsets leave gaps: Message is at byte 0 and byte 1 is unused, OldValue is at 2
            // and NewValue at 4, bytes 6–7 are unused, and ErrorCode is at 8.
            wrapper.Seek(0).AsByte(() => Message, v => Message = v);
            wrapper.Seek(2).AsUInt16(() => OldValue, v => OldValue = v);
            wrapper.Seek(4).AsUInt16(() => NewValue, v => NewValue = v);
            wrapper.Seek(8).AsUInt32(() => ErrorCode, v => ErrorCode = v);
        }

        #endregion

        #region public properties

        public MessageType Message { get { return _message; } set { SetProperty(ref _message, value); } }

        public short OldValue { get { return _oldValue; } set { SetProperty(ref _oldValue, value); } }

        public short NewValue { get { return _newValue; } set { SetProperty(ref _newValue, value); } }

        public ErrorCode ErrorCode { get { return _errorCode; } set { SetProperty(ref _errorCode, value); } }

        #endregion

        #region .ctor

        /// <summary>
        /// As with the other packets, the id defaults to the class name.
        /// </summary>
        public SelfMsgPacket(string id = "SelfMsgPacket")
        {
            _id = id;
        }

        #endregion

    }

    /// <summary>
    /// A diagnostic result made of a diagnosis number, a measured value and a pass flag.
    /// </summary>
    class DiagDataPacket : NotifyPropertyChanged, IPacket
    {
        private readonly string _id;
        private uint _diagnosis;
        private float _value;
        private bool _pass;

        #region IPacket

        private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new DiagDataPacket().Length());
        uint IPacket.Code => 590086u;
        long IPacket.MaxLength => MaxLength.Value;

        #endregion

        #region IComposite

        string IComposite.Id => _id;

        #endregion

        #region IBinarySerializable

        void IBinarySerializable.Serialize(Wrapper wrapper)
        {
            // Written end to end with no Seek: a 4-byte Diagnosis, then a 4-byte float Value, then
            // Pass.
            wrapper.AsUInt32(() => Diagnosis, v => Diagnosis = v);
            wrapper.AsSingle(() => Value, v => Value = v);
            wrapper.AsByte(() => Pass, v => Pass = v);
        }      

        #endregion

        #region public properties

        public uint Diagnosis { get { return _diagnosis; } set { SetProperty(ref _diagnosis, value); } }

        public float Value { get { return _value; } set { SetProperty(ref _value, value); } }

        /// <summary>
        /// Pass is a bool, but it travels as one byte through AsByte.
        /// </summary>
        public bool Pass { get { return _pass; } set { SetProperty(ref _pass, value); } }

        #endregion

        #region .ctor

        public DiagDataPacket(string id = "DiagDataPacket")
        {
            _id = id;
        }

        #endregion
    }
}
