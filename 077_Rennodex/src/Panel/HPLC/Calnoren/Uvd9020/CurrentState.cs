/*
 * UVD 9020 states, from Initializing at 0 through Fault at 5.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020 {
    public enum CurrentState {
        Initializing = 0,
        Ready = 1,
        Run = 2,
        Scanning = 3,
        Diagnosis = 4,
        Fault = 5
    }
}
