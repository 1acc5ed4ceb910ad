/*
 * Error signal states, where the default value 0 means On.
 */
namespace Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.GlobalError
{
    

    /// <summary>
    /// Значение сигнала
    /// </summary>
    public enum ErrorSignalMeaning
    {
        On = 0,
        Off = 1,
    }
}
