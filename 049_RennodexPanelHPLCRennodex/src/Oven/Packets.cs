/*
 * Models the oven's packets as bindable objects: StatePacket carries status, error code, analysis
 * time, two temperatures and two valve positions, two diagnostics packets share one byte layout,
 * and CommandPacket carries a single byte. Each class has a fixed Id and a Serialize method that
 * hands the Wrapper a getter and a setter for each property, so one method serves both directions
 * and the call order sets the field order. Setters raise change notifications through
 * NotifyPropertyChanged. StatePacket also spreads each new ErrorCode over eight separate warning
 * flags.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;
using Rennodex.Panel.HPLC.Rennodex.Properties;

namespace Rennodex.Panel.HPLC.Rennodex.Oven;

public class StatePacket : NotifyPropertyChanged, IPacket
{
    /// <inheritdoc />
    [IgnoreParameter]
    public byte Id { get { return _id; } }
    /// <summary>
    /// Fixed per class and read-only; the values 7, 8, 9 and 10 tell the four packet types in this
    /// file apart.
    /// </summary>
    private byte _id = 7;

    private InstrumentState _state;
    private ErrorCode _errorCode;
    private float _analysisTime;
    private float _temperatureRadiatorI;
    private float _temperatureRadiatorIi;
    private byte _valveIPosition;
    private byte _valveIiPosition;

    /// <summary>
    /// The order of these seven calls is the packet layout, so moving or inserting a call shifts
    /// every later field. Floats travel as integers in hundredths: the getter multiplies by 100 and
    /// the setter divides, so an AnalysisTime of 12.34 goes out as 1234, and 1234 coming in is set
    /// as 12.34.
    /// </summary>
    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => State, state => State = state);
        wrapper.AsByte(() => ErrorCode, code => ErrorCode = code);
        // The unsigned 32-bit field holds 0 to 4294967295 hundredths, so it has no room for a
        // negative time.
        wrapper.AsUInt32(() => AnalysisTime * 100f, anlTime => AnalysisTime = anlTime / 100f);
        // The temperatures are signed 16-bit hundredths: -5.25 becomes -525, and the field can
        // only hold -327.68 to 327.67.
        wrapper.AsInt16(() => TemperatureRadiatorI * 100f, temp => TemperatureRadiatorI = temp / 100f);
        wrapper.AsInt16(() => TemperatureRadiatorII * 100f, temperature => TemperatureRadiatorII = temperature / 100f);
        wrapper.AsByte(() => ValveIPosition, b => ValveIPosition = b);
        wrapper.AsByte(() => ValveIIPosition, b => ValveIIPosition = b);
    }

    /// <summary>
    /// Passed to AsByte, so the InstrumentState value must fit in a single byte.
    /// </summary>
    [MeasuredParameter]
    public InstrumentState State
    {
        get { return _state; }
        set { SetProperty(ref _state, value); }
    }

    [MeasuredParameter]
    public ErrorCode ErrorCode
    {
        get { return _errorCode; }
        set
        {
            // SetProperty's result gates the parse, so the flags are recomputed only when the code
            // differs from the stored one. Receiving the same code again leaves the flags and
            // their notifications alone.
            if (SetProperty(ref _errorCode, value))
            {
                ParseError(value);
            }
        }
    }

    /// <summary>
    /// Each of the eight flags reads one bit of the code: a code holding ERR_FAN and WARN_DOOROPEN
    /// sets those two true and the other six false. All eight flags are written on every call, and
    /// each flag setter raises its notification even when its value stays the same.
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
    /// Each flag has a name constant, which its own setter passes to RaisePropertyChanged.
    /// </summary>
    public const string ErrDiagPropertyName = nameof(ErrDiag);
    private bool _errDiag;

    [WarningParameter(Alias = nameof(ErrDiag))]
    public bool ErrDiag
    {
        get { return _errDiag; }
        set
        {
            // Unlike the SetProperty setters, this one stores and notifies on every write, changed
            // or not.
            _errDiag = value;
            RaisePropertyChanged(ErrDiagPropertyName);
        }
    }

    public const string ErrOverTempPropertyName = nameof(ErrOverTemp);
    private bool _errOverTemp;

    /// <summary>Warning: Overheating</summary>
    [WarningParameter(Alias = nameof(ErrOverTemp))]
    public bool ErrOverTemp
    {
        get { return _errOverTemp; }
        set
        {
            _errOverTemp = value;
            RaisePropertyChanged(ErrOverTempPropertyName);
        }
    }

    public const string ErrFanPropertyName = nameof(ErrFan);
    private bool _errFan;

    /// <summary>Warning: Fan failure</summary>
    [WarningParameter(Alias = nameof(ErrFan))]
    public bool ErrFan
    {
        get { return _errFan; }
        set
        {
            _errFan = value;
            RaisePropertyChanged(ErrFanPropertyName);
        }
    }

    public const string ErrPltPwrPropertyName = nameof(ErrPltPwr);
    private bool _errPltPwr;

    /// <summary>Warning: Peltier element power failure</summary>
    [WarningParameter(Alias = nameof(ErrPltPwr))]
    public bool ErrPltPwr
    {
        get { return _errPltPwr; }
        set
        {
            _errPltPwr = value;
            RaisePropertyChanged(ErrPltPwrPropertyName);
        }
    }

    public const string ErrLeakagePropertyName = nameof(ErrLeakage);
    private bool _errLeakage;

    [WarningParameter(Alias = nameof(ErrLeakage))]
    public bool ErrLeakage
    {
        get { return _errLeakage; }
        set
        {
            _errLeakage = value;
            RaisePropertyChanged(ErrLeakagePropertyName);
        }
    }

    public const string ErrHeaterPwrPropertyName = nameof(ErrHeaterPwr);
    private bool _errHeaterPwr;

    /// <summary>Warning: Heater power failure</summary>
    [WarningParameter(Alias = nameof(ErrHeaterPwr))]
    public bool ErrHeaterPwr
    {
        get { return _errHeaterPwr; }
        set
        {
            _errHeaterPwr = value;
            RaisePropertyChanged(ErrHeaterPwrPropertyName);
        }
    }

    public const string ErrSysPwrPropertyName = nameof(ErrSysPwr);
    private bool _errSysPwr;

    /// <summary>Warning: Device power failure</summary>
    [WarningParameter(Alias = nameof(ErrSysPwr))]
    public bool ErrSysPwr
    {
        get { return _errSysPwr; }
        set
        {
            _errSysPwr = value;
            RaisePropertyChanged(ErrSysPwrPropertyName);
        }
    }

    public const string WarnDoorOpenPropertyName = nameof(WarnDoorOpen);
    private bool _warnDoorOpen;

    /// <summary>Warning: Door is open</summary>
    [WarningParameter(Alias = nameof(WarnDoorOpen))]
    public bool WarnDoorOpen
    {
        get { return _warnDoorOpen; }
        set
        {
            _warnDoorOpen = value;
            RaisePropertyChanged(WarnDoorOpenPropertyName);
        }
    }

    /// <summary>
    /// Uses SetProperty, so listeners are told only when the value actually changes.
    /// </summary>
    [MeasuredParameter]
    public float AnalysisTime
    {
        get { return _analysisTime; }
        set { SetProperty(ref _analysisTime, value); }
    }

    [MeasuredParameter]
    public float TemperatureRadiatorI
    {
        get { return _temperatureRadiatorI; }
        set 
        {
            // Stores and notifies on every call of the setter, even when the value is unchanged.
            _temperatureRadiatorI = value;
            RaisePropertyChanged(nameof(TemperatureRadiatorI));
        }
    }

    [MeasuredParameter]
    public float TemperatureRadiatorII
    {
        get { return _temperatureRadiatorIi; }
        set 
        {
            _temperatureRadiatorIi = value;
            RaisePropertyChanged(nameof(TemperatureRadiatorII));
        }
    }

    [MeasuredParameter]
    public byte ValveIPosition
    {
        // The raw byte is kept as it is, with no scaling, unlike the temperatures.
        get { return _valveIPosition; }
        set 
        {
            _valveIPosition = value;
            RaisePropertyChanged(nameof(ValveIPosition));
        }
    }

    [MeasuredParameter]
    public byte ValveIIPosition
    {
        get { return _valveIiPosition; }
        set 
        {
            _valveIiPosition = value;
            RaisePropertyChanged(nameof(ValveIIPosition));
        }
    }
}

/// <summary>
/// Diagnostics packet with Id 8, holding eight single-byte fields.
/// </summary>
public class StartDiagnosticsPacket : NotifyPropertyChanged, IPacket
{
    /// <inheritdoc />
    [IgnoreParameter]
    public byte Id { get { return _id; } }
    private byte _id = 8;

    private byte _uPlusV;
    private byte _uPlusXII;
    private byte _common;
    private byte _heaterPower;
    private byte _peltierPower;
    private byte _fanTest;
    private byte _heaterTest;
    private byte _peltierTest;

    /// <summary>
    /// Common is declared third but serialized last, because the call order, not the declaration
    /// order, decides where a field sits.
    /// </summary>
    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => U_Plus_V, val => U_Plus_V = val);
        wrapper.AsByte(() => U_Plus_XII, b => U_Plus_XII = b);
        wrapper.AsByte(() => HeaterPower, b => HeaterPower = b);
        wrapper.AsByte(() => PeltierPower, b => PeltierPower = b);
        wrapper.AsByte(() => FanTest, b => FanTest = b);
        wrapper.AsByte(() => HeaterTest, b => HeaterTest = b);
        wrapper.AsByte(() => PeltierTest, b => PeltierTest = b);
        wrapper.AsByte(() => Common, val => Common = val);
    }

    [MeasuredParameter]
    public byte U_Plus_V
    {
        get { return _uPlusV; }
        set { SetProperty(ref _uPlusV, value); }
    }

    [MeasuredParameter]
    public byte U_Plus_XII
    {
        get { return _uPlusXII; }
        set { SetProperty(ref _uPlusXII, value); }
    }

    [MeasuredParameter]
    public byte HeaterPower
    {
        get { return _heaterPower; }
        set { SetProperty(ref _heaterPower, value); }
    }

    [MeasuredParameter]
    public byte PeltierPower
    {
        get { return _peltierPower; }
        set { SetProperty(ref _peltierPower, value); }
    }

    [MeasuredParameter]
    public byte FanTest
    {
        get { return _fanTest; }
        set { SetProperty(ref _fanTest, value); }
    }

    [MeasuredParameter]
    public byte HeaterTest
    {
        get { return _heaterTest; }
        set { SetProperty(ref _heaterTest, value); }
    }

    [MeasuredParameter]
    public byte PeltierTest
    {
        get { return _peltierTest; }
        set { SetProperty(ref _peltierTest, value); }
    }

    [MeasuredParameter]
    public byte Common
    {
        get { return _common; }
        set { SetProperty(ref _common, value); }
    }
}

/// <summary>
/// Same fields, order and byte widths as StartDiagnosticsPacket; only the Id differs.
/// </summary>
public class DiagnosticsPacket : NotifyPropertyChanged, IPacket
{
    /// <inheritdoc />
    [IgnoreParameter]
    public byte Id { get { return _id; } }
    private byte _id = 9;

    private byte _uPlusV;
    private byte _uPlusXII;
    private byte _common;
    private byte _heaterPower;
    private byte _peltierPower;
    private byte _fanTest;
    private byte _heaterTest;
    private byte _peltierTest;

    /// <summary>
    /// Eight single-byte calls with Common last, matching StartDiagnosticsPacket call for call.
    /// </summary>
    public void Serialize(Wrapper wrapper)
    {
        wrapper.AsByte(() => U_Plus_V, val => U_Plus_V = val);
        wrapper.AsByte(() => U_Plus_XII, b => U_Plus_XII = b);
        wrapper.AsByte(() => HeaterPower, b => HeaterPower = b);
        wrapper.AsByte(() => PeltierPower, b => PeltierPower = b);
        wrapper.AsByte(() => FanTest, b => FanTest = b);
        wrapper.AsByte(() => HeaterTest, b => HeaterTest = b);
        wrapper.AsByte(() => PeltierTest, b => PeltierTest = b);
        wrapper.AsByte(() => Common, val => Common = val);
    }

    [MeasuredParameter]
    public byte U_Plus_V
    {
        get { return _uPlusV; }
        set { SetProperty(ref _uPlusV, value); }
    }

    [MeasuredParameter]
    public byte U_Plus_XII
    {
        get { return _uPlusXII; }
        set { SetProperty(ref _uPlusXII, value); }
    }

    [MeasuredParameter]
    public byte HeaterPower
    {
        get { return _heaterPower; }
        set { SetProperty(ref _heaterPower, value); }
    }

    [MeasuredParameter]
    public byte PeltierPower
    {
        get { return _peltierPower; }
        set { SetProperty(ref _peltierPower, value); }
    }

    [MeasuredParameter]
    public byte FanTest
    {
        get { return _fanTest; }
        set { SetProperty(ref _fanTest, value); }
    }

    [MeasuredParameter]
    public byte HeaterTest
    {
        get { return _heaterTest; }
        set { SetProperty(ref _heaterTest, value); }
    }

    [MeasuredParameter]
    public byte PeltierTest
    {
        get { return _peltierTest; }
        set { SetProperty(ref _peltierTest, value); }
    }

    [MeasuredParameter]
    public byte Common
    {
        get { return _common; }
        set { SetProperty(ref _common, value); }
    }
}

/// <summary>
/// Id 10 packet whose only content is one Command byte.
/// </summary>
public class CommandPacket : NotifyPropertyChanged, IPacket
{
    /// <inheritdoc />
    [IgnoreParameter]
    public byte Id { get { return _id; } }
    private byte _id = 10;

    private byte _command;

    public void Serialize(Wrapper wrapper)
    {
        // The single call makes the layout one byte.
        wrapper.AsByte(() => Command, anlTime => Command = anlTime);
    }

    [MeasuredParameter]
    public byte Command
    {
        get { return _command; }
        // Notifies on every write, so setting the same command twice still raises the change
        // event.
        set
        {
            _command = value;
            RaisePropertyChanged(nameof(Command));
        }
    }
}
