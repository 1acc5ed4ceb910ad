/*
 * Oven 9030 instrument states, numbered from Initializing at 0 through 7 in declaration order.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Oven9030 {
    public enum InstrumentState {
        Initializing = 0,
        Ready = 1,
        Run = 2,
        Pressure = 3,
        Diagnosis = 4,
        Halt = 5,
        Fault = 6,
        Puging = 7
    }
}
