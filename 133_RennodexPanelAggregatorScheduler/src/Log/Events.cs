/*
 * Named observable collection of Event, used as a sequence's event list.
 */
using System.Collections.ObjectModel;

namespace Rennodex.Panel.Aggregator.Scheduler.Log
{
    public class Events : ObservableCollection<Event>
    {
    }
}
