/*
 * Oven 9030 contact state: Close is 0, Open is 1.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Oven9030 {
    public enum ContactState {
        Close = 0,
        Open = 1
    }
}
