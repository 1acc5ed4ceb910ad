using System.Runtime.Serialization;

namespace PowerMonitor.Interfaces
{
	/// <summary>
	/// The physical battery charge status of the system power.
	/// </summary>
	[DataContract]
    [System.Flags]
	public enum ChargeStatus
	{
		/// <summary>
		/// The battery charge level is high.
		/// </summary>
        [EnumMember]
		High = 1,

		/// <summary>
		/// The battery charge level is low.
		/// </summary>
		[EnumMember]
		Low = 2,

		/// <summary>
		/// The battery is about to be exhausted.
		/// </summary>
		[EnumMember]
		Critical = 4,

		/// <summary>
		/// The battery is being charged.
		/// </summary>
		[EnumMember]
		Charging = 8,

		/// <summary>
		/// No system battery.
		/// </summary>
		[EnumMember]
		NoSystemBattery = 128,

		/// <summary>
		/// The battery charge status is unknown.
		/// </summary>
		[EnumMember]
		Unknown = 255,
    }
}
