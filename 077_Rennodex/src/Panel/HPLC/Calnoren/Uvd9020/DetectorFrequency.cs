/*
 * UVD 9020 detector frequency choices F1, F5, F10 and F50, coded 0–3.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020 {
    public enum DetectorFrequency {
        F1 = 0,
        F5 = 1,
        F10 = 2,
        F50 = 3
    }
}
