/*
 * Pump 9010 mark-out settings: close, open, pulse or ignore, 0–3.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010 {
    public enum MarkoutState {
        ContactClose = 0,
        ContactOpen = 1,
        Pulse = 2,
        Ignore = 3
    }
}
