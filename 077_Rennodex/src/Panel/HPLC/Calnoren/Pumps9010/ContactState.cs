/*
 * Pump 9010 contact state: Close is 0, Open is 1.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010 {
    public enum ContactState {
        Close = 0,
        Open = 1
    }
}
