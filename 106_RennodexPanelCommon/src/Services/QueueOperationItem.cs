/*
 * Plain data holder for one queue item: its id, name and status text.
 */
namespace Rennodex.Panel.Common.Services
{
    public class QueueOperationItem
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public string Status { get; set; }
    }
}
