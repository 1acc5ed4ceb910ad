namespace Rennodex.Panel.Aggregator.Scheduler.Model
{
	/// <summary>
	/// Перечисление состояний события.
	/// </summary>
	public enum SchedulerEventStatus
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
	}
}
