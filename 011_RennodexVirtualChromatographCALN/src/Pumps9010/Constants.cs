/*
 * Named codes for the Pumps9010 device. They cover a public set of event names and internal sets
 * for message types, operating states, input levels, switch outputs, pump types, error codes,
 * commands, start-input edges and contacts. Each internal enum gives explicit hex values from 0x00
 * up to at most 0x09, so their integers stay fixed even if members are reordered.
 */
namespace Rennodex.VirtualChromatograph.CALNOREN.Pumps9010
{
    /// <summary>
    /// Members take implicit values counting from zero in declaration order, so State is 0 and
    /// ErrorNone is 9. These numbers do not line up with ErrorCode, where None is 0x00, so a cast
    /// between the two would not match names.
    /// </summary>
    public enum Message
    {
        State,

        ExtInStart,
        ExtInReady,
        ExtInNotReady,

        ExtOutMarkoutOff,
        ExtOutMarkoutOn,
        ExtOutMarkoutPulse,

        ExtOutReady,
        ExtOutNotReady,

        ErrorNone,
        ErrorInvalidConfig,
        ErrorInvalidSetup,
        ErrorInvalidService,
        ErrorHighPressure,
        ErrorLowPressure,
        ErrorHighFlow,
        ErrorLowFlow,
        ErrorLeak,
    }

    internal enum MessageType
    {
        State = 0x01,
        ExternalIn = 0x02,
        ExternalOut = 0x03,
        Error = 0x04,
    }

    internal enum State
    {
        Initializing = 0x0,
        Ready = 0x01,
        Run = 0x02,
        Pressure = 0x03,
        Diagnosis = 0x04,
        Halt = 0x05,
        Fault = 0x06,
        Purging = 0x07,
    }

    internal enum InputState
    {
        LevelLow = 0x00,
        LevelHigh = 0x01,
    }

    internal enum SwitchState
    {
        Off = 0x00,
        On = 0x01,
        Pulse = 0x02,
        Ignore = 0x03,
    }

    internal enum PumpType
    {
        Quaternary = 0x00,
        Binary = 0x01,
        Isocratic = 0x02,
    }

    internal enum ErrorCode
    {
        None = 0x00,
        InvalidConfig = 0x01,
        InvalidSetup = 0x02,
        InvalidService = 0x03,
        HighPressure = 0x04,
        LowPressure = 0x05,
        HighFlow = 0x06,
        LowFlow = 0x07,
        Leak = 0x08,
    }

    internal enum Command
    {
        None = 0x00,
        SetOrInitFlow = 0x01,
        SetPressure = 0x02,
        GradientStart = 0x03,
        Stop = 0x04,
        HaltPumping = 0x05,
        DiagnosisStart = 0x06,
        SetPressureZero = 0x07,
        ResetError = 0x08,
        Purge = 0x09,
    }

    internal enum StartInput
    {
        None = 0x00,
        RisingEdge = 0x01,
        FallingEdge = 0x02,
    }

    internal enum ContactState
    {
        Close = 0x00,
        Open = 0x01,
    }

    /// <summary>
    /// Uses the same numbers as SwitchState, from ContactClose at 0x00 through Ignore at 0x03, with
    /// contact names in place of Off and On.
    /// </summary>
    internal enum MarkoutState
    {
        ContactClose = 0x00,
        ContactOpen = 0x01,
        Pulse = 0x02,
        Ignore = 0x03,
    }
}
