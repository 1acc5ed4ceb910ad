/*
 * Decodes the pump's status packet, id 0x07, into measured properties and raises Updated once a
 * read is complete. Serialize reads or writes the fields in wire order. Setting ErrorCode during
 * that pass runs ParseError, which splits the 16-bit code into thirteen boolean warning
 * properties. Measured setters assign and notify on every set, while twelve of the thirteen
 * warning setters go through SetProperty. Subscribers to Updated therefore see every field of the
 * new packet already in place.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.Pump
{
    public class StatePacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        /// <summary>
        /// Identifier exposed only through the explicit IPacket.Id further down.
        /// </summary>
        private const byte Id = 0x07;

        private byte _state;

        private ushort _errorCode;

        private double _time;

        private double _pressure;

        private double _flow;

        private byte _a;

        private byte _b;

        private byte _c;

        private byte _d;

        private double _uPressureSensor;

        private double _uVV;

        private double _uXiiV;

        private double _uXxivV;

        /// <summary>
        /// The call order is the layout: State byte, ErrorCode, Time, Pressure, Flow, the four raw
        /// bytes A to D, sensor voltage, then the three scaled supply values.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte<byte>(() => State, b => State = b);
            // ErrorCode is assigned partway through a read, so ParseError raises flag
            // notifications while Time, Pressure and the later fields still hold the previous
            // packet's values. Handlers of those notifications cannot rely on the rest of the
            // packet being current.
            wrapper.AsUInt16(() => ErrorCode, obj => ErrorCode = obj);

            // Time is kept to hundredths in an unsigned 32-bit field: 12.34 goes out as 1234, and
            // 1234 reads back as 12.34. The field caps it at 42949672.95.
            wrapper.AsUInt32(() => (double)Time * 100.0, d => Time = d / 100.0);
            // Pressure travels as Single with no scaling.
            wrapper.AsSingle(() => (double)Pressure, d => Pressure = d);
            // Flow keeps three decimals in 16 bits: 0.5 travels as 500, capped at 65.535.
            wrapper.AsUInt16(() => (double)Flow * 1000.0, d => Flow = d / 1000.0);

            wrapper.AsByte<byte>(() => A, b => A = b);
            wrapper.AsByte<byte>(() => B, b => B = b);
            wrapper.AsByte<byte>(() => C, b => C = b);
            wrapper.AsByte<byte>(() => D, b => D = b);

            wrapper.AsSingle(() => UPressureSensor, d => UPressureSensor = d);
            // Each of the three supply readings keeps two decimals: 12.05 travels as 1205, capped
            // at 655.35.
            wrapper.AsUInt16(() => U_V_V * 100.0, d => U_V_V = d / 100.0);
            wrapper.AsUInt16(() => U_XII_V * 100.0, d => U_XII_V = d / 100.0);
            wrapper.AsUInt16(() => U_XXIV_V * 100.0, d => U_XXIV_V = d / 100.0);

            // Updated is raised only when reading, after the last field is assigned, so writing
            // the packet out never notifies subscribers.
            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated(this);
            }
        }

        /// <summary>
        /// Fired with the packet itself once a full read has finished; handlers run synchronously
        /// inside Serialize.
        /// </summary>
        public event Action<StatePacket> Updated;

        protected virtual void RaiseUpdated(StatePacket obj)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            Action<StatePacket> handler = this.Updated;
            if (handler != null) handler(obj);
        }

        /// <summary>
        /// The measured setters assign and call RaisePropertyChanged unconditionally, so each
        /// incoming packet notifies for every measured field even when its value is unchanged.
        /// </summary>
        [MeasuredParameter]
        public byte State
        {
            get { return _state; }
            set
            {
                _state = value;
                RaisePropertyChanged(nameof(State));
            }
        }

        [MeasuredParameter]
        public ushort ErrorCode
        {
            get { return _errorCode; }
            set
            {
                _errorCode = value;
                RaisePropertyChanged(nameof(ErrorCode));

                // Keeps the thirteen warning flags in step with the code on every assignment,
                // whether the value comes from a read or from a caller.
                ParseError(value);
            }
        }

        [MeasuredParameter]
        public double Time
        {
            get { return _time; }
            set
            {
                _time = value;
                RaisePropertyChanged(nameof(Time));
            }
        }

        [MeasuredParameter]
        public double Pressure
        {
            get { return _pressure; }
            set
            {
                _pressure = value;
                RaisePropertyChanged(nameof(Pressure));
            }
        }

        [MeasuredParameter]
        public double Flow
        {
            get { return _flow; }
            set
            {
                _flow = value;
                RaisePropertyChanged(nameof(Flow));
            }
        }

        [MeasuredParameter(Alias = "StatePacketA")]
        public byte A
        {
            get { return _a; }
            set
            {
                _a = value;
                RaisePropertyChanged(nameof(A));
            }
        }

        [MeasuredParameter(Alias = "StatePacketB")]
        public byte B
        {
            get { return _b; }
            set
            {
                _b = value;
                RaisePropertyChanged(nameof(B));
            }
        }

        [MeasuredParameter(Alias = "StatePacketC")]
        public byte C
        {
            get { return _c; }
            set
            {
                _c = value;
                RaisePropertyChanged(nameof(C));
            }
        }

        [MeasuredParameter(Alias = "StatePacketD")]
        public byte D
        {
            get { return _d; }
            set
            {
                _d = value;
                RaisePropertyChanged(nameof(D));
            }
        }

        [MeasuredParameter]
        public double UPressureSensor
        {
            get { return _uPressureSensor; }
            set
            {
                _uPressureSensor = value;
                RaisePropertyChanged(nameof(UPressureSensor));
            }
        }

        [MeasuredParameter]
        public double U_V_V
        {
            get { return _uVV; }
            set
            {
                _uVV = value;
                RaisePropertyChanged(U_V_VPropertyName);
            }
        }

        /// <summary>
        /// Static and not const, unlike the warning name constants, and declared after the property
        /// it names. As a static initializer it is set before any instance setter can run.
        /// </summary>
        public static string U_V_VPropertyName = nameof(U_V_V);

        [MeasuredParameter]
        public double U_XII_V
        {
            get { return _uXiiV; }
            set
            {
                _uXiiV = value;
                RaisePropertyChanged(U_XII_VPropertyName);
            }
        }

        public static string U_XII_VPropertyName = nameof(U_XII_V);

        [MeasuredParameter]
        public double U_XXIV_V
        {
            get { return _uXxivV; }
            set
            {
                _uXxivV = value;
                RaisePropertyChanged(U_XXIV_VPropertyName);
            }
        }

        public static string U_XXIV_VPropertyName = nameof(U_XXIV_V);

        /// <summary>
        /// Unlike the other packets' Id, this one carries no IgnoreParameter attribute.
        /// </summary>
        byte IPacket.Id => Id;

        /// <summary>
        /// Each flag is reassigned on every call, so a bit that is clear in a later code turns its
        /// flag back to false. For example, code 18 (16 + 2) sets ErrMaxPressure and
        /// ErrLeakExternal and clears the other eleven. Bits 8192, 16384 and 32768 map to no flag.
        /// </summary>
        private void ParseError(ushort error)
        {
            ErrPressuresnsa = IsError(error, 1);
            ErrMaxPressure = IsError(error, 2);
            ErrMinPressure = IsError(error, 4);
            ErrLeakInternal = IsError(error, 8);
            ErrLeakExternal = IsError(error, 16);
            ErrDrvSm_I = IsError(error, 32);
            ErrDrvSm_II = IsError(error, 64);
            NonSigOptions_I = IsError(error, 128);
            NonSigOptions_II = IsError(error, 256);
            ErrDrvValve = IsError(error, 512);
            ErrSysPwr = IsError(error, 1024);
            ErrDrvSmPwr = IsError(error, 2048);
            ErrDrvValveShortC = IsError(error, 4096);
        }

        /// <summary>
        /// True when every bit of flag is set in error. Each flag passed here has a single bit, so
        /// this is a plain bit test: 6 &amp; 4 equals 4, giving true.
        /// </summary>
        private bool IsError(ushort error, ushort flag)
        {
            return (error & flag) == flag;
        }

        /// <summary>
        /// The name constants are literals, so each must match its property name exactly for the
        /// notification to name the right property.
        /// </summary>
        public const string ErrPressuresnsaPropertyName = "ErrPressuresnsa";

        private bool _errPressuresnsa;

        /// <summary>
        /// This setter assigns and notifies directly on every set, while the other twelve flags use
        /// SetProperty.
        /// </summary>
        [WarningParameter]
        public bool ErrPressuresnsa
        {
            get { return _errPressuresnsa; }
            set
            {
                _errPressuresnsa = value;
                RaisePropertyChanged(ErrPressuresnsaPropertyName);
            }
        }
        public const string ErrMaxPressurePropertyName = "ErrMaxPressure";

        private bool _errMaxPressure;

        [WarningParameter]
        public bool ErrMaxPressure
        {
            get { return _errMaxPressure; }
            set
            {
                SetProperty(ref _errMaxPressure, value, ErrMaxPressurePropertyName);
            }
        }

        public const string ErrMinPressurePropertyName = "ErrMinPressure";

        private bool _errMinPressure;

        [WarningParameter]
        public bool ErrMinPressure
        {
            get { return _errMinPressure; }
            set
            {
                SetProperty(ref _errMinPressure, value, ErrMinPressurePropertyName);
            }
        }

        public const string ErrLeakInternalPropertyName = "ErrLeakInternal";

        private bool _errLeakInternal;

        [WarningParameter]
        public bool ErrLeakInternal
        {
            get { return _errLeakInternal; }
            set
            {
                SetProperty(ref _errLeakInternal, value, ErrLeakInternalPropertyName);
            }
        }

        public const string ErrLeakExternalPropertyName = "ErrLeakExternal";

        private bool _errLeakExternal;

        [WarningParameter]
        public bool ErrLeakExternal
        {
            get { return _errLeakExternal; }
            set
            {
                SetProperty(ref _errLeakExternal, value, ErrLeakExternalPropertyName);
            }
        }

        public const string ErrDrvSm_IPropertyName = "ErrDrvSm_I";

        private bool _errDrvSmI;

        [WarningParameter]
        public bool ErrDrvSm_I
        {
            get { return _errDrvSmI; }
            set
            {
                SetProperty(ref _errDrvSmI, value, ErrDrvSm_IPropertyName);
            }
        }

        public const string ErrDrvSm_IIPropertyName = "ErrDrvSm_II";

        private bool _errDrvSmIi;

        [WarningParameter]
        public bool ErrDrvSm_II
        {
            get { return _errDrvSmIi; }
            set
            {
                SetProperty(ref _errDrvSmIi, value, ErrDrvSm_IIPropertyName);
            }
        }

        public const string NonSigOptions_IPropertyName = "NonSigOptions_I";

        private bool _nonSigOptionsI;

        [WarningParameter]
        public bool NonSigOptions_I
        {
            get { return _nonSigOptionsI; }
            set
            {
                SetProperty(ref _nonSigOptionsI, value, NonSigOptions_IPropertyName);
            }
        }

        public const string NonSigOptions_IIPropertyName = "NonSigOptions_II";

        private bool _nonSigOptionsIi;

        [WarningParameter]
        public bool NonSigOptions_II
        {
            get { return _nonSigOptionsIi; }
            set
            {
                SetProperty(ref _nonSigOptionsIi, value, NonSigOptions_IIPropertyName);
            }
        }

        public const string ErrDrvValvePropertyName = "ErrDrvValve";

        private bool _errDrvValve;

        [WarningParameter]
        public bool ErrDrvValve
        {
            get { return _errDrvValve; }
            set
            {
                SetProperty(ref _errDrvValve, value, ErrDrvValvePropertyName);
            }
        }

        public const string ErrSysPwrPropertyName = "ErrSysPwr";

        private bool _errSysPwr;

        [WarningParameter]
        public bool ErrSysPwr
        {
            get { return _errSysPwr; }
            set
            {
                SetProperty(ref _errSysPwr, value, ErrSysPwrPropertyName);
            }
        }

        public const string ErrDrvSmPwrPropertyName = "ErrDrvSmPwr";

        private bool _errDrvSmPwr;

        [WarningParameter]
        public bool ErrDrvSmPwr
        {
            get { return _errDrvSmPwr; }
            set
            {
                SetProperty(ref _errDrvSmPwr, value, ErrDrvSmPwrPropertyName);
            }
        }

        public const string ErrDrvValveShortCPropertyName = "ErrDrvValveShortC";

        private bool _errDrvValveShortC;

        [WarningParameter]
        public bool ErrDrvValveShortC
        {
            get { return _errDrvValveShortC; }
            set
            {
                SetProperty(ref _errDrvValveShortC, value, ErrDrvValveShortCPropertyName);
            }
        }
    }
}
