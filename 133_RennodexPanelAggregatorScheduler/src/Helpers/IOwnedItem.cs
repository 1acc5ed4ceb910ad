/*
 * Contract for an item whose owner object can be read and replaced.
 */
namespace Rennodex.Panel.Aggregator.Scheduler.Helpers
{
	public interface IOwnedItem
	{
		object Owner { get; set; }
	}
}
