using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using System;

namespace Rennodex.VirtualChromatograph.Rennodex.TwinConductometricDetector
{
    class DeviceWrapper : NotifyPropertyChanged
    {
        /// <summary>
        /// The absolute gap at or above which WrongTemperatureI and WrongTemperatureII report true,
        /// in the same units as the temperature properties. For example, measured 37.4 against
        /// controlled 37.0 gives about 0.4 and no warning, while 37.5 gives exactly 0.5 and a
        /// warning.
        /// </summary>
        private const double TemperatureTolerance = 0.5;

        #region Properties

        /// <summary>
        /// The identity values are tagged as measured parameters. Like every int property here,
        /// they store any value given, with no range check.
        /// </summary>
        private int _deviceId;
        [MeasuredParameterAttribute(Alias = "DeviceId")]
        public int DeviceId
        {
            get
            {
                return _deviceId;
            }

            set
            {
                // SetProperty gets the field by ref and the name to announce. Its bool result is
                // read only by the two leak setters further down.
                SetProperty(ref _deviceId, value, nameof(DeviceId));
            }
        }

        private int _serial;
        [MeasuredParameterAttribute(Alias = "Serial")]
        public int Serial
        {
            get
            {
                return _serial;
            }

            set
            {
                SetProperty(ref _serial, value, nameof(Serial));
            }
        }

        private int _countCells;
        [MeasuredParameterAttribute(Alias = "CountCells")]
        public int CountCells
        {
            get
            {
                return _countCells;
            }

            set
            {
                SetProperty(ref _countCells, value, nameof(CountCells));
            }
        }

        private int _signalIFrequency;
        [ConfigParameterAttribute(Alias = "SignalIFrequency")]
        public int SignalIFrequency
        {
            get
            {
                return _signalIFrequency;
            }

            set
            {
                SetProperty(ref _signalIFrequency, value, nameof(SignalIFrequency));
            }
        }

        private int _signalIiFrequency;
        [ConfigParameterAttribute(Alias = "SignalIIFrequency")]
        public int SignalIIFrequency
        {
            get
            {
                return _signalIiFrequency;
            }

            set
            {
                SetProperty(ref _signalIiFrequency, value, nameof(SignalIIFrequency));
            }
        }

        private int _signalOffsetI;
        [ConfigParameterAttribute(Alias = "SignalOffsetI")]
        public int SignalOffsetI
        {
            get
            {
                return _signalOffsetI;
            }

            set
            {
                SetProperty(ref _signalOffsetI, value, nameof(SignalOffsetI));
            }
        }

        private int _signalOffsetII;
        [ConfigParameterAttribute(Alias = "SignalOffsetII")]
        public int SignalOffsetII
        {
            get
            {
                return _signalOffsetII;
            }

            set
            {
                SetProperty(ref _signalOffsetII, value, nameof(SignalOffsetII));
            }
        }

        private int _timeConstI;
        [ConfigParameterAttribute(Alias = "TimeConstI")]
        public int TimeConstI
        {
            get
            {
                return _timeConstI;
            }

            set
            {
                SetProperty(ref _timeConstI, value, nameof(TimeConstI));
            }
        }

        private int _timeConstII;
        [ConfigParameterAttribute(Alias = "TimeConstII")]
        public int TimeConstII
        {
            get
            {
                return _timeConstII;
            }

            set
            {
                SetProperty(ref _timeConstII, value, nameof(TimeConstII));
            }
        }

        private int _inversionI;
        [ConfigParameterAttribute(Alias = "InversionI")]
        public int InversionI
        {
            get
            {
                return _inversionI;
            }

            set
            {
                SetProperty(ref _inversionI, value, nameof(InversionI));
            }
        }

        private int _inversionII;
        [ConfigParameterAttribute(Alias = "InversionII")]
        public int InversionII
        {
            get
            {
                return _inversionII;
            }

            set
            {
                SetProperty(ref _inversionII, value, nameof(InversionII));
            }
        }

        /// <summary>
        /// Mode parameters, a third tag alongside measured and config. Here each alias equals its
        /// property name, so a lookup by alias and a lookup by name find the same member.
        /// </summary>
        private int _rangeI;
        [ModeParameterAttribute(Alias = "RangeI")]
        public int RangeI
        {
            get
            {
                return _rangeI;
            }

            set
            {
                SetProperty(ref _rangeI, value, nameof(RangeI));
            }
        }

        private int _rangeIi;
        [ModeParameterAttribute(Alias = "RangeII")]
        public int RangeII
        {
            get
            {
                return _rangeIi;
            }

            set
            {
                SetProperty(ref _rangeIi, value, nameof(RangeII));
            }
        }

        private int _temperatureI;
        [ModeParameterAttribute(Alias = "TemperatureI")]
        public int TemperatureI
        {
            get
            {
                return _temperatureI;
            }

            set
            {
                SetProperty(ref _temperatureI, value, nameof(TemperatureI));
            }
        }

        private int _temperatureII;
        [ModeParameterAttribute(Alias = "TemperatureII")]
        public int TemperatureII
        {
            get
            {
                return _temperatureII;
            }

            set
            {
                SetProperty(ref _temperatureII, value, nameof(TemperatureII));
            }
        }

        /// <summary>
        /// Autozero and autozero-at-start are separate per-cell mode values. Setting one never
        /// changes the other.
        /// </summary>
        private int _autozeroI;
        [ModeParameterAttribute(Alias = "AutozeroI")]
        public int AutozeroI
        {
            get
            {
                return _autozeroI;
            }

            set
            {
                SetProperty(ref _autozeroI, value, nameof(AutozeroI));
            }
        }

        private int _autozeroIi;
        [ModeParameterAttribute(Alias = "AutozeroII")]
        public int AutozeroII
        {
            get
            {
                return _autozeroIi;
            }

            set
            {
                SetProperty(ref _autozeroIi, value, nameof(AutozeroII));
            }
        }

        private int _autozeroAtStartI;
        [ModeParameterAttribute(Alias = "AutozeroAtStartI")]
        public int AutozeroAtStartI
        {
            get
            {
                return _autozeroAtStartI;
            }

            set
            {
                SetProperty(ref _autozeroAtStartI, value, nameof(AutozeroAtStartI));
            }
        }

        private int _autozeroAtStartIi;
        [ModeParameterAttribute(Alias = "AutozeroAtStartII")]
        public int AutozeroAtStartII
        {
            get
            {
                return _autozeroAtStartIi;
            }

            set
            {
                // From here on, several setters assign the field and call RaisePropertyChanged
                // directly instead of SetProperty. A notification goes out on every set, even when
                // the new value equals the old one.
                _autozeroAtStartIi = value;
                RaisePropertyChanged(nameof(AutozeroAtStartII));
            }
        }

        /// <summary>
        /// Per-cell state, tagged as measured. Any int is accepted.
        /// </summary>
        private int _stateI;
        [MeasuredParameterAttribute(Alias = "StateI")]
        public int StateI
        {
            get
            {
                return _stateI;
            }

            set
            {
                _stateI = value;
                RaisePropertyChanged(nameof(StateI));
            }
        }

        private int _stateIi;
        [MeasuredParameterAttribute(Alias = "StateII")]
        public int StateII
        {
            get
            {
                return _stateIi;
            }

            set
            {
                _stateIi = value;
                RaisePropertyChanged(nameof(StateII));
            }
        }

        /// <summary>
        /// Analysis times and signals are doubles, and every write notifies, repeated values
        /// included.
        /// </summary>
        private double _analysisTimeI;
        [MeasuredParameterAttribute(Alias = "AnalysisTimeI")]
        public double AnalysisTimeI
        {
            get
            {
                return _analysisTimeI;
            }

            set
            {
                _analysisTimeI = value;
                RaisePropertyChanged(nameof(AnalysisTimeI));
            }
        }

        private double _analysisTimeIi;
        [MeasuredParameterAttribute(Alias = "AnalysisTimeII")]
        public double AnalysisTimeII
        {
            get
            {
                return _analysisTimeIi;
            }

            set
            {
                _analysisTimeIi = value;
                RaisePropertyChanged(nameof(AnalysisTimeII));
            }
        }

        private double _signalI;
        [MeasuredParameterAttribute(Alias = "SignalI")]
        public double SignalI
        {
            get
            {
                return _signalI;
            }

            set
            {
                _signalI = value;
                RaisePropertyChanged(nameof(SignalI));
            }
        }

        private double _signalIi;
        [MeasuredParameterAttribute(Alias = "SignalII")]
        public double SignalII
        {
            get
            {
                return _signalIi;
            }

            set
            {
                _signalIi = value;
                RaisePropertyChanged(nameof(SignalII));
            }
        }

        private double _measuredTemperatureI;
        [MeasuredParameterAttribute(Alias = "MeasuredTemperatureI")]
        public double MeasuredTemperatureI
        {
            get
            {
                return _measuredTemperatureI;
            }

            set
            {
                _measuredTemperatureI = value;
                // WrongTemperatureI is notified as well because it has no field and is computed
                // from this value. Without the second name, a bound view would keep showing the
                // old warning.
                RaisePropertyChanged(nameof(MeasuredTemperatureI), nameof(WrongTemperatureI));
            }
        }

        private double _controlledTemperatureI;
        /// <summary>
        /// The setpoint carries the measured reading's alias. As a result, the measured value, this
        /// target and the warning below all share the alias MeasuredTemperatureI.
        /// </summary>
        [TargetParameterAttribute(Alias = "MeasuredTemperatureI")]
        public double ControlledTemperatureI
        {
            get
            {
                return _controlledTemperatureI;
            }

            set
            {
                // WrongTemperatureI is passed as a second name for the same reason as in the
                // measured setter: moving the setpoint can flip the warning.
                SetProperty(ref _controlledTemperatureI, value, nameof(ControlledTemperatureI), nameof(WrongTemperatureI));
            }
        }

        [WarningParameterAttribute(Alias = "MeasuredTemperatureI")]
        public bool WrongTemperatureI
        {
            get
            {
                // The boundary is inclusive, so a difference of exactly 0.5 in either direction
                // counts as wrong. Both values start at 0, so the warning is false until one of
                // them is set.
                return Math.Abs(MeasuredTemperatureI - ControlledTemperatureI) >= TemperatureTolerance;
            }
        }

        private double _measuredTemperatureIi;
        [MeasuredParameterAttribute(Alias = "MeasuredTemperatureII")]
        public double MeasuredTemperatureII
        {
            get
            {
                return _measuredTemperatureIi;
            }

            set
            {
                _measuredTemperatureIi = value;
                // This follows the same pairing as cell I: the cell II warning is derived from
                // this value and has to be announced with it.
                RaisePropertyChanged(nameof(MeasuredTemperatureII), nameof(WrongTemperatureII));
            }
        }

        private double _controlledTemperatureII;
        [TargetParameterAttribute(Alias = "MeasuredTemperatureII")]
        public double ControlledTemperatureII
        {
            get
            {
                return _controlledTemperatureII;
            }

            set
            {
                // A change of the cell II setpoint can flip WrongTemperatureII, so that name is
                // notified too.
                SetProperty(ref _controlledTemperatureII, value, nameof(ControlledTemperatureII), nameof(WrongTemperatureII));
            }
        }

        [WarningParameterAttribute(Alias = "MeasuredTemperatureII")]
        public bool WrongTemperatureII
        {
            get
            {
                return Math.Abs(MeasuredTemperatureII - ControlledTemperatureII) >= TemperatureTolerance;
            }
        }

        private int _pump;
        [ConfigParameterAttribute(Alias = "Pump")]
        public int Pump
        {
            get
            {
                return _pump;
            }

            set
            {
                SetProperty(ref _pump, value, nameof(Pump));
            }
        }

        /// <summary>
        /// ProcessErrors never reads LeakEnable. The leak warnings follow the error code alone,
        /// whatever this value holds.
        /// </summary>
        private int _leakEnable;
        [ConfigParameterAttribute(Alias = "LeakEnable")]
        public int LeakEnable
        {
            get
            {
                return _leakEnable;
            }

            set
            {
                SetProperty(ref _leakEnable, value, nameof(LeakEnable));
            }
        }

        /// <summary>
        /// EnableCells is stored on its own. This class does not compare it with CountCells or
        /// NoCellsError.
        /// </summary>
        private int _enableCells;
        [ConfigParameterAttribute(Alias = "EnableCells")]
        public int EnableCells
        {
            get
            {
                return _enableCells;
            }

            set
            {
                SetProperty(ref _enableCells, value, nameof(EnableCells));
            }
        }

        /// <summary>
        /// Diagnostic values are bytes (0 to 255). Each measured diagnostic has a config property
        /// further down with the same alias.
        /// </summary>
        private byte _diagnosticsUPlusV;
        [MeasuredParameterAttribute(Alias = "Diagnostics_U_Plus_V")]
        public byte Diagnostics_U_Plus_V
        {
            get
            {
                return _diagnosticsUPlusV;
            }

            set
            {
                SetProperty(ref _diagnosticsUPlusV, value, nameof(Diagnostics_U_Plus_V));
            }
        }

        private byte _diagnosticsUPlusXii;
        [MeasuredParameterAttribute(Alias = "Diagnostics_U_Plus_XII")]
        public byte Diagnostics_U_Plus_XII
        {
            get
            {
                return _diagnosticsUPlusXii;
            }

            set
            {
                SetProperty(ref _diagnosticsUPlusXii, value, nameof(Diagnostics_U_Plus_XII));
            }
        }

        /// <summary>
        /// The property name Diagnostics_U_MinusXII differs from its alias Diagnostics_U_Minus_XII.
        /// Code that searches by property name must use the first form, and code that uses the
        /// alias must use the second.
        /// </summary>
        private byte _diagnosticsUMinusXii;
        [MeasuredParameterAttribute(Alias = "Diagnostics_U_Minus_XII")]
        public byte Diagnostics_U_MinusXII
        {
            get
            {
                return _diagnosticsUMinusXii;
            }

            set
            {
                SetProperty(ref _diagnosticsUMinusXii, value, nameof(Diagnostics_U_MinusXII));
            }
        }

        private byte _diagnosticsHeaterPower;
        [MeasuredParameterAttribute(Alias = "DiagnosticsHeaterPower")]
        public byte DiagnosticsHeaterPower
        {
            get
            {
                return _diagnosticsHeaterPower;
            }

            set
            {
                SetProperty(ref _diagnosticsHeaterPower, value, nameof(DiagnosticsHeaterPower));
            }
        }

        private byte _diagnosticsHeater1;
        /// <summary>
        /// The alias uses a Roman numeral (Diagnostics_HeaterI) where the property name uses a
        /// digit (Diagnostics_Heater1). The same holds for heater 2.
        /// </summary>
        [MeasuredParameterAttribute(Alias = "Diagnostics_HeaterI")]
        public byte Diagnostics_Heater1
        {
            get
            {
                return _diagnosticsHeater1;
            }

            set
            {
                SetProperty(ref _diagnosticsHeater1, value, nameof(Diagnostics_Heater1));
            }
        }

        private byte _diagnosticsHeater2;
        [MeasuredParameterAttribute(Alias = "Diagnostics_HeaterII")]
        public byte Diagnostics_Heater2
        {
            get
            {
                return _diagnosticsHeater2;
            }

            set
            {
                SetProperty(ref _diagnosticsHeater2, value, nameof(Diagnostics_Heater2));
            }
        }

        /// <summary>
        /// DiagnosticsCommon is an int, unlike the byte-sized diagnostics above it.
        /// </summary>
        private int _diagnosticsCommon;
        [MeasuredParameterAttribute(Alias = "DiagnosticsCommon")]
        public int DiagnosticsCommon
        {
            get
            {
                return _diagnosticsCommon;
            }

            set
            {
                SetProperty(ref _diagnosticsCommon, value, nameof(DiagnosticsCommon));
            }
        }

        private ErrorCode _diagnosticsErrorCode;
        [MeasuredParameterAttribute(Alias = "DiagnosticsErrorCode")]
        public ErrorCode DiagnosticsErrorCode
        {
            get
            {
                return _diagnosticsErrorCode;
            }

            set
            {
                // The code is stored before ProcessErrors runs, so handlers of the warning
                // notifications and of LeakDetected already see the new DiagnosticsErrorCode.
                // ProcessErrors runs on every set, whatever SetProperty returns, so all eight
                // warnings are derived again each time.
                SetProperty(ref _diagnosticsErrorCode, value, nameof(DiagnosticsErrorCode));
                ProcessErrors(value);
            }
        }

        private void ProcessErrors(ErrorCode errorCode)
        {
            DiagnosticError = errorCode.HasFlag(ErrorCode.Diagnostic);
            LeakCellIError = errorCode.HasFlag(ErrorCode.LeakCell1);
            LeakCellIIError = errorCode.HasFlag(ErrorCode.LeakCell2);
            NoCellsError = errorCode.HasFlag(ErrorCode.NoCells);
            OverheatCellIError = errorCode.HasFlag(ErrorCode.OverheatCell1);
            OverheatCellIIError = errorCode.HasFlag(ErrorCode.OverheatCell2);
            RangeCellIError = errorCode.HasFlag(ErrorCode.RangeCell1);
            RangeCellIIError = errorCode.HasFlag(ErrorCode.RangeCell2);
        }

        /// <summary>
        /// These public constants let other code match the warning notifications without repeating
        /// a literal. Each one equals its property's name.
        /// </summary>
        public const string DiagnosticErrorPropertyName = "DiagnosticError";

        private bool _diagnosticError;
        [WarningParameterAttribute(Alias = "DiagnosticError")]
        public bool DiagnosticError
        {
            get
            {
                return _diagnosticError;
            }

            set
            {
                SetProperty(ref _diagnosticError, value, DiagnosticErrorPropertyName);
            }
        }

        public const string OverheatCellIErrorPropertyName = "OverheatCellIError";

        private bool _overheatCellIError;
        [WarningParameterAttribute(Alias = "OverheatCellIError")]
        public bool OverheatCellIError
        {
            get
            {
                return _overheatCellIError;
            }

            set
            {
                SetProperty(ref _overheatCellIError, value, OverheatCellIErrorPropertyName);
            }
        }

        public const string OverheatCellIIErrorPropertyName = "OverheatCellIIError";

        private bool _overheatCellIiError;
        [WarningParameterAttribute(Alias = "OverheatCellIIError")]
        public bool OverheatCellIIError
        {
            get
            {
                return _overheatCellIiError;
            }

            set
            {
                SetProperty(ref _overheatCellIiError, value, OverheatCellIIErrorPropertyName);
            }
        }

        public const string RangeCellIErrorPropertyName = "RangeCellIError";

        private bool _rangeCellIError;
        [WarningParameterAttribute(Alias = "RangeCellIError")]
        public bool RangeCellIError
        {
            get
            {
                return _rangeCellIError;
            }

            set
            {
                SetProperty(ref _rangeCellIError, value, RangeCellIErrorPropertyName);
            }
        }

        public const string RangeCellIIErrorPropertyName = "RangeCellIIError";

        private bool _rangeCellIiError;
        [WarningParameterAttribute(Alias = "RangeCellIIError")]
        public bool RangeCellIIError
        {
            get
            {
                return _rangeCellIiError;
            }

            set
            {
                SetProperty(ref _rangeCellIiError, value, RangeCellIIErrorPropertyName);
            }
        }

        public const string LeakCellIErrorPropertyName = "LeakCellIError";

        private bool _leakCellIError;
        [WarningParameterAttribute(Alias = "LeakCellIError")]
        public bool LeakCellIError
        {
            get
            {
                return _leakCellIError;
            }

            set
            {
                var isChanged = SetProperty(ref _leakCellIError, value, LeakCellIErrorPropertyName);
                if (isChanged && value)
                {
                    LeakDetected?.Invoke();
                }
            }
        }

        public const string LeakCellIIErrorPropertyName = "LeakCellIIError";

        private bool _leakCellIiError;
        [WarningParameterAttribute(Alias = "LeakCellIIError")]
        public bool LeakCellIIError
        {
            get
            {
                return _leakCellIiError;
            }

            set
            {
                var isChanged = SetProperty(ref _leakCellIiError, value, LeakCellIIErrorPropertyName);
                if (isChanged && value)
                {
                    LeakDetected?.Invoke();
                }
            }
        }

        public const string NoCellsErrorPropertyName = "NoCellsError";

        private bool _noCellsError;
        [WarningParameterAttribute(Alias = "NoCellsError")]
        public bool NoCellsError
        {
            get
            {
                return _noCellsError;
            }

            set
            {
                SetProperty(ref _noCellsError, value, NoCellsErrorPropertyName);
            }
        }

        /// <summary>
        /// Either leak setter raises this event with no arguments. A handler can tell which cell
        /// leaked only by reading LeakCellIError and LeakCellIIError.
        /// </summary>
        public event Action LeakDetected;

        /// <summary>
        /// The diagnostic config values start at 1 instead of the byte default 0. Each shares its
        /// alias with the measured diagnostic of the same name but is tagged as a config parameter.
        /// </summary>
        private byte _DiagnosticsConfigUPlusV = 1;
        [ConfigParameterAttribute(Alias = "Diagnostics_U_Plus_V")]
        public byte DiagnosticsConfig_U_Plus_V
        {
            get
            {
                return _DiagnosticsConfigUPlusV;
            }

            set
            {
                SetProperty(ref _DiagnosticsConfigUPlusV, value, nameof(DiagnosticsConfig_U_Plus_V));
            }
        }

        private byte _diagnosticsConfigUPlusXii = 1;
        [ConfigParameterAttribute(Alias = "Diagnostics_U_Plus_XII")]
        public byte DiagnosticsConfig_U_Plus_XII
        {
            get
            {
                return _diagnosticsConfigUPlusXii;
            }

            set
            {
                SetProperty(ref _diagnosticsConfigUPlusXii, value, nameof(DiagnosticsConfig_U_Plus_XII));
            }
        }

        private byte _diagnosticsConfigUMinusXii = 1;
        [ConfigParameterAttribute(Alias = "Diagnostics_U_Minus_XII")]
        public byte DiagnosticsConfig_U_MinusXII
        {
            get
            {
                return _diagnosticsConfigUMinusXii;
            }

            set
            {
                SetProperty(ref _diagnosticsConfigUMinusXii, value, nameof(DiagnosticsConfig_U_MinusXII));
            }
        }

        private byte _diagnosticsConfigHeaterPower = 1;
        [ConfigParameterAttribute(Alias = "DiagnosticsHeaterPower")]
        public byte DiagnosticsConfigHeaterPower
        {
            get
            {
                return _diagnosticsConfigHeaterPower;
            }

            set
            {
                SetProperty(ref _diagnosticsConfigHeaterPower, value, nameof(DiagnosticsConfigHeaterPower));
            }
        }

        private byte _DiagnosticsConfigHeater1 = 1;
        [ConfigParameterAttribute(Alias = "Diagnostics_HeaterI")]
        public byte DiagnosticsConfig_Heater1
        {
            get
            {
                return _DiagnosticsConfigHeater1;
            }

            set
            {
                SetProperty(ref _DiagnosticsConfigHeater1, value, nameof(DiagnosticsConfig_Heater1));
            }
        }

        private byte _DiagnosticsConfigHeater2 = 1;
        [ConfigParameterAttribute(Alias = "Diagnostics_HeaterII")]
        public byte DiagnosticsConfig_Heater2
        {
            get
            {
                return _DiagnosticsConfigHeater2;
            }

            set
            {
                SetProperty(ref _DiagnosticsConfigHeater2, value, nameof(DiagnosticsConfig_Heater2));
            }
        }


        #endregion

    }
}
