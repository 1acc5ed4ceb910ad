namespace Rennodex.Panel.Aggregator.Scheduler.Model
{
	/// <summary>
	/// Tasks bound to a particular start channel.
	/// </summary>
	public interface IStartChannelDependentTask
	{
		/// <summary>
		/// Канал старта
		/// </summary>
		int StartChannel { get; }
	}
}
