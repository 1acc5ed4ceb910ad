using System.ComponentModel;

using Rennodex.Panel.Aggregator.Scheduler.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.MSD
{
	/// <summary>
	/// Действия для настройки детектора
	/// </summary>
	[TypeConverter(typeof(ResourceEnumConverter))]
	public enum MsdSetupAction
	{
		/// <summary>
		/// Диагностика
		/// </summary>
		Diagnostics = 0,

		/// <summary>
		/// Тюнинг
		/// </summary>
		Tune,
	}
}
