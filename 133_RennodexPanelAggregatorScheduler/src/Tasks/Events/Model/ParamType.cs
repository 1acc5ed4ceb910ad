using System.ComponentModel;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
	/// <summary>
	/// Перечисление типов эвристических параметров.
	/// </summary>
	[TypeConverter(typeof(ResourceEnumConverter))]
	public enum ParamType
	{
		/// <summary>
		/// Задаваемый.
		/// </summary>
		Assigned = 0,

		/// <summary>
		/// Измеряемый.
		/// </summary>
		Measured = 1
	}
}
