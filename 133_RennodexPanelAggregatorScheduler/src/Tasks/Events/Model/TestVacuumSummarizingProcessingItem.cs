/*
 * Judges the results of the TestVacuumProcessingItem runs after processing and tells the caller
 * whether to carry on. In Automatic mode, AutomaticSummarizingAction decides what a failure does:
 * it is ignored, it marks the following analysis tasks as missed, or it restarts the task's engine
 * at step 0. In Manual mode the item builds a summary text and blocks on a ManualResetEvent before
 * returning. DoWork always succeeds with an empty message; the decisions are made in Summarize.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
    public class TestVacuumSummarizingProcessingItem : ProcessingItem, ISummarizingProcessingItem
    {
        /// <summary>
        /// Starts unsignalled. Summarize resets it before each manual wait, and that wait lasts
        /// until something sets it.
        /// </summary>
        private readonly ManualResetEvent _confirmEvent = new ManualResetEvent(false);

        public override string Id => "TestVacuumSummarizingProcessingItem";
        public override string Name => "TestVacuumSummarizingProcessingItem";

        public const string ResultCommentPropertyName = "ResultComment";
        private string _resultComment;

        [XmlAttribute]
        public string ResultComment
        {
            get { return _resultComment; }
            set { SetProperty(ref _resultComment, value); }
        }

        public const string WorkModePropertyName = "WorkMode";
        private TestVacuumSummarizingWorkMode _workMode;

        [XmlAttribute]
        public TestVacuumSummarizingWorkMode WorkMode
        {
            get { return _workMode; }
            set { SetProperty(ref _workMode, value); }
        }

        public const string AutomaticSummarizingActionPropertyName = "AutomaticSummarizingAction";
        private AutomaticSummarizingAction _automaticSummarizingAction;

        [XmlAttribute]
        public AutomaticSummarizingAction AutomaticSummarizingAction
        {
            get { return _automaticSummarizingAction; }
            set { SetProperty(ref _automaticSummarizingAction, value); }
        }


        protected override ProcessingResult DoWork()
        {
            return new ProcessingResult(this, ProcessingStatus.Succided, "");

        }

        public override ProcessingItem CreateInstance()
        {
            return new TestVacuumSummarizingProcessingItem();
        }


        /// <summary>
        /// Returns false only for RepeatDiagnostics and true in the other paths. When there are no
        /// vacuum results at all, it returns true at once.
        /// </summary>
        public bool Summarize(ProcessingResults processingResults, SchedulerManager manager, SchedulerTask task)
        {
            var results = processingResults.Where(r => r.ProcessingItem is TestVacuumProcessingItem).ToArray();
            if (!results.Any()) return true;

            switch (WorkMode)
            {
                case TestVacuumSummarizingWorkMode.Automatic:
                    {
                        if (results.All(r => r.Status == ProcessingStatus.Succided))
                        {
                            return true;
                        }

                        switch (AutomaticSummarizingAction)
                        {
                            case AutomaticSummarizingAction.Ignore:
                                return true;

                            case AutomaticSummarizingAction.SkipAnalysis:
                                var @event = manager.Scheduler.CurrentEvent;
                                // Marks the analysis tasks that directly follow this task in the
                                // current event as Missed, stopping at the first task that is not
                                // an AnalysisTask. For example, tasks [this, A1, A2, X, A3] mark
                                // only A1 and A2. If the task is not in the list, IndexOf gives -1
                                // and the scan starts at the first task.
                                for (int i = @event.Tasks.IndexOf(task) + 1; i < @event.Tasks.Count; i++)
                                {
                                    var analysis = @event.Tasks[i] as AnalysisTask;
                                    if (analysis == null) break;
                                    analysis.Status = SchedulerTaskStatus.Missed;

                                }
                                break;

                            case AutomaticSummarizingAction.RepeatDiagnostics:
                                // Restarts the engine at step 0 and reports false to the caller.
                                task.Engine.RestartCyceStep(0);

                                return false;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    break;

                case TestVacuumSummarizingWorkMode.Manual:
                    {
                        // Collects one line per vacuum result as section name and message, then
                        // adds ResultComment as a last line when it is not empty.
                        var sb = new StringBuilder();
                        foreach (var result in results)
                        {
                            sb.AppendLine($"{result.Section.Name} - {result.Message}");
                        }

                        if (!String.IsNullOrEmpty(ResultComment))
                        {
                            sb.AppendLine(ResultComment);
                        }

                        // The reset comes before the wait, so a signal left from an earlier
                        // summary cannot release this wait at once.
                        _confirmEvent.Reset();
                        var showResult = true;
                        PanelThreadHelper.BeginInvoke(() => { });

                        _confirmEvent.WaitOne();

                        return showResult;
                    }

                default:
                    throw new ArgumentOutOfRangeException();

            }

            return true;
        }
    }
}
