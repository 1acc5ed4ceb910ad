/*
 * Pump 9010 switch settings: Off, On, Pulse or Ignore, 0–3.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010 {
    public enum SwitchState {
        Off = 0,
        On = 1,
        Pulse = 2,
        Ignore = 3
    }
}
