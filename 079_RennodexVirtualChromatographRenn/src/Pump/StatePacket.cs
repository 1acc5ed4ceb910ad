/*
 * Decodes and encodes the pump's periodic status report under packet Id 0x07: run state, an error
 * bitmask, elapsed time, pressure, flow, four measured bytes A to D, UPressureSensor and three U_
 * readings. Serialize walks a Wrapper through these in a fixed order and, on a read, raises
 * Updated with the packet itself once every field is set. Setting ErrorCode also splits the mask
 * into thirteen boolean warning properties, so anything bound to them follows each new code. Core
 * setters assign and raise PropertyChanged directly, while most error flags go through
 * SetProperty.
 */
using System;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.Pump
{
    internal class StatePacket : NotifyPropertyChanged, IPacket
    {
        #region Constants

        private const byte Id = 0x07;

        /// <summary>
        /// Names passed by the U_ setters when they raise PropertyChanged. nameof keeps them in
        /// step with the property names if those are renamed.
        /// </summary>
        public static string U_V_VPropertyName = nameof(U_V_V);
        public static string U_XII_VPropertyName = nameof(U_XII_V);
        public static string U_XXIV_VPropertyName = nameof(U_XXIV_V);

        #endregion

        #region Private Fields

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

        #endregion

        #region IBinarySerializable Implementation

        /// <summary>
        /// Wire order is fixed: byte State, 16-bit ErrorCode, unsigned 32-bit Time in hundredths,
        /// single-precision Pressure, unsigned 16-bit Flow in thousandths, bytes A to D,
        /// single-precision UPressureSensor, then the three U_ readings as 16-bit hundredths.
        /// Reordering any call changes the format in both directions.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => State, b => State = b);
            // Assigning ErrorCode during a read immediately refreshes all thirteen error flags
            // through ParseError.
            wrapper.AsUInt16(() => ErrorCode, obj => ErrorCode = obj);
            // Same hundredths scaling as the other packets: a Time of 1.5 is written as 150.
            wrapper.AsUInt32(() => Time * 100, d => Time = d / 100);
            wrapper.AsSingle(() => Pressure, d => Pressure = d);
            // Flow travels as thousandths in 16 unsigned bits: a Flow of 0.5 is written as 500,
            // and the largest storable count, 65535, corresponds to 65.535.
            wrapper.AsUInt16(() => Flow * 1000, d => Flow = d / 1000);
            wrapper.AsByte(() => A, b => A = b);
            wrapper.AsByte(() => B, b => B = b);
            wrapper.AsByte(() => C, b => C = b);
            wrapper.AsByte(() => D, b => D = b);
            wrapper.AsSingle(() => UPressureSensor, d => UPressureSensor = d);
            // Each U_ reading is scaled by 100 into 16 unsigned bits: 12.0 is written as 1200, so
            // the range tops out at 655.35.
            wrapper.AsUInt16(() => U_V_V * 100, d => U_V_V = d / 100);
            wrapper.AsUInt16(() => U_XII_V * 100, d => U_XII_V = d / 100);
            wrapper.AsUInt16(() => U_XXIV_V * 100, d => U_XXIV_V = d / 100);

            // Raised last, so handlers receive a packet whose fields and error flags all come from
            // the same report.
            if (wrapper is ReaderWrapper)
                RaiseUpdated(this);
        }

        #endregion

        #region Events

        /// <summary>
        /// Passes the packet itself rather than EventArgs, so subscribers get the typed sender
        /// directly.
        /// </summary>
        public event Action<StatePacket> Updated;

        protected virtual void RaiseUpdated(StatePacket obj)
        {
            var handler = Updated;
            if (handler != null) handler(obj);
        }
        #endregion

        #region Public Properties

        public byte State
        {
            get { return _state; }
            set
            {
                // Assigns and notifies on every set, so bound views hear about every received
                // report even when the value repeats. The setters below follow the same pattern.
                _state = value;
                RaisePropertyChanged(nameof(State));
            }
        }

        public ushort ErrorCode
        {
            get { return _errorCode; }
            set
            {
                _errorCode = value;
                RaisePropertyChanged(nameof(ErrorCode));
                // Flags are recomputed after the ErrorCode change has been announced, and each
                // flag then raises its own notification.
                ParseError(value);
            }
        }

        public double Time
        {
            get { return _time; }
            set
            {
                _time = value;
                RaisePropertyChanged(nameof(Time));
            }
        }

        public double Pressure
        {
            get { return _pressure; }
            set
            {
                _pressure = value;
                RaisePropertyChanged(nameof(Pressure));
            }
        }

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

        public double UPressureSensor
        {
            get { return _uPressureSensor; }
            set
            {
                _uPressureSensor = value;
                RaisePropertyChanged(nameof(UPressureSensor));
            }
        }

        public double U_V_V
        {
            get { return _uVV; }
            set
            {
                _uVV = value;
                // Notifies under the static U_V_VPropertyName rather than a literal. The two U_
                // setters that follow do the same with their own name fields.
                RaisePropertyChanged(U_V_VPropertyName);
            }
        }

        public double U_XII_V
        {
            get { return _uXiiV; }
            set
            {
                _uXiiV = value;
                RaisePropertyChanged(U_XII_VPropertyName);
            }
        }

        public double U_XXIV_V
        {
            get { return _uXxivV; }
            set
            {
                _uXxivV = value;
                RaisePropertyChanged(U_XXIV_VPropertyName);
            }
        }

        #endregion

        #region IPacket Implementation

        byte IPacket.Id
        {
            // Explicit implementation, so the 0x07 Id is visible only through IPacket.
            get { return Id; }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Every flag is reassigned on each call, so bits cleared in a newer code turn their flags
        /// back off. For example, 0x0003 sets ErrPressuresnsa and ErrMaxPressure and clears the
        /// other eleven. Bits 0x2000 to 0x8000 map to no flag and are ignored.
        /// </summary>
        private void ParseError(ushort error)
        {
            ErrPressuresnsa = IsError(error, 0x01);
            ErrMaxPressure = IsError(error, 0x02);
            ErrMinPressure = IsError(error, 0x04);
            ErrLeakInternal = IsError(error, 0x08);
            ErrLeakExternal = IsError(error, 0x10);
            ErrDrvSm_I = IsError(error, 0x20);
            ErrDrvSm_II = IsError(error, 0x40);
            // Bits 0x80 and 0x100 feed the NonSigOptions flags, which are read from the same mask
            // and with the same test as the error bits.
            NonSigOptions_I = IsError(error, 0x80);
            NonSigOptions_II = IsError(error, 0x100);
            ErrDrvValve = IsError(error, 0x200);
            ErrSysPwr = IsError(error, 0x400);
            ErrDrvSmPwr = IsError(error, 0x800);
            ErrDrvValveShortC = IsError(error, 0x1000);
        }

        /// <summary>
        /// Returns true only when every bit of flag is set in error. With the single-bit masks used
        /// in ParseError, this means testing that one bit.
        /// </summary>
        private bool IsError(ushort error, ushort flag)
        {
            return (error & flag) == flag;
        }
        #endregion

        #region Error Properties

        /// <summary>
        /// Each error flag pairs a name constant, a backing bool and a WarningParameter-marked
        /// property. The constant is the name sent with that flag's change notification.
        /// </summary>
        public const string ErrPressuresnsaPropertyName = "ErrPressuresnsa";
        private bool _errPressuresnsa;
        [WarningParameter]
        public bool ErrPressuresnsa
        {
            get { return _errPressuresnsa; }
            // Assigns and notifies directly instead of through SetProperty, so it raises
            // PropertyChanged on every ParseError call, whether or not bit 0x01 changed.
            set { _errPressuresnsa = value; RaisePropertyChanged(ErrPressuresnsaPropertyName); }
        }

        public const string ErrMaxPressurePropertyName = "ErrMaxPressure";
        private bool _errMaxPressure;
        [WarningParameter]
        public bool ErrMaxPressure
        {
            get { return _errMaxPressure; }
            // This flag and every later one go through SetProperty with their own name constant.
            set { SetProperty(ref _errMaxPressure, value, ErrMaxPressurePropertyName); }
        }

        public const string ErrMinPressurePropertyName = "ErrMinPressure";
        private bool _errMinPressure;
        [WarningParameter]
        public bool ErrMinPressure
        {
            get { return _errMinPressure; }
            set { SetProperty(ref _errMinPressure, value, ErrMinPressurePropertyName); }
        }

        public const string ErrLeakInternalPropertyName = "ErrLeakInternal";
        private bool _errLeakInternal;
        [WarningParameter]
        public bool ErrLeakInternal
        {
            get { return _errLeakInternal; }
            set { SetProperty(ref _errLeakInternal, value, ErrLeakInternalPropertyName); }
        }

        public const string ErrLeakExternalPropertyName = "ErrLeakExternal";
        private bool _errLeakExternal;
        [WarningParameter]
        public bool ErrLeakExternal
        {
            get { return _errLeakExternal; }
            set { SetProperty(ref _errLeakExternal, value, ErrLeakExternalPropertyName); }
        }

        public const string ErrDrvSm_IPropertyName = "ErrDrvSm_I";
        private bool _errDrvSmI;
        [WarningParameter]
        public bool ErrDrvSm_I
        {
            get { return _errDrvSmI; }
            set { SetProperty(ref _errDrvSmI, value, ErrDrvSm_IPropertyName); }
        }

        public const string ErrDrvSm_IIPropertyName = "ErrDrvSm_II";
        private bool _errDrvSmIi;
        [WarningParameter]
        public bool ErrDrvSm_II
        {
            get { return _errDrvSmIi; }
            set { SetProperty(ref _errDrvSmIi, value, ErrDrvSm_IIPropertyName); }
        }

        public const string NonSigOptions_IPropertyName = "NonSigOptions_I";
        private bool _nonSigOptionsI;
        [WarningParameter]
        public bool NonSigOptions_I
        {
            get { return _nonSigOptionsI; }
            set { SetProperty(ref _nonSigOptionsI, value, NonSigOptions_IPropertyName); }
        }

        public const string NonSigOptions_IIPropertyName = "NonSigOptions_II";
        private bool _nonSigOptionsIi;
        [WarningParameter]
        public bool NonSigOptions_II
        {
            get { return _nonSigOptionsIi; }
            set { SetProperty(ref _nonSigOptionsIi, value, NonSigOptions_IIPropertyName); }
        }

        public const string ErrDrvValvePropertyName = "ErrDrvValve";
        private bool _errDrvValve;
        [WarningParameter]
        public bool ErrDrvValve
        {
            get { return _errDrvValve; }
            set { SetProperty(ref _errDrvValve, value, ErrDrvValvePropertyName); }
        }

        public const string ErrSysPwrPropertyName = "ErrSysPwr";
        private bool _errSysPwr;
        [WarningParameter]
        public bool ErrSysPwr
        {
            get { return _errSysPwr; }
            set { SetProperty(ref _errSysPwr, value, ErrSysPwrPropertyName); }
        }

        public const string ErrDrvSmPwrPropertyName = "ErrDrvSmPwr";
        private bool _errDrvSmPwr;
        [WarningParameter]
        public bool ErrDrvSmPwr
        {
            get { return _errDrvSmPwr; }
            set { SetProperty(ref _errDrvSmPwr, value, ErrDrvSmPwrPropertyName); }
        }

        public const string ErrDrvValveShortCPropertyName = "ErrDrvValveShortC";
        private bool _errDrvValveShortC;
        [WarningParameter]
        public bool ErrDrvValveShortC
        {
            get { return _errDrvValveShortC; }
            // Bit 0x1000 is the highest mask ParseError reads, so this is the last flag derived
            // from ErrorCode.
            set { SetProperty(ref _errDrvValveShortC, value, ErrDrvValveShortCPropertyName); }
        }

        #endregion

    }
}
