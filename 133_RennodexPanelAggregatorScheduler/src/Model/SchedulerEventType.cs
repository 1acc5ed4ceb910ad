using System.ComponentModel;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Model
{
	/// <summary>
	/// Тип события
	/// </summary>
	[TypeConverter(typeof(ResourceEnumConverter))]
	public enum SchedulerEventType
	{
		/// <summary>
		/// По окончании анализа.
		/// </summary>
		Ready = 0,
		/// <summary>
		/// По времени.
		/// </summary>
		Time = 1,
	}
}
