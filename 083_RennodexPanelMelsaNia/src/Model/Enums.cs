/*
 * Enumerations shared by the models and packets: autosampler, detector, column and inlet kinds,
 * gas channels and modes, heaters and their states, on/off switch commands, identity request codes
 * and autosampler run states. With no explicit values, each member's number is its position
 * counted from zero, and the memberless enums hold only raw numbers.
 */
namespace Rennodex.Panel.MelsaNia.Model
{
    // Codes of the instrument protocol. Where the packets give no code, the members are numbered in
    // the order declared here.

    public enum AutoSamplerNumber
    {
        /// <summary>
        /// Instrument casts an autosampler slot index to this type, so Front is 0 and Back is 1.
        /// </summary>
        Front,
        Back,
        SampleTray150,
    }

    public enum AutosamplerType
    {
        /// <summary>
        /// None is 0 and means not fitted; Instrument skips None slots here, in DetectorType and in
        /// ColumnType.
        /// </summary>
        None,
        Injector,
    }

    public enum DetectorType
    {
        None,
        FID,
        TCD,
    }

    public enum ColumnType
    {
        None,
        PackedColumn,
        CapillaryColumn,
    }

    public enum Speed
    {
        Slow,
        Fast,
    }

    public enum GasChannel
    {
        InletColumn1,
        InletColumn2,
        InletColumn3,
        AuxEPC1,
    }

    public enum GasChannel3
    {
        /// <summary>
        /// Same numbering as GasChannel for 0 to 2, with the first name changed and no AuxEPC1.
        /// </summary>
        NAInletColumn1,
        InletColumn2,
        InletColumn3,
    }

    public enum GasChannelEx
    {
        InletColumn1,
        InletColumn2,
        InletColumn3,
        NAInletColumn1,
        NAInletColumn2,
        NAInletColumn3,
        Detector1,
        Detector2,
        Detector3,
        AuxEPC1,
        AuxEPC2,
        AuxEPC3,
        AuxEPC4,
        Main,
        // The detectors' gas channels by their position.
        Front = Detector1,
        Back = Detector2,
        Aux = Detector3,
    }

    public enum GasMode
    {
        Pressure,
        Flow,
        LinearSpeed,
        TotalFlow,
    }

    /// <summary>
    /// This enum and the other memberless ones name no values, so any value, including the default
    /// 0, prints as its number.
    /// </summary>
    public enum MakeupGasType
    {
    }

    public enum SeptumPurgeMode
    {
    }

    public enum InletType
    {
        Split,
        Splitless,
        Capillary,
    }

    public enum InletPosition
    {
    }

    public enum DetectorPosition
    {
    }

    public enum ColumnOutletPressure
    {
    }

    public enum PressureUnits
    {
        /// <summary>
        /// The only member, value 0; UnitsConverter throws ArgumentOutOfRangeException for any
        /// other value.
        /// </summary>
        kPa,
    }

    public enum Heaters
    {
        /// <summary>
        /// Oven is 0 and PreRun is 9.
        /// </summary>
        Oven,
        Inlet1,
        Inlet2,
        AuxInlet,
        FrontDetector,
        BackDetector,
        AuxDetector,
        Aux1,
        Aux2,
        PreRun,
    }

    public enum HeaterStatus
    {
        /// <summary>
        /// Stop through Running are 0 to 3, and every value from 4 to 15 is a fault state.
        /// </summary>
        Stop,
        NotReady,
        Ready,
        Running,
        PlatinumResistanceShortOut,
        PlatinumResistanceOpenCircuit,
        OverLimitTemperature,
        HeatingFailure,
        TemperatureAnomalies,
        DoorOpenOnHeating,
        BackDoorAnomalies,
        TemperatureDifferenceAnomalies,
        ADCAnomalies,
        AuxADCAnomalies,
        HeatingPowerAnomalies,
        FanAnomalies,
    }

    public enum FanStatus
    {
    }

    public enum Frequencyes
    {
        F50,
    }

    public enum OnOffControl
    {
        /// <summary>
        /// The switches come in on/off pairs, so every even value switches something on and the
        /// next odd value switches it off; for example, IgnitionOff is 1.
        /// </summary>
        IgnitionOn,
        IgnitionOff,
        HighVoltagesOn,
        HighVoltagesOff,
        CurrentOn,
        CurrentOff,
        OpticalFilterHeatingOn,
        OpticalFilterHeatingOff,
    }

    public enum ValveStatus
    {
    }

    public enum ValveControl
    {
    }

    public enum ChannelStatus
    {
    }

    public enum AutosamplerPosition
    {
    }

    public enum GcIdentityRequestCode
    {
        /// <summary>
        /// Connecting sends RequestAllIdentityInformation (4). Replies coded GCType (0),
        /// FirmwareVersion (2) and GCSerialNumber (3) are acted on, and Manufacturer (1) is
        /// ignored.
        /// </summary>
        GCType,
        Manufacturer,
        FirmwareVersion,
        GCSerialNumber,
        RequestAllIdentityInformation,
    }

    public enum SyringeType
    {
    }

    public enum InjectionMode
    {
    }

    public enum SolventWasteNo
    {
        /// <summary>
        /// Numbered from A0 = 0 to W3 = 9.
        /// </summary>
        A0,
        A1,
        A2,
        B0,
        B1,
        B2,
        W0,
        W1,
        W2,
        W3,
    }

    public enum SequenceRunningStatus
    {
    }

    public enum AsRunningStatus
    {
        /// <summary>
        /// Numbered from Stop = 0 to Error = 18.
        /// </summary>
        Stop,
        Init,
        Ready,
        ReadyToRun,
        GoToVial,
        Sampling,
        SamplingAirSegment,
        Dipping,
        DippingSample,
        DippingAirSegment,
        SamplingAndDipping,
        ReturnToInjectionPosition,
        Return,
        ReadyToReturn,
        BackToZeroPosition,
        Pause,
        Initializing150,
        WasteEmptyingWarning150,
        Error,
    }

    public enum AsAlarmStatus
    {
        None,
    }

    public enum AsAlarmStatus150
    {
        None,
    }

    public enum AsCalibration
    {
    }
}
