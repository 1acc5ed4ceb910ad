using System.ComponentModel;

using Rennodex.Panel.Aggregator.Scheduler.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.MSD
{
	/// <summary>
	/// Действия при нарушениях с массспектрометром
	/// </summary>
	[TypeConverter(typeof(ResourceEnumConverter))]
	public enum TroubleAction
	{
		/// <summary>
		/// Остановить дальнейшую последовательность
		/// </summary>
		StopSequence = 0,

		/// <summary>
		/// Продолжить последовательность
		/// </summary>
		ContinueSequence,
	}
}
