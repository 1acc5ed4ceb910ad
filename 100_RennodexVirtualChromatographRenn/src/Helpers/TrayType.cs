/*
 * Names two tray kinds; values start at one, so the default value zero matches neither.
 */
namespace Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler.LASDataManager2.Helpers
{
    public enum TrayType
    {
        Standard = 0x01,
        Medical = 0x02
    }
}
