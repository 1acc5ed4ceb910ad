/*
 * Pump 9010 command codes 0 to 9, covering flow, pressure, gradient, stop, halt, diagnosis, zero,
 * error reset and purge.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010 {
    public enum Command {
        None = 0,
        SetOrInitFlow = 1,
        SetPressure = 2,
        GradientStart = 3,
        Stop = 4,
        HaltPumping = 5,
        DiagnosisStart = 6,
        SetPressureZero = 7,
        ResetError = 8,
        Purge = 9
    }
}
