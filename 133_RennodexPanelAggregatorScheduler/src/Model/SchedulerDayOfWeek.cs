using System;
using System.ComponentModel;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Model
{
	/// <summary>
	/// Перечисление дней недели
	/// </summary>
	[Serializable]
	[Flags]
	[TypeConverter(typeof(ResourceEnumConverter))]
	public enum SchedulerDayOfWeek
	{
		/// <summary>
		/// Понедельник.
		/// </summary>
		Monday = 1,
		/// <summary>
		/// Вторник.
		/// </summary>
		Tuesday = 2,
		/// <summary>
		/// Среда.
		/// </summary>
		Wednesday = 4,
		/// <summary>
		/// Четверг.
		/// </summary>
		Thursday = 8,
		/// <summary>
		/// Пятница.
		/// </summary>
		Friday = 16,
		/// <summary>
		/// Суббота.
		/// </summary>
		Saturday = 32,
		/// <summary>
		/// Воскресенье.
		/// </summary>
		Sunday = 64,
	}
}
