namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    /// <summary>
    /// Fault codes of the detector's status field (FaultStatus), as the panel's driver reads them.
    /// </summary>
    internal enum ErrorCode
    {
        NoFaultMessages = 0,
        LeakDetecterOperated = 1,
        ThirdPartyDeviceError = 2,
        DeuteriumLampIgnFail = 4,
        WLampLowStep1 = 5,
        ExcessiveDarkCurrent = 6,
        ExcessiveLightCurrent = 7,
        WavelengthCalibrationError = 8,
        WavelengthAccuracyError = 9,
        DeuteriumLampManagementError = 10,
        WLampLowStep2 = 11,
        Overheat = 12,
        PowerFail = 13,
        LowLightUp = 14,
        LeakDetecterOperatedConfirm = 19
    }
}
