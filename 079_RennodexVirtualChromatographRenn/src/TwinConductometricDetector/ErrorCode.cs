/*
 * Detector fault bits for each cell that combine as flags: OverheatCell1 | LeakCell2 gives 66, and
 * None (0) means no fault.
 */
using System;

namespace Rennodex.VirtualChromatograph.Rennodex.TwinConductometricDetector
{
    /// <summary>
    /// Перечисление кодов ошибок
    /// </summary>
    [Flags]
    internal enum ErrorCode
    {
        None = 0,
        Diagnostic = 1,
        OverheatCell1 = 2,
        OverheatCell2 = 4,
        RangeCell1 = 8,
        RangeCell2 = 16,
        LeakCell1 = 32,
        LeakCell2 = 64,
        NoCells = 128
    }
}
