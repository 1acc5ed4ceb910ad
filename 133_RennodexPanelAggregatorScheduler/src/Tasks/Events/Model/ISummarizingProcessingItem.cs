/*
 * Contract for an item that summarizes processing results for a scheduler task and reports the
 * outcome as a boolean.
 */
using Rennodex.Panel.Aggregator.Scheduler.Model;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
	/// <summary>
	/// Елемент обработки подвёдение итогов
	/// </summary>
	public interface ISummarizingProcessingItem
	{
		bool Summarize(ProcessingResults processingResults, SchedulerManager manager, SchedulerTask task);
	}
}
