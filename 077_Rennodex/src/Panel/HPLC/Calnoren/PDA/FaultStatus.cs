/*
 * PDA status codes 0 to 18 in declaration order: Ready is 0, Initialization and Analysis are 17
 * and 18, and codes 15 and 16 have only the names E15 and E16.
 */
namespace Rennodex.Panel.HPLC.Calnoren.PDA {
    enum FaultStatus {
        Ready = 0,
        Leak = 1,
        ExternalDeviceError = 2,
        ForcedAlarmSignaling = 3,
        D2LampError = 4,
        WLampLowIntensity = 5,
        ExcessiveDarkCurrent = 6,
        ExcessiveIntensity = 7,
        WavelengthCalibrationError = 8,
        WavelengthError = 9,
        LampDControlError = 10,
        LampWLowIntensity = 11,
        Overheating = 12,
        PowerError = 13,
        LowEmissionIntensity = 14,
        E15 = 15,
        E16 = 16,
        Initialization = 17,
        Analysis = 18
    }
}
