/*
 * Oven 9030 input edge choice: none, rising or falling, 0–2.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Oven9030 {
    public enum InputEdge {
        None = 0,
        RisingEdge = 1,
        FallingEdge = 2,
    }
}
