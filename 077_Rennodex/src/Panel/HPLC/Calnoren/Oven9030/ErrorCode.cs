namespace Rennodex.Panel.HPLC.Calnoren.Oven9030 {
    /// <summary>
    /// Oven error codes with sequential values, one code per report, as the pump's.
    /// </summary>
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
