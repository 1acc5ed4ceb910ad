/*
 * Detector states; Analysis is zero, so an unset value reads as Analysis.
 */
namespace Rennodex.VirtualChromatograph.Rennodex.TwinConductometricDetector
{
    internal enum InstrumentState
    {
        Analysis, Ready, Preparing, Error
    }
}
