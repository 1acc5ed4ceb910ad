/*
 * Declares the byte- and word-sized enums of the PM2 protocol. The [Flags] types give one bit per
 * member, for testing status and configuration fields. The plain types number their members from
 * zero in declaration order, so inserting or reordering members changes the values sent or read.
 */
using System;

namespace Rennodex.Panel.PM2
{
    // PM2 protocol enums. Values the code tells (addresses, bit tests, ranges) are kept; where a value
    // goes on the wire and nothing tells it, the members follow in declaration order.

    [Flags]
    public enum ConfigSign : byte
    {
        /// <summary>
        /// Each member is a single bit, so several can be set at once, for example IsInlet2Present
        /// | IsMsdPresent = 1 | 8 = 9.
        /// </summary>
        IsInlet2Present = 1,
        IsDetector2Present = 2,
        IsReserveMemoryPresent = 4,
        IsMsdPresent = 8,
    }

    [Flags]
    public enum ConfigSign2 : byte
    {
        /// <summary>
        /// After the two sound bits, each valve has a closed bit and an opened bit: Valve1 uses 4
        /// and 8, Valve2 uses 16 and 32, and Valve3 uses 64 and 128. Valve1Closed | Valve2Opened is
        /// 4 | 32 = 36.
        /// </summary>
        KeySoundOn = 1,
        ReadySoundOn = 2,
        Valve1Closed = 4,
        Valve1Opened = 8,
        Valve2Closed = 16,
        Valve2Opened = 32,
        Valve3Closed = 64,
        Valve3Opened = 128,
    }

    /// <summary>
    /// On the K7000 transmitter bit 0b10 (Valve4Opened) tells pressure sensor type 2.
    /// </summary>
    [Flags]
    public enum ConfigSign3 : byte
    {
        /// <summary>
        /// A zero member cannot be tested with HasFlag, which is true for it on any value; compare
        /// with zero instead.
        /// </summary>
        Valve4Off = 0,
        Valve4Closed = 1,
        Valve4Opened = 2,
        /// <summary>
        /// Two sensor bits, 4 and 8, follow the two Valve4 bits.
        /// </summary>
        PressureSensor_MPX4115 = 4,
        PressureSensor_MPXH6400 = 8,
    }

    [Flags]
    public enum BlockingSign : byte
    {
        IsCheckupMode = 1,
        OvenAndTd1Control = 2,
        OvenAndTd2Control = 4,
        StartLastMethod = 8,
    }

    [Flags]
    public enum DetectorsSign : ushort
    {
        /// <summary>
        /// Each TCD and CCD channel uses two neighbouring bits, for spiral and inversion, across
        /// bits 0 to 11. For example, Tcd1Spiral | Ccd1Inversion = 1 | 128 = 129.
        /// </summary>
        Tcd1Spiral = 1,
        Tcd1Inversion = 2,
        Tcd2Spiral = 4,
        Tcd2Inversion = 8,
        Tcd3Spiral = 16,
        Tcd3Inversion = 32,
        Ccd1Spiral = 64,
        Ccd1Inversion = 128,
        Ccd2Spiral = 256,
        Ccd2Inversion = 512,
        Ccd3Spiral = 1024,
        Ccd3Inversion = 2048,
        /// <summary>
        /// Bits 12 and 13 are single detector switches, 4096 and 8192, which is why the type is a
        /// ushort.
        /// </summary>
        Fpd800V = 4096,
        PidLamp = 8192,
    }

    [Flags]
    public enum Flame : byte
    {
        /// <summary>
        /// The three flame bits (1, 2, 4) come first, then the not-ready and spiral-on pairs of
        /// TCD1 and TCD2.
        /// </summary>
        Fid1NoFlame = 1,
        Fid2NoFlame = 2,
        FpdNoFlame = 4,
        Tcd1NotReady = 8,
        Tcd1SpiralOn = 16,
        Tcd2NotReady = 32,
        Tcd2SpiralOn = 64,
    }

    [Flags]
    public enum Leaks : byte
    {
        /// <summary>
        /// The not-ready and spiral-on pairs continue here for TCD3 and CCD1, and in Periphery3 for
        /// CCD2 and CCD3.
        /// </summary>
        Tcd3NotReady = 1,
        Tcd3SpiralOn = 2,
        Ccd1NotReady = 4,
        Ccd1SpiralOn = 8,
    }

    [Flags]
    public enum Periphery : byte
    {
    }

    [Flags]
    public enum Periphery2 : byte
    {
        ConditionerNotReady = 1,
    }

    [Flags]
    public enum Periphery3 : byte
    {
        Ccd2NotReady = 1,
        Ccd2SpiralOn = 2,
        Ccd3NotReady = 4,
        Ccd3SpiralOn = 8,
        Fpd2NoFlame = 16,
    }

    [Flags]
    public enum GasTolerance : byte
    {
        /// <summary>
        /// The four make-up gas bits (1 to 8) are followed by hydrogen (16) and air (32).
        /// </summary>
        MakeUpGas1OutOfNorm = 1,
        MakeUpGas2OutOfNorm = 2,
        MakeUpGas3OutOfNorm = 4,
        MakeUpGas4OutOfNorm = 8,
        HydrogenOutOfNorm = 16,
        AirOutOfNorm = 32,
    }

    [Flags]
    public enum TemperatureTolerance : byte
    {
        /// <summary>
        /// One bit per zone, in the same order as the Temperatures members To through Td2.
        /// </summary>
        ToOutOfNorm = 1,
        Ti1OutOfNorm = 2,
        Td1OutOfNorm = 4,
        Ti2OutOfNorm = 8,
        Td2OutOfNorm = 16,
    }

    [Flags]
    public enum TemperatureBlocking : byte
    {
    }

    [Flags]
    public enum DeviceSign : byte
    {
    }

    [Flags]
    public enum Leds : byte
    {
    }

    [Flags]
    public enum Others : ushort
    {
    }

    [Flags]
    public enum Faults : ushort
    {
    }

    [Flags]
    public enum GasFlags : byte
    {
        Savings = 1,
        SearchCoeffs = 2,
        Tightness = 4,
        IgnoreTroubles = 8,
    }

    public enum GasMode : byte
    {
        /// <summary>
        /// Declaration order gives Pressure 0, Flow 1, Speed 2 and Consumption 3.
        /// </summary>
        Pressure,
        Flow,
        Speed,
        Consumption,
    }

    public enum GasSensorType : byte
    {
        Pressure,
        Consumption,
    }

    public enum GasVacuum : byte
    {
        /// <summary>
        /// Off is 0, On is 1 and Enother is 2.
        /// </summary>
        Off,
        On,
        Enother,
    }

    public enum GasType : byte
    {
    }

    public enum DetectorGasType : byte
    {
    }

    public enum TdsGasType : byte
    {
    }

    public enum RegulatorType : byte
    {
        Step,
    }

    /// <summary>
    /// Gas channels; AddressHelper gives each its device address.
    /// </summary>
    public enum Gases : ushort
    {
        /// <summary>
        /// Gas0 to Gas3 are 0 to 3, Hydrogen is 4, Air is 5, AdditionalData is 6 and CommonChannel
        /// is 7.
        /// </summary>
        Gas0,
        Gas1,
        Gas2,
        Gas3,
        Hydrogen,
        Air,
        AdditionalData,
        CommonChannel,
    }

    /// <summary>
    /// Temperature zones; AddressHelper gives each its device address and thermostat.
    /// </summary>
    public enum Temperatures : ushort
    {
        /// <summary>
        /// The first five values match Thermostats by position: To and Oven are both 0, and Td2 and
        /// DetectorThermostat2 are both 4.
        /// </summary>
        To,
        Ti1,
        Td1,
        Ti2,
        Td2,
        AdditionalData,
        CommonChannel,
    }

    public enum Thermostats : byte
    {
        Oven,
        InletThermostat1,
        DetectorThermostat1,
        InletThermostat2,
        DetectorThermostat2,
    }

    public enum AmplifierDetectors : byte
    {
        /// <summary>
        /// None is 0, so a zero byte reads as None; ADC is 10.
        /// </summary>
        None,
        FID,
        FPD,
        NPD,
        TCD,
        CCD,
        ECD,
        PID,
        HID,
        PDD,
        ADC,
    }

    public enum Pm2DeviceType : byte
    {
        ModGasochrom,
        ModK7000Transmitter,
    }

    public enum ErrorDeviceCode : byte
    {
        /// <summary>
        /// Numbered 0 for Chromatograph up to 10 for As2M2.
        /// </summary>
        Chromatograph,
        As1,
        As2,
        SamplingValve1,
        SamplingValve2,
        FlashCard,
        As2Mp1,
        As2Mp2,
        Vaqlves,
        StreamValve,
        As2M2,
    }

    public enum ValvePositionSwitch : byte
    {
        DoNothing,
        OpenMechanical,
        CloseMechanical,
    }

    public enum Start : byte
    {
    }

    public enum DetectorStart : byte
    {
    }

    public enum DetectorThermostat : byte
    {
    }

    public enum Frequency : byte
    {
    }

    public enum Gain : byte
    {
    }

    public enum Polarity : byte
    {
    }

    public enum IgnitionMethod : byte
    {
    }

    public enum AlarmClockActivity : byte
    {
    }

    public enum ChromatographCommands : byte
    {
    }

    public enum DiagnosticsCode : byte
    {
    }

    public enum PeripheryId : byte
    {
    }

    public enum StreamTapsFlags : byte
    {
    }

    public enum TapsConfig : ushort
    {
    }

    public enum TapsPrelaunch : byte
    {
    }

    [Flags]
    public enum TdsAlarm : byte
    {
    }

    [Flags]
    public enum ThermoCabinetAlarms : byte
    {
    }

    public enum Command : byte
    {
        /// <summary>
        /// None is 0 and StopFlashReading is 26. Adding a member anywhere but the end shifts every
        /// command after it.
        /// </summary>
        None,
        StartAnalysis,
        StopAnalysis,
        StopSequence,
        Ignition,
        DefaultIgnition,
        SetTime,
        ValveSwitch,
        GetData,
        Activation,
        StartStop,
        PacketRequest,
        ResetChannels,
        ResetAmplifiers,
        EraseFlash,
        SaveConfig,
        EraseEerom,
        ReadFlash,
        WriteCoeffs,
        FlashDeleteFile,
        FindGasCoeff,
        MatchParameters,
        Disconnect,
        SaveTemperatures,
        FormatFlash,
        Reboot,
        StopFlashReading,
    }
}

namespace Rennodex.Panel.PM2.Model
{
    /// <summary>
    /// Heater category by range of the heater type byte; None marks no heater.
    /// </summary>
    public enum HeaterType : byte
    {
        /// <summary>
        /// The values are spaced 32 or 64 apart. A cast byte between them, such as 40, gives a
        /// HeaterType with no name, and Enum.IsDefined returns false for it.
        /// </summary>
        Column = 0,
        Inlet = 32,
        SamplingValve = 64,
        Detector = 128,
        SwitchingValve = 192,
        /// <summary>
        /// 255 is the highest value a byte can hold.
        /// </summary>
        None = 255,
    }
}

namespace Rennodex.Panel.PM2
{
    /// <summary>
    /// Regulator byte of the gas programming packet (its comment: 1 - makeup 1, ...).
    /// </summary>
    public enum GasSensors : byte
    {
        /// <summary>
        /// No member has the value 0.
        /// </summary>
        MakeupGas1 = 1,
    }

    [Flags]
    public enum Detectors : ushort
    {
    }
}

namespace Rennodex.Panel.PM2
{
    /// <summary>
    /// Valve setting: 0 = off, 1 = normally closed, 2 = normally opened.
    /// </summary>
    public enum ValveConfig
    {
        /// <summary>
        /// These int values are the same numbers as ConfigSign3's Valve4Off, Valve4Closed and
        /// Valve4Opened: 0, 1 and 2.
        /// </summary>
        Off = 0,
        NormalClosed = 1,
        NormalOpened = 2,
    }

    public enum DetectorCorrection
    {
        /// <summary>
        /// Linear is 0 and Quadratic is 1.
        /// </summary>
        Linear,
        Quadratic,
    }

    public enum DetectorPolarity
    {
        MonoPolar,
        BiPolar,
    }

    public enum ColumnType
    {
        Packed,
        Capillary,
    }

    public enum ChromatographError : byte
    {
    }

    public enum AsError : byte
    {
    }

    public enum SamplingValveError : byte
    {
    }

    public enum FlashError : byte
    {
    }

    public enum ValvesError : byte
    {
    }

    public enum StreamValveError : byte
    {
    }
}
