/*
 * Oven 9030 input level: LevelLow is 0, LevelHigh is 1.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Oven9030 {
    public enum InputLevel {
        LevelLow = 0,
        LevelHigh = 1
    }
}
