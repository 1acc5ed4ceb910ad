/*
 * Oven 9030 mark-out settings: close, open, pulse or ignore.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Oven9030 {
    public enum MarkOut {
        ContactClose = 0,
        ContactOpen = 1,
        Pulse = 2,
        Ignore = 3
    }
}
