namespace Rennodex.Panel.Aggregator.Scheduler.Model
{
	/// <summary>
	/// Результат выполнения группового действия
	/// </summary>
	public enum SchedulerGroupActionResult
	{
		/// <summary>
		/// Успешное выполнение
		/// </summary>
		Success = 0,

		/// <summary>
		/// Повторить выполнение
		/// </summary>
		Repeat = 1,

		/// <summary>
		/// Остановка выполнения
		/// </summary>
		Stop = 2
	}
}
