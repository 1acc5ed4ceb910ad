/*
 * Outcome of running one operation item: the item, its status and a message, all set by the
 * constructor, while Section stays null until assigned separately.
 */
namespace Rennodex.Panel.SvcOps.Model
{
	public class ProcessingResult
	{
		public ProcessingResult(SmartOperationItem processingItem, ProcessingStatus status, string message)
		{
			ProcessingItem = processingItem;
			Status = status;
			Message = message;
		}

		public SmartOperationItem ProcessingItem { get; set; }
		public ProcessingStatus Status { get; set; }
		public string Message { get; set; }
		public SmartOperationItem Section { get; set; }
	}
}
