/*
 * Pump 9010 start input trigger: none, rising or falling edge.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010 {
    public enum StartInput {
        None = 0,
        RisingEdge = 1,
        FallingEdge = 2,
    }
}
