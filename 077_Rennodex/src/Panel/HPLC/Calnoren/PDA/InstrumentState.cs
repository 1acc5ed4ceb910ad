/*
 * PDA instrument states, Initializing 0 through 7, with the same values as the oven's.
 */
namespace Rennodex.Panel.HPLC.Calnoren.PDA {
    enum InstrumentState {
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
