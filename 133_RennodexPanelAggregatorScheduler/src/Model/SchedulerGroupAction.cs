/*
 * Defines the result of a group-action completion check and the abstract base for group actions. A
 * group action is a plugin-style item with identity and display metadata. Its Tasks list is filled
 * by SchedulerEvent when it matches a task's group-action ids against Id. It also has Run and
 * ConfirmCompletion steps and saves and loads its own settings as JSON.
 */
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.Aggregator.Scheduler.Model
{
    public class SchedulerGropActionCalcResult
    {
        public SchedulerGroupActionResult ExecutionResult { get; set; }
        public AnalysisTask[]             TasksToRepeat   { get; set; }
    }

    public abstract class SchedulerGroupAction : SchedulerElement, IPluginMetadata, IOwnedItem
    {
        public abstract uint   ColorId         { get; }
        public abstract string Name            { get; }
        public abstract string Icon            { get; }
        public abstract string DisabledIcon    { get; }
        public abstract string Id              { get; }

        private readonly ObservableCollection<SchedulerTask> _tasks = new ObservableCollection<SchedulerTask>();

        /// <summary>
        /// Left out of both XML and JSON; SchedulerEvent rebuilds the membership from the ids each
        /// task lists.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public ObservableCollection<SchedulerTask> Tasks => _tasks;

        public abstract SchedulerGroupAction CreateInstance();

        public abstract SchedulerGroupAction Run();
        public abstract SchedulerGropActionCalcResult ConfirmCompletion();

        public object Owner { get; set; }

        public abstract void LoadFromJsonString(string json);
        public abstract string SaveToJsonString();
    }
}
