namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010 {
    /// <summary>
    /// Pump error codes with sequential values, as the oven's.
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
