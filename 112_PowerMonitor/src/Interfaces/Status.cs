using System.Runtime.Serialization;

namespace PowerMonitor.Interfaces
{
	/// <summary>
	/// The physical connection state of the system power.
	/// </summary>
	[DataContract]
	public enum Status
	{
		/// <summary>
		/// The system is not powered through an AC line.
		/// </summary>
		[EnumMember]
		Offline = 0,

		/// <summary>
		/// The system is powered through an AC line.
		/// </summary>
		[EnumMember]
		Online = 1,

		/// <summary>
		/// The system power status is unknown.
		/// </summary>
		[EnumMember]
		Unknown = 255,
	}
}
