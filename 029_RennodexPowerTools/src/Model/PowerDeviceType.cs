namespace Rennodex.PowerTools.Model
{
    public enum PowerDeviceType
    {
        /// <summary>
        /// Stored in SettingsPacket as one byte, so the order of members is part of the wire
        /// format.
        /// </summary>
        Standard,
        Ippon,
        Ermak,
        /// <summary>
        /// ИБП Ruckelf RUS-UPS-N-900, протокол ModBus RTU, 9600 8N1, адрес 1
        /// </summary>
        Rucelf,
    }
}
