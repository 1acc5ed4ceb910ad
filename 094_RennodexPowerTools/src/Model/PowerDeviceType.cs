namespace Rennodex.PowerTools.Model
{
	public enum PowerDeviceType
	{
		/// <summary>
		/// The cast to byte in SettingsPacket makes the declaration order the wire values, 0..3, so
		/// reordering breaks the protocol.
		/// </summary>
		Standard,
		Ippon,
		Ermak,
		Rucelf
	}
}
