/*
 * Converts scheduler actions into ActionProxy objects that carry only id, name and icon strings. A
 * single action's proxy leaves Tasks null. A group action's proxy lists the Id of each of its
 * tasks, in task order.
 */
using System.Linq;
using System.Xml.Serialization;
using Rennodex.Panel.Aggregator.Scheduler.Model;

namespace Rennodex.Panel.Aggregator.Scheduler.Proxy
{
    public class ActionProxy
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public string[] Tasks { get; set; }
    }
    public static class ActionsHelper
    {
        public static ActionProxy ToProxy(this SchedulerSingleAction source)
        {
            return new ActionProxy()
            {
                Id = source.Id,
                Name = source.Name,
                Icon = source.Icon,
            };
        }
        public static ActionProxy ToProxy(this SchedulerGroupAction source)
        {
            return new ActionProxy()
            {
                Id = source.Id,
                Name = source.Name,
                Icon = source.Icon,
                Tasks = source.Tasks.Select(t => t.Id).ToArray()
            };
        }
    }
}
