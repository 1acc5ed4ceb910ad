using System.ComponentModel;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Common
{
    /// <summary>
    /// The converter supplies display text for the values.
    /// </summary>
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum ConnectionType
    {
        Tcp,
        Com,
        LanUdp,
        ERNM3Net,

        // Other names the plugins use for the same links.
        TCP = Tcp,
        Eth = Tcp,
        Ethernet = Tcp,
        COM = Com,
        ComPort = Com,
        Serial = Com,
        SerialPort = Com,
        Rs232 = Com
    }
}
