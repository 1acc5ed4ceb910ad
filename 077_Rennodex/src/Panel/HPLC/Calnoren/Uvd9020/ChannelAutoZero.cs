/*
 * UVD 9020 channel auto-zero trigger: none, acquisition start or wavelength change.
 */
namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020 {
    public enum ChannelAutoZero {
        None = 0,
        StartingAcquisition = 1,
        ChangingWavelength = 2,
    }
}
