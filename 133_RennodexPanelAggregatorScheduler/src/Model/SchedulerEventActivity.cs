using System.ComponentModel;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Model
{
	/// <summary>
	/// Поведение активности события
	/// </summary>
	[TypeConverter(typeof(ResourceEnumConverter))]
	public enum SchedulerEventActivity
	{
		/// <summary>
		/// Время от времени.
		/// </summary>
		Execute = 0,
		/// <summary>
		/// Только один раз.
		/// </summary>
		ExecuteOnce = 1,
		/// <summary>
		/// Отключен.
		/// </summary>
		DoNotExecute = 2,
	}
}
