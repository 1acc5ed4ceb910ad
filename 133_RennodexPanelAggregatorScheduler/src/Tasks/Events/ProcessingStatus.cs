namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events
{
	/// <summary>
	/// Статус результата вычислений
	/// </summary>
	public enum ProcessingStatus
	{
		/// <summary>
		/// Успешно
		/// </summary>
		Succided = 0x00,

		/// <summary>
		/// Ошибка
		/// </summary>
		Error= 0x01,

		/// <summary>
		/// Неуспешное
		/// </summary>
		Failed = 0x02,
	}
}
