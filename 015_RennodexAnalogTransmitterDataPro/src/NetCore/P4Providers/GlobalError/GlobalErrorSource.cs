/*
 * Names the part of the system that a global error comes from.
 */
namespace Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.GlobalError
{
    public enum GlobalErrorSource
    {
        Analytic,
        ControlPanel,
        AnalogTransmitter
    }
}
