namespace Rennodex.ModBus
{
    public enum ModBusType
    {
        /// <summary>
        /// Connection work with TCP/IP protocol
        /// </summary>
        Tcp,

        /// <summary>
        /// Connection work with Serial Port
        /// </summary>
        Rtu,

        /// <summary>
        /// Transport not set or not recognised, neither TCP nor serial.
        /// </summary>
        Unknown,
    }
}
