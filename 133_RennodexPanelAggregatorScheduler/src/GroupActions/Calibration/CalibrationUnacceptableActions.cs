using System.ComponentModel;

using Rennodex.Panel.Aggregator.Scheduler.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.GroupActions.Calibration
{
	/// <summary>
	/// Действия при неприемлемом результате алгоритма поиска массы 
	/// </summary>
	[TypeConverter(typeof(ResourceEnumConverter))]
	public enum CalibrationUnacceptableActions
	{
		/// <summary>
		/// Повтор всех измерений 
		/// </summary>
		RepeatAll = 0,

		/// <summary>
		/// Повтор только последнего измерения 
		/// </summary>
		RepeatLast,

		/// <summary>
		/// Остановка обработки последовательности 
		/// </summary>
		StopSequence
	}
}
