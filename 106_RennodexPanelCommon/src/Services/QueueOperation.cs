/*
 * Holds a queue operation's header and id, plus an Items collection that keeps one instance and
 * raises change notifications when items are added or removed.
 */
using System.Collections.ObjectModel;

namespace Rennodex.Panel.Common.Services
{
    public class QueueOperation
    {
        public string Header { get; set; }

        public string Id { get; set; }

        public ObservableCollection<QueueOperationItem> Items { get; } = new ObservableCollection<QueueOperationItem>();
    }
}
