/*
 * Reports the oven's live status: its instrument state, an error code, the analysis time, two
 * radiator temperatures and two valve positions. Assigning ErrorCode stores the code and then,
 * through ParseError, splits its flags into eight boolean warning properties. The warnings
 * therefore follow the last code that SetProperty accepted. When the wrapper applies the code byte
 * through the ErrorCode setter, that same split runs. Times and temperatures travel as integers in
 * hundredths.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.Oven
{
    internal class StatePacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        private readonly byte _id = 7;

        /// <summary>
        /// Конструктор
        /// </summary>
        public StatePacket()
        {
        }

        /// <summary>
        /// Идентификатор посылки
        /// </summary>
        [IgnoreParameter]
        public byte Id
        {
            // Always 7.
            get { return _id; }
        }

        /// <summary>
        /// The state is the first byte of the layout.
        /// </summary>
        private InstrumentState _state;
        /// <summary>
        /// Режим установлен
        /// </summary>
        public InstrumentState State
        {
            get { return _state; }
            set { SetProperty(ref _state, value, "State"); }
        }

        private ErrorCode _errorCode;
        /// <summary>
        /// Код ошибки
        /// </summary>
        public ErrorCode ErrorCode
        {
            get { return _errorCode; }
            set
            {
                // ParseError runs only when SetProperty returns true, and only then are the
                // warning flags recomputed. Assigning a warning property directly does not change
                // the stored code.
                if (SetProperty(ref _errorCode, value, "ErrorCode"))
                {
                    ParseError(value);
                }
            }
        }

        /// <summary>
        /// Rebuilds all eight warning flags from one code with HasFlag. Every flag is assigned on
        /// each call, so flags absent from the new code become false. For example, a code holding
        /// ERR_FAN and WARN_DOOROPEN sets ErrFan and WarnDoorOpen to true and the other six to
        /// false. HasFlag is true only when every bit of the named flag is set in the code.
        /// </summary>
        private void ParseError(ErrorCode code)
        {
            ErrDiag = code.HasFlag(ErrorCode.ERR_DIAG);
            ErrOverTemp = code.HasFlag(ErrorCode.ERR_OVERTEMP);
            ErrFan = code.HasFlag(ErrorCode.ERR_FAN);
            ErrLeakage = code.HasFlag(ErrorCode.ERR_LEAKAGE);
            ErrPltPwr = code.HasFlag(ErrorCode.ERR_PLTPWR);
            ErrHeaterPwr = code.HasFlag(ErrorCode.ERR_HEATPWR);
            ErrSysPwr = code.HasFlag(ErrorCode.ERR_SYSPWR);
            WarnDoorOpen = code.HasFlag(ErrorCode.WARN_DOOROPEN);
        }

        /// <summary>
        /// The constant serves both as the notification name and as the warning alias, so renaming
        /// it changes both together.
        /// </summary>
        public const string ErrDiagPropertyName = "ErrDiag";
        private bool _errDiag;
        /// <summary>
        /// Ошибка диагностики
        /// </summary>
        [WarningParameter(Alias = ErrDiagPropertyName)]
        public bool ErrDiag
        {
            get { return _errDiag; }
            // The value is stored and announced on every assignment, even a repeat of the same
            // value. Each run of ParseError therefore raises a notification for all eight
            // warnings.
            set
            {
                _errDiag = value;
                RaisePropertyChanged(ErrDiagPropertyName);
            }
        }

        public const string ErrOverTempPropertyName = "ErrOverTemp";
        private bool _errOverTemp;
        /// <summary>
        /// Перегрев! 
        /// </summary>
        [WarningParameter(Alias = ErrOverTempPropertyName)]
        public bool ErrOverTemp
        {
            get { return _errOverTemp; }
            set
            {
                _errOverTemp = value;
                RaisePropertyChanged(ErrOverTempPropertyName);
            }
        }

        public const string ErrFanPropertyName = "ErrFan";
        private bool _errFan;
        /// <summary>
        /// Неисправен вентилятор охлаждения!
        /// </summary>
        [WarningParameter(Alias = ErrFanPropertyName)]
        public bool ErrFan
        {
            get { return _errFan; }
            set
            {
                _errFan = value;
                RaisePropertyChanged(ErrFanPropertyName);
            }
        }

        public const string ErrPltPwrPropertyName = "ErrPltPwr";
        private bool _errPltPwr;
        /// <summary>
        /// Ошибка питания платы!
        /// </summary>
        [WarningParameter(Alias = ErrPltPwrPropertyName)]
        public bool ErrPltPwr
        {
            get { return _errPltPwr; }
            set
            {
                _errPltPwr = value;
                RaisePropertyChanged(ErrPltPwrPropertyName);
            }
        }

        public const string ErrLeakagePropertyName = "ErrLeakage";
        private bool _errLeakage;
        /// <summary>
        /// Утечка!
        /// </summary>
        [WarningParameter(Alias = ErrLeakagePropertyName)]
        public bool ErrLeakage
        {
            get { return _errLeakage; }
            set
            {
                _errLeakage = value;
                RaisePropertyChanged(ErrLeakagePropertyName);
            }
        }

        public const string ErrHeaterPwrPropertyName = "ErrHeaterPwr";
        private bool _errHeaterPwr;
        /// <summary>
        /// Ошибка питания нагревателей!
        /// </summary>
        [WarningParameter(Alias = ErrHeaterPwrPropertyName)]
        public bool ErrHeaterPwr
        {
            get { return _errHeaterPwr; }
            set
            {
                _errHeaterPwr = value;
                RaisePropertyChanged(ErrHeaterPwrPropertyName);
            }
        }

        public const string ErrSysPwrPropertyName = "ErrSysPwr";
        private bool _errSysPwr;
        /// <summary>
        /// Ошибка питания каналов управления нагревателями!
        /// </summary>
        [WarningParameter(Alias = ErrSysPwrPropertyName)]
        public bool ErrSysPwr
        {
            get { return _errSysPwr; }
            set
            {
                _errSysPwr = value;
                RaisePropertyChanged(ErrSysPwrPropertyName);
            }
        }

        public const string WarnDoorOpenPropertyName = "WarnDoorOpen";
        private bool _warnDoorOpen;
        /// <summary>
        /// Дверь открыта.
        /// </summary>
        [WarningParameter(Alias = WarnDoorOpenPropertyName)]
        public bool WarnDoorOpen
        {
            get { return _warnDoorOpen; }
            set
            {
                _warnDoorOpen = value;
                RaisePropertyChanged(WarnDoorOpenPropertyName);
            }
        }

        private float _analysisTime;
        /// <summary>
        /// Время анализа
        /// </summary>
        public float AnalysisTime
        {
            get { return _analysisTime; }
            set { SetProperty(ref _analysisTime, value, "AnalysisTime"); }
        }

        private float _temperatureRadiatorI;
        /// <summary>
        /// Температура радиатора I
        /// </summary>
        public float TemperatureRadiatorI
        {
            get { return _temperatureRadiatorI; }
            // Unlike AnalysisTime, the radiator temperatures and valve positions raise a change
            // notification on every assignment, including repeats of the same value.
            set
            {
                _temperatureRadiatorI = value;
                RaisePropertyChanged("TemperatureRadiatorI");
            }
        }

        private float _temperatureRadiatorIi;
        /// <summary>
        /// Температура радиатора II
        /// </summary>
        public float TemperatureRadiatorII
        {
            get { return _temperatureRadiatorIi; }
            set
            {
                _temperatureRadiatorIi = value;
                RaisePropertyChanged("TemperatureRadiatorII");
            }
        }

        private byte _valveIPosition;
        /// <summary>
        /// Положение клапана 1
        /// </summary>
        [MeasuredParameter]
        public byte ValveIPosition
        {
            get { return _valveIPosition; }
            set
            {
                _valveIPosition = value;
                RaisePropertyChanged("ValveIPosition");
            }
        }

        private byte _valveIiPosition;
        /// <summary>
        /// Положение клапана 2 
        /// </summary>
        [MeasuredParameter]
        public byte ValveIIPosition
        {
            get { return _valveIiPosition; }
            set
            {
                _valveIiPosition = value;
                RaisePropertyChanged("ValveIIPosition");
            }
        }

        public void Serialize(Wrapper wrapper)
        {
            // The state and the error code each go through the byte accessor, one byte apiece,
            // with the error code second.
            wrapper.AsByte(() => State, state => State = state);
            wrapper.AsByte(() => ErrorCode, code => ErrorCode = code);
            // Analysis time goes out as an unsigned 32-bit count of hundredths: 90.25 becomes
            // 9025, and 9025 reads back as 90.25.
            wrapper.AsUInt32(() => AnalysisTime * 100, anlTime => AnalysisTime = anlTime/100);
            wrapper.AsInt16(() => TemperatureRadiatorI * 100, temp => TemperatureRadiatorI = temp/100);
            wrapper.AsInt16(() => TemperatureRadiatorII * 100, temperature => TemperatureRadiatorII = temperature/100);
            // The two valve positions close the layout, after both temperatures.
            wrapper.AsByte(() => ValveIPosition, b => ValveIPosition = b);
            wrapper.AsByte(() => ValveIIPosition, b => ValveIIPosition = b);
        }
    }
}
