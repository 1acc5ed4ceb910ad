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
        Raw = 'b'
    }

    public enum ParamType : int
    {
        /// <summary>
        /// Zero means the frame carries no kind byte at all.
        /// </summary>
        Sample = 0,
        Config = (int) '=',
        Regime = (int) '~',
        Target = (int) '*',
        Warning = (int) '!',
        Counter = (int) '+',
        Remove = (int) '&',
        Info = (int) '#'
    }
}
