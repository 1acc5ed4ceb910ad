using System;

namespace Rennodex.Panel.CommonPM3
{
    /// <summary>
    /// Each value equals the marker character written into the frame as the type byte.
    /// </summary>
    public enum DataType : int
    {
        FloatAsString = 'f',
        Float = 'F',
        IntegerAsString = 'i',
        Integer = 'I',
        String = 's',
        Raw = 'b',
        /// <summary>
        /// The discovery reply's name for String (the emulators send the same reply with String).
        /// </summary>
        St = String
    }

    public enum ParamType : int
    {
        /// <summary>
        /// Zero means the frame carries no kind byte at all.
        /// </summary>
        Sample = 0,
        Config = '=',
        Regime = '~',
        Target = '*',
        Warning = '!',
        Counter = '+',
        Remove = '&',
        Info = '#',
        /// <summary>
        /// Names that the discovery reply and the address change give to Config (the emulators send the same
        /// SerialNumber and IPAddr commands as Config).
        /// </summary>
        numReadOnlyProperty = Config,
        NetworkSettings = Config,
        Set = Config,
        /// <summary>
        /// Names that the PM3-based HPLC instruments (097) give to the same kinds.
        /// </summary>
        Measured = Sample,
        Assigned = Config,
        ControlledAssigned = Regime,
        IntegralControlled = Target,
        Bool = Warning,
        Error = Remove,
        Bound = Info,
        /// <summary>
        /// The kinds the MSD diagnostics packet writes: its header param (its Assigned) and each reading.
        /// </summary>
        Multiple = Config,
        None = Sample
    }
}
