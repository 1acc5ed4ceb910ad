/*
 * Pump command codes, with explicit values 1 to 7, so no member has the value zero.
 */
namespace Rennodex.VirtualChromatograph.Rennodex.Pump
{
    internal enum Command
    {
        CommandStartAnalysis = 1,
        CommandStopAnalysis = 2,
        CommandStartPrime = 3,
        CommandStopPrime = 4,
        CommandResetErrors = 5,
        FactoryCalibrationOn = 6,
        FactoryCalibrationOff = 7
    }
}
