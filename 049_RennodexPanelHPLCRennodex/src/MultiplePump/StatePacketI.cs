/*
 * Wraps an array of pump-level StatePacket instances and presents their state, time, pressure,
 * flow, U values and four aliased bytes as measured parameters read and written through
 * PacketBase. It also turns the 16-bit ErrorCode into thirteen boolean warning properties. When
 * the source raises a change named ErrorCode, SourcePropertyChanged calls ParseError, which tests
 * one bit per flag through IsError and assigns each warning property. The warning flags live in
 * this class's own fields, not in the source packets.
 */
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Pump;

namespace Rennodex.Panel.HPLC.Rennodex.MultiplePump;

public class StatePacketI : PacketBase<StatePacket>
{
    /// <summary>
    /// These are static, assignable name strings for U_V_V, U_XII_V and U_XXIV_V, taken with nameof
    /// so they follow renames, unlike the const string names declared further down.
    /// </summary>
    public static string U_V_VPropertyName = nameof(U_V_V);
    public static string U_XII_VPropertyName = nameof(U_XII_V);
    public static string U_XXIV_VPropertyName = nameof(U_XXIV_V);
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
    /// The <see cref="ErrPressuresnsa" /> property's name.
    /// </summary>
    public const string ErrPressuresnsaPropertyName = "ErrPressuresnsa";

    private bool _errPressuresnsa;
    /// <summary>
    /// The <see cref="ErrMaxPressure" /> property's name.
    /// </summary>
    public const string ErrMaxPressurePropertyName = "ErrMaxPressure";

    private bool _errMaxPressure;
    /// <summary>
    /// The <see cref="ErrMinPressure" /> property's name.
    /// </summary>
    public const string ErrMinPressurePropertyName = "ErrMinPressure";

    private bool _errMinPressure;
    /// <summary>
    /// The <see cref="ErrLeakInternal" /> property's name.
    /// </summary>
    public const string ErrLeakInternalPropertyName = "ErrLeakInternal";

    private bool _errLeakInternal;
    /// <summary>
    /// The <see cref="ErrLeakExternal" /> property's name.
    /// </summary>
    public const string ErrLeakExternalPropertyName = "ErrLeakExternal";

    private bool _errLeakExternal;
    /// <summary>
    /// The <see cref="ErrDrvSm_I" /> property's name.
    /// </summary>
    public const string ErrDrvSm_IPropertyName = "ErrDrvSm_I";

    private bool _errDrvSmI;
    /// <summary>
    /// The <see cref="ErrDrvSm_II" /> property's name.
    /// </summary>
    public const string ErrDrvSm_IIPropertyName = "ErrDrvSm_II";

    private bool _errDrvSmIi;
    /// <summary>
    /// The <see cref="NonSigOptions_I" /> property's name.
    /// </summary>
    public const string NonSigOptions_IPropertyName = "NonSigOptions_I";

    private bool _nonSigOptionsI;
    /// <summary>
    /// The <see cref="NonSigOptions_II" /> property's name.
    /// </summary>
    public const string NonSigOptions_IIPropertyName = "NonSigOptions_II";

    private bool _nonSigOptionsIi;
    /// <summary>
    /// The <see cref="ErrDrvValve" /> property's name.
    /// </summary>
    public const string ErrDrvValvePropertyName = "ErrDrvValve";

    private bool _errDrvValve;
    /// <summary>
    /// The <see cref="ErrSysPwr" /> property's name.
    /// </summary>
    public const string ErrSysPwrPropertyName = "ErrSysPwr";

    private bool _errSysPwr;
    /// <summary>
    /// The <see cref="ErrDrvSmPwr" /> property's name.
    /// </summary>
    public const string ErrDrvSmPwrPropertyName = "ErrDrvSmPwr";

    private bool _errDrvSmPwr;
    /// <summary>
    /// The <see cref="ErrDrvValveShortC" /> property's name.
    /// </summary>
    public const string ErrDrvValveShortCPropertyName = "ErrDrvValveShortC";

    private bool _errDrvValveShortC;
    /// <summary>
    /// Lets the base handle the source change first. Then, only for a change named ErrorCode, it
    /// re-reads ErrorCode through its getter and rebuilds every warning flag; changes to any other
    /// property leave the flags as they were.
    /// </summary>
    protected override void SourcePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        base.SourcePropertyChanged(sender, e);

        if (e.PropertyName == nameof(ErrorCode))
        {
            ParseError(ErrorCode);
        }
    }
    [MeasuredParameter]
    public byte State
    {
        get => GetValue<byte>(packet => packet.State);
        set => SetValue<byte>((p, v) => p.State = v, value);
    }

    /// <summary>
    /// This is the raw bit field behind the warning properties. Assigning it goes only through
    /// SetValue, and the flags are refreshed only if that produces a source change notification
    /// named ErrorCode.
    /// </summary>
    [MeasuredParameter]
    public ushort ErrorCode
    {
        get => GetValue<ushort>(packet => packet.ErrorCode);
        set => SetValue<ushort>((p, v) => p.ErrorCode = v, value);
    }

    [MeasuredParameter]
    public double Time
    {
        get => GetValue<double>(packet => packet.Time);
        set => SetValue<double>((p, v) => p.Time = v, value);
    }

    [MeasuredParameter]
    public double Pressure
    {
        get => GetValue<double>(packet => packet.Pressure);
        set => SetValue<double>((p, v) => p.Pressure = v, value);
    }

    [MeasuredParameter]
    public double Flow
    {
        get => GetValue<double>(packet => packet.Flow);
        set => SetValue<double>((p, v) => p.Flow = v, value);
    }

    /// <summary>
    /// Registered under the alias StatePacketA instead of the bare name A; B, C and D follow the
    /// same pattern with their own aliases.
    /// </summary>
    [MeasuredParameter(Alias = "StatePacketA")]
    public byte A
    {
        get => GetValue<byte>(packet => packet.A);
        set => SetValue<byte>((p, v) => p.A = v, value);
    }

    [MeasuredParameter(Alias = "StatePacketB")]
    public byte B
    {
        get => GetValue<byte>(packet => packet.B);
        set => SetValue<byte>((p, v) => p.B = v, value);
    }

    [MeasuredParameter(Alias = "StatePacketC")]
    public byte C
    {
        get => GetValue<byte>(packet => packet.C);
        set => SetValue<byte>((p, v) => p.C = v, value);
    }

    [MeasuredParameter(Alias = "StatePacketD")]
    public byte D
    {
        get => GetValue<byte>(packet => packet.D);
        set => SetValue<byte>((p, v) => p.D = v, value);
    }

    [MeasuredParameter]
    public double UPressureSensor
    {
        get => GetValue<double>(packet => packet.UPressureSensor);
        set => SetValue<double>((p, v) => p.UPressureSensor = v, value);
    }

    [MeasuredParameter]
    public double U_V_V
    {
        get => GetValue<double>(packet => packet.U_V_V);
        set => SetValue<double>((p, v) => p.U_V_V = v, value);
    }

    [MeasuredParameter]
    public double U_XII_V
    {
        get => GetValue<double>(packet => packet.U_XII_V);
        set => SetValue<double>((p, v) => p.U_XII_V = v, value);
    }

    [MeasuredParameter]
    public double U_XXIV_V
    {
        get => GetValue<double>(packet => packet.U_XXIV_V);
        set => SetValue<double>((p, v) => p.U_XXIV_V = v, value);
    }

    /// <summary>
    /// Maps bits 0 to 12 of the code to the warning properties in ascending order, assigning every
    /// flag on each call so that cleared bits reset their flags. For example, error 5 (binary 101)
    /// sets ErrPressuresnsa and ErrMinPressure and clears the other eleven. Bits 13 to 15 (values
    /// 8192 and up) map to no flag.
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
    /// True when every bit of flag is also set in error; with the single-bit flags used here this
    /// is a plain bit test. For example, error 6 with flag 4 gives 6 &amp; 4 = 4, so true, while
    /// flag 1 gives 0, so false.
    /// </summary>
    private bool IsError(ushort error, ushort flag)
    {
        return (error & flag) == flag;
    }

    /// <summary>
    /// Unlike the other warning flags, which go through SetProperty, this setter stores the value
    /// and calls RaisePropertyChanged with its name constant on every assignment, even when the
    /// value is unchanged.
    /// </summary>
    [WarningParameter]
    public bool ErrPressuresnsa
    {
        get => _errPressuresnsa;
        set
        {
            _errPressuresnsa = value;
            RaisePropertyChanged(ErrPressuresnsaPropertyName);
        }
    }

    /// <summary>
    /// ParseError writes each warning flag. Setting one directly only updates its field and does
    /// not change ErrorCode, so the next ErrorCode change overwrites it.
    /// </summary>
    [WarningParameter]
    public bool ErrMaxPressure
    {
        get => _errMaxPressure;
        set => SetProperty(ref _errMaxPressure, value);
    }

    [WarningParameter]
    public bool ErrMinPressure
    {
        get => _errMinPressure;
        set => SetProperty(ref _errMinPressure, value);
    }

    [WarningParameter]
    public bool ErrLeakInternal
    {
        get => _errLeakInternal;
        set => SetProperty(ref _errLeakInternal, value);
    }

    [WarningParameter]
    public bool ErrLeakExternal
    {
        get => _errLeakExternal;
        set => SetProperty(ref _errLeakExternal, value);
    }

    [WarningParameter]
    public bool ErrDrvSm_I
    {
        get => _errDrvSmI;
        set => SetProperty(ref _errDrvSmI, value);
    }

    [WarningParameter]
    public bool ErrDrvSm_II
    {
        get => _errDrvSmIi;
        set => SetProperty(ref _errDrvSmIi, value);
    }

    [WarningParameter]
    public bool NonSigOptions_I
    {
        get => _nonSigOptionsI;
        set => SetProperty(ref _nonSigOptionsI, value);
    }

    [WarningParameter]
    public bool NonSigOptions_II
    {
        get => _nonSigOptionsIi;
        set => SetProperty(ref _nonSigOptionsIi, value);
    }

    [WarningParameter]
    public bool ErrDrvValve
    {
        get => _errDrvValve;
        set => SetProperty(ref _errDrvValve, value);
    }

    [WarningParameter]
    public bool ErrSysPwr
    {
        get => _errSysPwr;
        set => SetProperty(ref _errSysPwr, value);
    }

    [WarningParameter]
    public bool ErrDrvSmPwr
    {
        get => _errDrvSmPwr;
        set => SetProperty(ref _errDrvSmPwr, value);
    }

    [WarningParameter]
    public bool ErrDrvValveShortC
    {
        get => _errDrvValveShortC;
        set => SetProperty(ref _errDrvValveShortC, value);
    }

    /// <summary>
    /// The warning flags start false. The constructor does not parse the current ErrorCode, so they
    /// stay false until the source reports an ErrorCode change.
    /// </summary>
    public StatePacketI(StatePacket[] source) : base(source)
    {
    }
}
