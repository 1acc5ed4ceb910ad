/*
 * Request codes and state values for the RID9170 device.
 */
namespace Rennodex.VirtualChromatograph.CALNOREN.RID9170
{
    /// <summary>
    /// Each value is the code of a single ASCII character, so StartRequest is 'S' (0x53) and
    /// OutputRequest is a space (0x20).
    /// </summary>
    enum Requests
    {
        TemperatureRequest = (byte)'T',
        OpticalBalanceRequest = (byte)'B',
        OutputRequest = (byte)' ',
        InverseRequest = (byte)'N',
        AutozeroRequest = (byte)'Z',
        StartRequest = (byte)'S',
        StopRequest = (byte)'H',
        ModelRequest = (byte)'I',
        PurgeOnOffRequest = (byte)'P',
        TempOnOffRequest = (byte)'O',
        FrequencyRequest = (byte)'R',
        UpTemperatureRequest = (byte)'U',
    }

    enum CurrentState
    {
        Initializing,
        Ready,
        Run,
        Purge,
        /// <summary>
        /// PurgeOn aliases Purge at 3, so Invalid becomes 4, and ToString on 3 may return either
        /// name.
        /// </summary>
        PurgeOn = Purge,
        Invalid,
    }
}
