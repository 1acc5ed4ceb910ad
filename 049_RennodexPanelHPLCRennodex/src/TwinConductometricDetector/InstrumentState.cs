/*
 * Operating states of a twin conductometric detector, valued 0 to 3 in order.
 */
namespace Rennodex.Panel.HPLC.Rennodex.TwinConductometricDetector
{
    public enum InstrumentState
    {
        Analysis,
        Ready,
        Preparing,
        Error,
    }
}
