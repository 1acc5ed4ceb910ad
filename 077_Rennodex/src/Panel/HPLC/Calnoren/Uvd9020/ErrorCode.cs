/*
 * UVD 9020 error codes 0 to 6, from None through Power.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020 {
    public enum ErrorCode {
        None = 0,
        InvalidConfig = 1,
        InvalidSetup = 2,
        InvalidService = 3,
        D2LampError = 4,
        Leak = 5,
        Power = 6
    }
}
