/*
 * Exposes a simulated signal as an array of sample values.
 */
namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers;

public interface ISignalSimulator
{
    double[] Buffer { get; }
}
