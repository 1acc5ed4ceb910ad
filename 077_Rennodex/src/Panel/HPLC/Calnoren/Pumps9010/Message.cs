/*
 * Flat pump 9010 message codes 0 to 17: State first, then the external-input, external-output and
 * error messages. Error codes 9 to 17 follow ErrorCode 0 to 8 in the same order.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010 {
    public enum Message {
        State = 0,
        ExtInStart = 1,
        ExtInReady = 2,
        ExtInNotReady = 3,
        ExtOutMarkoutOff = 4,
        ExtOutMarkoutOn = 5,
        ExtOutMarkoutPulse = 6,
        ExtOutReady = 7,
        ExtOutNotReady = 8,
        ErrorNone = 9,
        ErrorInvalidConfig = 10,
        ErrorInvalidSetup = 11,
        ErrorInvalidService = 12,
        ErrorHighPressure = 13,
        ErrorLowPressure = 14,
        ErrorHighFlow = 15,
        ErrorLowFlow = 16,
        ErrorLeak = 17
    }
}
