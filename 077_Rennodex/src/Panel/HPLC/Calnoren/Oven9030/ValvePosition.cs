/*
 * Oven 9030 valve position: Position1 is 0, Position2 is 1.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Oven9030 {
    public enum ValvePosition {
        Position1 = 0,
        Position2 = 1
    }
}
