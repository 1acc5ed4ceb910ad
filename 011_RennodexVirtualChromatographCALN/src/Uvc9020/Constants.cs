/*
 * Numeric codes for the Uvc9020 device: message types and subtypes, error codes, sampling
 * frequencies, signal and filter choices, output channel combinations, commands, external input
 * and output levels, and device states. Apart from DetectorFrequency, each enum gives explicit hex
 * values.
 */
namespace Rennodex.VirtualChromatograph.CALNOREN.Uvc9020
{
    internal enum MessageType
    {
        State = 0x01,
        D2Lamp = 0x02,
        WLamp = 0x03,
        ExternalInput = 0x04,
        ExternalOutput = 0x05,
        Error = 0x06,
    }

    /// <summary>
    /// Subtypes from different groups share numbers, so a value alone does not say which group it
    /// belongs to. For example, D2LampOn, WLampOn, StateLamp and MarkoutOn all equal 0x01, and
    /// ToString on such a value may return any of those names.
    /// </summary>
    internal enum MessageSubtype
    {
        D2LampOff = 0x00,
        D2LampOn = 0x01,
        D2LampFail = 0x02,

        WLampOff = 0x00,
        WLampOn = 0x01,

        StateAutoZero = 0x00,
        StateLamp = 0x01,
        StateChart = 0x02,
        StateStart = 0x03,
        StateStop = 0x04,
        StateReady = 0x05,
        StateNotReady = 0x06,

        MarkoutOff = 0x00,
        MarkoutOn = 0x01,
        MarkoutPulse = 0x02,
        MarkoutReady = 0x03,
        MarkoutNotReady = 0x04,
    }

    internal enum ErrorCode
    {
        None = 0x00,
        InvalidConfig = 0x01,
        InvalidSetup = 0x02,
        InvalidService = 0x03,
        D2LampError = 0x04,
        Leak = 0x05,
        Power = 0x06,
    }

    /// <summary>
    /// Values are positional from 0 to 3, so F50 is stored as 3 rather than 50, and the number in a
    /// name is not the enum's integer.
    /// </summary>
    public enum DetectorFrequency
    {
        F1,
        F5,
        F10,
        F50
    }

    internal enum SignalType
    {
        Absorbency = 0x00,
        Voltage = 0x01,
        ReferenceLightIntensity = 0x02,
        SampleLightIntensity = 0x03,
    }

    /// <summary>
    /// ChangingWavelength is 0x01 here but 0x02 in ChannelAutoZero, so the two enums cannot be
    /// converted by cast.
    /// </summary>
    internal enum ChannelAutoOffset
    {
        None = 0x00,
        ChangingWavelength = 0x01,
        ChangingPolarity = 0x02,
    }

    internal enum ChannelAutoZero
    {
        None = 0x00,
        StartingAcquisition = 0x01,
        ChangingWavelength = 0x02,
    }

    internal enum ChannelDataFilter
    {
        MovingAverage = 0x00,
        Rc = 0x01,
        Bessel = 0x02,
    }

    /// <summary>
    /// The first two values select one channel, and the last three combine both. For the
    /// differences, the name gives the operand order: AMinusB is 0x03 and BMinusA is 0x04.
    /// </summary>
    internal enum SigOutChannel
    {
        A = 0x00,
        B = 0x01,
        APlusB = 0x02,
        AMinusB = 0x03,
        BMinusA = 0x04,
    }

    internal enum CutFilter
    {
        Auto = 0x00,
        None = 0x01,
        First = 0x02,
        Second = 0x03,
        Holium = 0x04,
    }

    internal enum Command
    {
        None = 0x00,
        AutoZero = 0x01,
        AcquisitionStart = 0x02,
        ScanStart = 0x03,
        DiagnosisStart = 0x04,
        Stop = 0x05,
        ResetError = 0x06,
        ReadyInit = 0x07,
    }

    internal enum ExternalEdgeInput
    {
        None = 0x00,
        Rising = 0x01,
        Falling = 0x02,
    }

    internal enum ExternalLevelInput
    {
        Low = 0x00,
        High = 0x01,
    }

    internal enum Markout
    {
        Off = 0x00,
        On = 0x01,
        Pulse = 0x02,
    }

    /// <summary>
    /// From 0x03 on, the numbering differs from the pump State enum: here Scanning is 0x03 and
    /// Fault is 0x05, while there Pressure is 0x03 and Fault is 0x06.
    /// </summary>
    internal enum CurrentState
    {
        Initializing = 0x00,
        Ready = 0x01,
        Run = 0x02,
        Scanning = 0x03,
        Diagnosis = 0x04,
        Fault = 0x05,
    }

    internal enum ExternalContactOutput
    {
        Close = 0x00,
        Open = 0x01,
    }
}
