/*
 * Error codes and operating states reported by a conductometric detector, numbered in declaration
 * order.
 */
namespace Rennodex.Panel.HPLC.Rennodex.ConductometricDetector
{
    public enum ErrorCode
    {
        None = 0,
        InitializationError = 1,
        HighTemperature = 2,
        SignalTooHigh = 3,
    }

    public enum InstrumentState
    {
        Analysis,
        Ready,
        Preparing,
        Error,
    }
}
