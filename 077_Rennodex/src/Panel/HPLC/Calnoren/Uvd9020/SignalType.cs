/*
 * UVD 9020 signal kinds: absorbency, voltage, reference light intensity or sample light intensity.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020 {
    public enum SignalType {
        Absorbency = 0,
        Voltage = 1,
        ReferenceLightIntensity = 2,
        SampleLightIntensity = 3
    }
}
