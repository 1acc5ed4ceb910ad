/*
 * UVD 9020 mark-out output: Off 0, On 1, Pulse 2.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020 {
    public enum Markout {
        Off = 0,
        On = 1,
        Pulse = 2
    }
}
