/*
 * UVD 9020 external edge input: none, rising or falling, 0–2.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020 {
    public enum ExternalEdgeInput {
        None = 0,
        Rising = 1,
        Falling = 2
    }
}
