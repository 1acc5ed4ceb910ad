/*
 * Declares the abstract base for a plugin-provided scheduler action that runs over a number of
 * cycle steps. Subclasses supply metadata, CreateInstance, per-step preview and completion hooks
 * for an AnalysisTask, and JSON save and load of their state.
 */
using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;
using Rennodex.Panel.Plugin.Common;
using System.Xml.Serialization;

namespace Rennodex.Panel.Aggregator.Scheduler.Model
{
    public abstract class SchedulerSingleAction : SchedulerElement, IPluginMetadata, IOwnedItem
    {
        public abstract string Id { get; }
        public abstract string Name { get; }
        public abstract string Icon { get; }

        /// <summary>
        /// Owner is left out of XML serialization, so it has to be set again after loading.
        /// </summary>
        [XmlIgnore]
        public object Owner
        { get; set; }

        public abstract int CyclesCount { get; }

        public abstract SchedulerSingleAction CreateInstance();

        public abstract void Initialize();

        public abstract string CycleStepPreview(int stepIndex, AnalysisTask anlTask);

        public abstract void CycleStepFinished(int stepIndex, AnalysisTask anlTask);

        public abstract string SaveToJsonString();

        public abstract void LoadFromJsonString(string json);
    }
}
