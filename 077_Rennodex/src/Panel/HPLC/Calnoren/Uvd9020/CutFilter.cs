/*
 * UVD 9020 cut filter setting: Auto 0, None 1, then filters 2–4.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020 {
    public enum CutFilter {
        Auto = 0,
        None = 1,
        First = 2,
        Second = 3,
        Holium = 4
    }
}
