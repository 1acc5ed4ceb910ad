namespace Rennodex.Panel.Aggregator.Scheduler.Model
{
	/// <summary>
	/// Состояние планировщика.
	/// </summary>
	public enum SchedulerStateState
	{
		/// <summary>
		/// Нет состояния.
		/// </summary>
		None = 0,
		/// <summary>
		/// Работает.
		/// </summary>
		Working = 1,
		/// <summary>
		/// Приостановлен.
		/// </summary>
		Paused = 2,
		/// <summary>
		/// Завершён.
		/// </summary>
		Finished = 3,
		/// <summary>
		/// Остановлен.
		/// </summary>
		Stopped = 4,
		/// <summary>
		/// Прерван.
		/// </summary>
		Aborted = 5,
	}
}
