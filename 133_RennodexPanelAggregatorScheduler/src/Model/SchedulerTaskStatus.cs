using System.ComponentModel;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Model
{
	/// <summary>
	/// Состояние задания.
	/// </summary>
	[TypeConverter(typeof(ResourceEnumConverter))]
	public enum SchedulerTaskStatus
	{
		/// <summary>
		/// Ожидание.
		/// </summary>
		Waiting = 0,
		/// <summary>
		/// Выполняется.
		/// </summary>
		Processing = 1,
		/// <summary>
		/// Завершено выполнение.
		/// </summary>
		Finished = 2,
		/// <summary>
		/// Выполнение запрещено.
		/// </summary>
		Disabled = 3,
		/// <summary>
		/// Выполнение пропущено.
		/// </summary>
		Missed = 4,
		/// <summary>
		/// Выполнение прервано.
		/// </summary>
		Interrupted = 5,
		/// <summary>
		/// Выполняется прерывание выполнения.
		/// </summary>
		Interrupting = 6,
	}
}
