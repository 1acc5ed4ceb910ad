/*
 * Oven fault bits that combine as flags: ERR_FAN | WARN_DOOROPEN gives 130, and Ok (0) means no
 * bit is set.
 */
using System;

namespace Rennodex.VirtualChromatograph.Rennodex.Oven
{
    /// <summary>
    /// Перечисление кодов ошибок
    /// </summary>
    [Flags]
    internal enum ErrorCode
    {
        Ok = 0,
        ERR_OVERTEMP = 1,
        ERR_FAN = 2,
        ERR_LEAKAGE = 4,
        ERR_PLTPWR = 8,
        ERR_HEATPWR = 16,
        ERR_SYSPWR = 32,
        ERR_DIAG = 64,
        WARN_DOOROPEN = 128,
    }
}
