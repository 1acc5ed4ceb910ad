namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.MSD
{
	/// <summary>
	/// Вид оповещения
	/// </summary>
	public enum NotificationType
	{
		/// <summary>
		/// Не оповещать
		/// </summary>
		None = 0,

		/// <summary>
		/// Оповещать по почте
		/// </summary>
		Email,

		/// <summary>
		/// Оповещать по мобильной связи
		/// </summary>
		SMS,
	}
}
