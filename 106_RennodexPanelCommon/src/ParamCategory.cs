using System;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// Bit flags; None is bit 0, not zero, so None can be combined with other flags.
    /// </summary>
    [Flags]
    public enum ParamCategory
    {
        None = 1 << 0,
        Config = 1 << 1,
        Expert = 1 << 2,
        State = 1 << 3,
        Info = 1 << 4,
        Session = 1 << 5,
        Diagnostic = 1 << 6,
        Message = 1 << 7,
        Mode = 1 << 8,
        Ignition = 1 << 9,
        Cooling = 1 << 10,
        Group = 1 << 11,
        Postrun = 1 << 12,
        AlarmMessage = 1 << 13,
        HiddenMessage = 1 << 14,

        /// <summary>
        /// 0xffff covers the low 16 bits, so every category up to HiddenMessage is included.
        /// </summary>
        All = 0xffff
    }
}
