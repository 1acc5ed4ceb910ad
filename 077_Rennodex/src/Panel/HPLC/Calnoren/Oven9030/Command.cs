/*
 * Oven 9030 command codes, from None at 0 through ResetError at 7.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Oven9030 {
    public enum Command {
        None = 0,
        SetOrInitTemp = 1,
        Run = 2,
        DiagnosisStart = 3,
        ServiceStart = 4,
        Stop = 5,
        HaltHeating = 6,
        ResetError = 7
    }
}
