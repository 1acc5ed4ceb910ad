/*
 * Named observable collection of Sequence, held by a Plan.
 */
using System.Collections.ObjectModel;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Log
{
    public class Sequences : ObservableCollection<Sequence>
    {
    }
}
