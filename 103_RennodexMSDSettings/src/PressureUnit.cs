/*
 * Lists pressure units, with Ignore as the zero value.
 */
namespace Rennodex.MSD.Settings {
    public enum PressureUnit {
        Ignore = 0,
        mTorr = 1,
        Pa = 2,
        bar = 3
    }
}
