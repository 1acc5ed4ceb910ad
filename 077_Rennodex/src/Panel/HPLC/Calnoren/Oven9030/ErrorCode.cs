using System;

namespace Rennodex.Panel.HPLC.Calnoren.Oven9030 {
    /// <summary>
    /// Marked as Flags although the values run 1 to 8 in sequence, so combined values are
    /// ambiguous; for example 3 equals 1|2.
    /// </summary>
    [Flags]
    public enum ErrorCode {
        None = 0,
        InvalidConfig = 1,
        InvalidSetup = 2,
        InvalidService = 3,
        HighPressure = 4,
        LowPressure = 5,
        HighFlow = 6,
        LowFlow = 7,
        Leak = 8
    }
}
