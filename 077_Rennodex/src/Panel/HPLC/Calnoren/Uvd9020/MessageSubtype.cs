/*
 * UVD 9020 message subtypes whose values restart at 0 in each group, so names share values:
 * D2LampOff, WLampOff, StateAutoZero and MarkoutOff are all 0.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020 {
    public enum MessageSubtype {
        D2LampOff = 0,
        D2LampOn = 1,
        D2LampFail = 2,

        WLampOff = 0,
        WLampOn = 1,

        StateAutoZero = 0,
        StateLamp = 1,
        StateChart = 2,
        StateStart = 3,
        StateStop = 4,
        StateReady = 5,
        StateNotReady = 6,

        MarkoutOff = 0,
        MarkoutOn = 1,
        MarkoutPulse = 2,
        MarkoutReady = 3,
        MarkoutNotReady = 4,


    }
}
