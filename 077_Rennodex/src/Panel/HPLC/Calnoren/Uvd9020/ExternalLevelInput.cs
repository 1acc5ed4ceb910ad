/*
 * UVD 9020 external level input: Low 0, High 1.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020 {
    public enum ExternalLevelInput {
        Low = 0,
        High = 1
    }
}
