namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
	/// <summary>
	/// Элемент вычислений возможно аннулирования процесса их обработки. 
	/// </summary>
	public interface IInterruptibleProcessingItem
	{
		/// <summary>
		/// Прервать выполнение
		/// </summary>
		void Interrupt();
	}
}
