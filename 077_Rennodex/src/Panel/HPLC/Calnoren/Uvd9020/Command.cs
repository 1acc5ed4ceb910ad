/*
 * UVD 9020 command codes, from None at 0 through ReadyInit at 7, in declaration order.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020 {
    public enum Command {
        None = 0,
        AutoZero = 1,
        AcquisitionStart = 2,
        ScanStart = 3,
        DiagnosisStart = 4,
        Stop = 5,
        ResetError = 6,
        ReadyInit = 7
    }
}
