/*
 * Declares the internal enumerations for oven commands, valve positions, instrument states, input
 * edges and levels, contact states, mark output modes, message types and error codes.
 */
using System;

namespace Rennodex.VirtualChromatograph.CALNOREN.Oven9030
{
    internal enum Command
    {
        /// <summary>
        /// None is the zero value, so an unset Command reads as None.
        /// </summary>
        None,
        SetOrInitTemp,
        Run,
        DiagnosisStart,
        ServiceStart,
        Stop,
        HaltHeating,
        ResetError,
    }

    internal enum ValvePosition
    {
        Position1,
        Position2,
    }

    internal enum InstrumentState
    {
        Initializing,
        Ready,
        Run,
        Pressure,
        Diagnosis,
        Halt,
        Fault,
        Puging,
    }

    internal enum InputEdge
    {
        None,
        RisingEdge,
        FallingEdge,
    }

    internal enum ContactState
    {
        Close,
        Open,
    }

    internal enum InputLevel
    {
        LevelLow,
        LevelHigh,
    }

    internal enum MarkOut
    {
        ContactClose,
        ContactOpen,
        Pulse,
        Ignore,
    }

    internal enum MessageType
    {
        /// <summary>
        /// Numbering starts at 1, so Error is 4 and a default of 0 matches no member.
        /// </summary>
        State = 1,
        ExternalIn,
        ExternalOut,
        Error,
    }

    internal enum ErrorCode
    {
        /// <summary>
        /// None is 0, the default for an unset ErrorCode.
        /// </summary>
        None = 0,
        InvalidConfig = 1,
        InvalidSetup = 2,
        InvalidService = 3,
        HighPressure = 4,
        LowPressure = 5,
        HighFlow = 6,
        LowFlow = 7,
        Leak = 8,
    }
}
