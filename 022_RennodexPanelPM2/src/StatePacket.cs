/*
 * Carries the instrument state report. It starts with a fixed run of status bytes and 16-bit flag
 * words mapped onto typed properties, followed by a tail whose layout IsTransmitter selects.
 * IsTransmitter must be set before Serialize, because it decides which tail fields are read or
 * written. Reading fills the properties and then raises Updated. The per-channel arrays at the end
 * recompute readiness and flame flags from Flame, Leaks and Periphery3 each time they are read.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.PM2.Helpers;
using System;
using System.Collections;
using System.Linq;

namespace Rennodex.Panel.PM2;


internal class StatePacket : NotifyPropertyChanged, IPacket<byte>
{
    public byte Id => 0x40;

    public void Serialize(Wrapper wrapper)
    {
        // The write side always emits Pm2Stage.Null. On read, the byte is mapped into the shared
        // InstrumentStage through ToInstrumentStage.
        wrapper.AsByte(() => Pm2Stage.Null, stage => Stage = stage.ToInstrumentStage());
        wrapper.AsByte(() => TemperatureTolerance, b => TemperatureTolerance = b);
        wrapper.AsByte(() => TemperatureBlocking, b => TemperatureBlocking = b);
        wrapper.AsByte(() => GasTolerance, b => GasTolerance = b);
        wrapper.AsByte(() => Flame, b => Flame = b);
        wrapper.AsByte(() => Periphery, b => Periphery = b);
        // The wire value is 60 times StageTime: reading 150 gives 2.5, and writing 2.5 sends 150.
        wrapper.AsUInt16(() => StageTime * 60.0, d => StageTime = d / 60.0);
        wrapper.AsByte(() => DeviceSign, sign => DeviceSign = sign);
        wrapper.AsUInt16(() => Detectors, b => Detectors = b);
        wrapper.AsUInt16(() => Gas, us => Gas = us);
        wrapper.AsUInt16(() => Temperatures, us => Temperatures = us);
        wrapper.AsUInt16(() => Others, obj => Others = obj);
        wrapper.AsByte(() => Leaks, b => Leaks = b);
        wrapper.AsByte(() => Periphery2, b => Periphery2 = b);
        wrapper.AsByte(() => Periphery3, b => Periphery3 = b);
        wrapper.AsByte(() => Leds, b => Leds = b);

        // A transmitter sends valves, taps, faults, amplifier status and a 32-bit operating time.
        // Any other instrument sends time to ignition, operating time and a sequence byte.
        if (IsTransmitter)
        {
            wrapper.AsBytes(3, () => BitConverter.GetBytes(Valves).Skip(1).ToArray(),
                bytes => Valves = (uint)bytes[0] << 16 | (uint)bytes[1] << 8 | bytes[2]);
            wrapper.AsUInt16(() => Taps, obj => Taps = obj);
            wrapper.AsUInt16(() => Faults, faults => Faults = faults);
            // Copies into the existing four-byte array, so AmpStatus keeps returning the same
            // array instance.
            wrapper.AsBytes(4, () => AmpStatus, bytes => Array.Copy(bytes, AmpStatus, bytes.Length));
            // Writes a fixed zero. On read, the 32-bit value is divided by 60, so 3600 gives an
            // OperatingTime of 60.
            wrapper.AsUInt32(() => 0u, d => OperatingTime = d / 60.0);
        }
        else
        {
            // Uses the same factor of 60 as StageTime: 90 on the wire gives a TimeToIgnition of
            // 1.5.
            wrapper.AsUInt16(() => TimeToIgnition * 60.0, d => TimeToIgnition = d / 60.0);
            wrapper.AsUInt32(() => OperatingTime * 60.0, d => OperatingTime = d / 60.0);
            // Writes zero. On read, the byte goes to ReadSequenceStarted.
            wrapper.AsByte<byte>(() => 0, ReadSequenceStarted);
        }

        if (wrapper is ReaderWrapper)
        {
            Updated?.RaiseUpdated(this);
        }
    }

    public bool IsTransmitter { get; set; }
    public bool IsK7000 { get; set; }

    /// <summary>
    /// BitArray numbers bits from the least significant, so b = 2 gives IsSequenceStarted1 false
    /// and IsSequenceStarted2 true. Bits above the low two are ignored.
    /// </summary>
    private void ReadSequenceStarted(byte b)
    {
        var array = new BitArray(new[] { b });

        IsSequenceStarted1 = array[0];
        IsSequenceStarted2 = array[1];
    }

    /// <summary>
    /// A single static value shared by all instances, measured with the transmitter layout.
    /// </summary>
    byte IPacket<byte>.MaxLength => MaxLength;
    public event EventHandler? Updated;

    [MeasuredParameter]
    public InstrumentStage Stage { get => _stage; set => SetProperty(ref _stage, value); }
    public TemperatureTolerance TemperatureTolerance { get => _temperatureTolerance; set => SetProperty(ref _temperatureTolerance, value); }
    public TemperatureBlocking TemperatureBlocking { get => _temperatureBlocking; set => SetProperty(ref _temperatureBlocking, value); }
    public GasTolerance GasTolerance { get => _gasTolerance; set => SetProperty(ref _gasTolerance, value); }
    public Flame Flame { get => _flame; set => SetProperty(ref _flame, value); }
    public Periphery Periphery { get => _periphery; set => SetProperty(ref _periphery, value); }

    [MeasuredParameter]
    public double StageTime { get => _stageTime; set => SetProperty(ref _stageTime, value); }
    public DeviceSign DeviceSign { get => _deviceSign; set => SetProperty(ref _deviceSign, value); }
    public Detectors Detectors { get => _detectors; set => SetProperty(ref _detectors, value); }
    public Gases Gas { get => _gas; set => SetProperty(ref _gas, value); }
    public Temperatures Temperatures { get => _temperatures; set => SetProperty(ref _temperatures, value); }
    public Others Others { get => _others; set => SetProperty(ref _others, value); }
    public Leaks Leaks { get => _leaks; set => SetProperty(ref _leaks, value); }
    public Periphery2 Periphery2 { get => _periphery2; set => SetProperty(ref _periphery2, value); }
    public Periphery3 Periphery3 { get => _periphery3; set => SetProperty(ref _periphery3, value); }

    [MeasuredParameter]
    public Leds Leds { get => _leds; set => SetProperty(ref _leds, value); }

    public double TimeToIgnition { get => _timeToIgnition; set => SetProperty(ref _timeToIgnition, value); }
    public double OperatingTime { get => _operatingTime; set => SetProperty(ref _operatingTime, value); }

    public bool IsSequenceStarted1 { get => _isSequenceStarted1; set => SetProperty(ref _isSequenceStarted1, value); }
    public bool IsSequenceStarted2 { get => _isSequenceStarted2; set => SetProperty(ref _isSequenceStarted2, value); }

    /// <summary>
    /// SetProperty takes the notification name for Valves from this field, so change events carry
    /// whatever string the field holds. Taps and Faults use the same pattern.
    /// </summary>
    public string ValvesPropertyName = nameof(Valves);
    public uint Valves { get => _valves; set => SetProperty(ref _valves, value, ValvesPropertyName); }

    public string TapsPropertyName = nameof(Taps);
    public ushort Taps { get => _taps; set => SetProperty(ref _taps, value, TapsPropertyName); }

    public string FaultsPropertyName = nameof(Faults);
    public Faults Faults { get => _faults; set => SetProperty(ref _faults, value, FaultsPropertyName); }

    private readonly byte[] _ampStatus = new byte[4];
    /// <summary>
    /// Exposes a fixed array reference whose contents change in place on read, so no
    /// property-change notification is raised for it.
    /// </summary>
    public byte[] AmpStatus => _ampStatus;
    private uint _valves;
    private ushort _taps;
    private Faults _faults;

    private static readonly byte MaxLength =
        new Lazy<byte>(() => new StatePacket { IsTransmitter = true }.Length()).Value;
    private InstrumentStage _stage;
    private TemperatureTolerance _temperatureTolerance;
    private TemperatureBlocking _temperatureBlocking;
    private GasTolerance _gasTolerance;
    private Flame _flame;
    private Periphery _periphery;
    private double _stageTime;
    private DeviceSign _deviceSign;
    private Detectors _detectors;
    private Gases _gas;
    private Temperatures _temperatures;
    private Others _others;
    private Leaks _leaks;
    private Periphery2 _periphery2;
    private Periphery3 _periphery3;
    private Leds _leds;
    private double _timeToIgnition;
    private double _operatingTime;
    private bool _isSequenceStarted1;
    private bool _isSequenceStarted2;

    /// <summary>
    /// Each array has one entry per channel, 1 to 3, and is built fresh on every access from the
    /// current flag values.
    /// </summary>
    public bool[] TcdNotReady => new[] { Flame.HasFlag(Flame.Tcd1NotReady), Flame.HasFlag(Flame.Tcd2NotReady), Leaks.HasFlag(Leaks.Tcd3NotReady) };
    public bool[] TcdSpiralIsOn => new[] { Flame.HasFlag(Flame.Tcd1SpiralOn), Flame.HasFlag(Flame.Tcd2SpiralOn), Leaks.HasFlag(Leaks.Tcd3SpiralOn) };
    public bool[] CcdNotReady => new[] { Leaks.HasFlag(Leaks.Ccd1NotReady), Periphery3.HasFlag(Periphery3.Ccd2NotReady), Periphery3.HasFlag(Periphery3.Ccd3NotReady) };
    public bool[] CcdSpiralIsOn => new[] { Leaks.HasFlag(Leaks.Ccd1SpiralOn), Periphery3.HasFlag(Periphery3.Ccd2SpiralOn), Periphery3.HasFlag(Periphery3.Ccd3SpiralOn) };
    /// <summary>
    /// Only two flame channels are mapped for FID and FPD, so the third entry is always false.
    /// </summary>
    public bool[] FidNoFlame => new[] { Flame.HasFlag(Flame.Fid1NoFlame), Flame.HasFlag(Flame.Fid2NoFlame), false };
    public bool[] FpdNoFlame => new[] { Flame.HasFlag(Flame.FpdNoFlame), Periphery3.HasFlag(Periphery3.Fpd2NoFlame), false };
}
