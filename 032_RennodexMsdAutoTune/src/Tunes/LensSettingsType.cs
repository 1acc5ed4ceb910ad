/*
 * Lists seven kinds of source and lens settings as plain enum names.
 */
namespace Rennodex.Msd.AutoTune.Tunes
{
    public enum LensSettingsType
    {
        ElectronsEnergy,
        ElectronLensVoltage,
        EmissionCurrent,
        Lens1Voltage,
        Lens2Voltage,
        Lens3Voltage,
        PrefilterOffset
    }
}
