/*
 * Two work modes, automatic and manual, with ResourceEnumConverter attached as the enum's type
 * converter.
 */
using System.ComponentModel;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
	/// <summary>
	/// Перечисление режимов работы
	/// </summary>
	[TypeConverter(typeof(ResourceEnumConverter))]
	public enum TestVacuumSummarizingWorkMode
	{
		Automatic = 0,

		Manual = 1,
	}
}
