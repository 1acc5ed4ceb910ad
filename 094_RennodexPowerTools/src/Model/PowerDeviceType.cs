namespace Rennodex.PowerTools.Model
{
	public enum PowerDeviceType
	{
		/// <summary>
		/// The cast to byte in SettingsPacket makes the declaration order the wire values, 0..3, so
		/// reordering breaks the protocol.
		/// </summary>
		Standard,
		/// <summary>
		/// The system's own supply: on the Linux panel the HID UPS (PowerSettings.UpsFileName).
		/// </summary>
		Hid = Standard,
		Ippon,
		Ermak,
		Rucelf
	}
}
