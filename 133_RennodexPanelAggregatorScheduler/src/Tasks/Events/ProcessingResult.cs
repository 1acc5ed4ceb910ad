/*
 * Holds the outcome of one processing step: the step, its status and a message. ProcessingResults
 * is an observable list of these, so bound views update as results are added.
 */
using System.Collections.ObjectModel;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model;
using Rennodex.Panel.Common.Helpers;
namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events
{
	public class ProcessingResult
	{
		public ProcessingResult(ProcessingItem processingItem, ProcessingStatus status, string message)
		{
			ProcessingItem = processingItem;
			Status = status;
			Message = message;
		}

		public ProcessingItem ProcessingItem { get; set; }
		public ProcessingStatus Status { get; set; }
		public string Message { get; set; }
		/// <summary>
		/// Not set by the constructor, so it stays null until a caller assigns it.
		/// </summary>
		public ProcessingSection Section { get; set; }
	}

	public class ProcessingResults : ObservableCollection<ProcessingResult>
	{
	}
}
