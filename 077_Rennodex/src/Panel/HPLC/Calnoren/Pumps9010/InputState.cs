/*
 * Pump 9010 input level: LevelLow is 0, LevelHigh is 1.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010 {
    public enum InputState {
        LevelLow = 0,
        LevelHigh = 1
    }
}
