/*
 * UVD 9020 channel auto-offset trigger: none, wavelength change or polarity change.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020 {
    public enum ChannelAutoOffset {
        None = 0,
        ChangingWavelength = 1,
        ChangingPolarity = 2
    }
}
