/*
 * Presents an array of single-pump StatePacket objects as one state packet. Each reading is read
 * through GetValue and written through SetValue of PacketBase, which is given the source array.
 * When a source packet reports an ErrorCode change, the ErrorCode value is split into thirteen
 * boolean warning flags, one for each bit from 1 to 4096. Each flag raises its own
 * property-changed notification, so listeners can follow a single fault condition without decoding
 * the code themselves.
 */
using System.ComponentModel;
using Rennodex.VirtualChromatograph.Rennodex.Pump;
using Rennodex.VirtualChromatograph.Common.Attributes;

namespace Rennodex.VirtualChromatograph.Rennodex.MultiplePump
{
    internal class StatePacketI : PacketBase<StatePacket>
    {
        /// <summary>
        /// Runs the base handling first, then, only for ErrorCode changes, rebuilds every error
        /// flag from the value the ErrorCode getter returns; changes to any other source property
        /// leave the flags as they were.
        /// </summary>
        protected override void SourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.SourcePropertyChanged(sender, e);

            if (e.PropertyName == "ErrorCode")
            {
                ParseError(ErrorCode);
            }
        }

        #region StatesPacket

        public byte State
        {
            get { return this.GetValue(packet => packet.State); }
            set { this.SetValue((p, v) => p.State = v, value); }
        }

        /// <summary>
        /// A 16-bit code whose lowest thirteen bits are decoded by ParseError; the higher bits have
        /// no flag.
        /// </summary>
        public ushort ErrorCode
        {
            get { return this.GetValue(packet => packet.ErrorCode); }
            set { this.SetValue((p, v) => p.ErrorCode = v, value); }
        }

        /// <summary>
        /// Time, Pressure and Flow pass straight through to the StatePacket fields of the same
        /// name.
        /// </summary>
        public double Time
        {
            get { return this.GetValue(packet => packet.Time); }
            set { this.SetValue((p, v) => p.Time = v, value); }
        }

        public double Pressure
        {
            get { return this.GetValue(packet => packet.Pressure); }
            set { this.SetValue((p, v) => p.Pressure = v, value); }
        }

        public double Flow
        {
            get { return this.GetValue(packet => packet.Flow); }
            set { this.SetValue((p, v) => p.Flow = v, value); }
        }

        /// <summary>
        /// A through D are the only readings here tagged MeasuredParameter, each with its own
        /// alias; the other readings carry no attribute.
        /// </summary>
        [MeasuredParameter(Alias = "StatePacketA")]
        public byte A
        {
            get { return this.GetValue(packet => packet.A); }
            set { this.SetValue((p, v) => p.A = v, value); }
        }

        [MeasuredParameter(Alias = "StatePacketB")]
        public byte B
        {
            get { return this.GetValue(packet => packet.B); }
            set { this.SetValue((p, v) => p.B = v, value); }
        }

        [MeasuredParameter(Alias = "StatePacketC")]
        public byte C
        {
            get { return this.GetValue(packet => packet.C); }
            set { this.SetValue((p, v) => p.C = v, value); }
        }

        [MeasuredParameter(Alias = "StatePacketD")]
        public byte D
        {
            get { return this.GetValue(packet => packet.D); }
            set { this.SetValue((p, v) => p.D = v, value); }
        }

        public double UPressureSensor
        {
            get { return this.GetValue(packet => packet.UPressureSensor); }
            set { this.SetValue((p, v) => p.UPressureSensor = v, value); }
        }

        public double U_V_V
        {
            get { return this.GetValue(packet => packet.U_V_V); }
            set { this.SetValue((p, v) => p.U_V_V = v, value); }
        }

        public double U_XII_V
        {
            get { return this.GetValue(packet => packet.U_XII_V); }
            set { this.SetValue((p, v) => p.U_XII_V = v, value); }
        }

        public double U_XXIV_V
        {
            get { return this.GetValue(packet => packet.U_XXIV_V); }
            set { this.SetValue((p, v) => p.U_XXIV_V = v, value); }
        }

        #endregion

        #region Error flags

        /// <summary>
        /// Each flag has a name constant that is passed to the change notification, and it must
        /// equal the property name or bound listeners will not see the update.
        /// </summary>
        public const string ErrPressuresnsaPropertyName = "ErrPressuresnsa";
        private bool _errPressuresnsa;
        [WarningParameter]
        public bool ErrPressuresnsa
        {
            get
            {
                return _errPressuresnsa;
            }

            // Unlike the other flags, this setter assigns the field and raises PropertyChanged
            // directly instead of calling SetProperty, so it notifies on every assignment,
            // including each ParseError run where the bit is unchanged.
            set
            {
                _errPressuresnsa = value;
                RaisePropertyChanged(ErrPressuresnsaPropertyName);
            }
        }

        /// <summary>
        /// ErrMaxPressure through ErrDrvValveShortC share one shape: a backing field updated
        /// through SetProperty under the matching name constant.
        /// </summary>
        public const string ErrMaxPressurePropertyName = "ErrMaxPressure";

        private bool _errMaxPressure;

        [WarningParameter]
        public bool ErrMaxPressure
        {
            get
            {
                return _errMaxPressure;
            }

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
            get
            {
                return _errMinPressure;
            }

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
            get
            {
                return _errLeakInternal;
            }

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
            get
            {
                return _errLeakExternal;
            }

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
            get
            {
                return _errDrvSmI;
            }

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
            get
            {
                return _errDrvSmIi;
            }

            set
            {
                SetProperty(ref _errDrvSmIi, value, ErrDrvSm_IIPropertyName);
            }
        }

        /// <summary>
        /// Although they are not named as errors, NonSigOptions_I and NonSigOptions_II are tagged
        /// WarningParameter and are driven by bits 128 and 256 like the other flags.
        /// </summary>
        public const string NonSigOptions_IPropertyName = "NonSigOptions_I";

        private bool _nonSigOptionsI;

        [WarningParameter]
        public bool NonSigOptions_I
        {
            get
            {
                return _nonSigOptionsI;
            }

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
            get
            {
                return _nonSigOptionsIi;
            }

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
            get
            {
                return _errDrvValve;
            }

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
            get
            {
                return _errSysPwr;
            }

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
            get
            {
                return _errDrvSmPwr;
            }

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
            get
            {
                return _errDrvValveShortC;
            }

            set
            {
                SetProperty(ref _errDrvValveShortC, value, ErrDrvValveShortCPropertyName);
            }
        }

        /// <summary>
        /// Assigns all thirteen flags on every call, so a bit that clears in the code also turns
        /// its flag off. Example: error 0x0006 (binary 110) sets ErrMaxPressure (2) and
        /// ErrMinPressure (4) to true and every other flag to false, and error 0 clears them all.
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
            // 4096 is bit 12, the highest mapped bit, so values of 8192 and above set no flag.
            ErrDrvValveShortC = IsError(error, 4096);
        }

        /// <summary>
        /// Tests that every bit of flag is set in error, and since each caller passes a single
        /// power of two this is a plain bit test. Example: error 5 with flag 4 gives 5 &amp; 4 = 4,
        /// true; with flag 2 it gives 0, false.
        /// </summary>
        private bool IsError(ushort error, ushort flag)
        {
            return (error & flag) == flag;
        }

        #endregion

        #region uPumpA

        /// <summary>
        /// Name strings equal to the U_V_V, U_XII_V and U_XXIV_V property names; they are static
        /// fields, not constants like the error flag names.
        /// </summary>
        public static string U_V_VPropertyName = "U_V_V";
        /// <summary>
        /// Hands the array of per-pump state packets to PacketBase, which the accessors above read
        /// and write.
        /// </summary>
        public StatePacketI(StatePacket[] source) : base(source){}
        #endregion

        /// <summary>
        /// Same role as U_V_VPropertyName, for U_XII_V.
        /// </summary>
        public static string U_XII_VPropertyName = "U_XII_V";

        /// <summary>
        /// Same role again, for U_XXIV_V.
        /// </summary>
        public static string U_XXIV_VPropertyName = "U_XXIV_V";
    }
}
