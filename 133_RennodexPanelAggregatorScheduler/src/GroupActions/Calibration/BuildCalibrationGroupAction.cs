/*
 * A scheduler group action that turns its active analysis tasks into a calibration run. Run marks
 * the tasks as calibration analyses grouped into one packet and sets their last-date-method flags.
 * It then remembers the scheduler's calibrations and asks the engine to start new ones, returning
 * null when there is no parent scheduler or the engine reports failure. ConfirmCompletion checks
 * the first task's calibration against the calculation service when graduation control is on.
 * Settings round-trip as JSON through LoadFromJsonString and SaveToJsonString.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Aggregator.Scheduler.Engines;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Aggregator.Scheduler.Properties;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using Rennodex.Panel.Instrument.Aggregator.Nc.Helpers;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Rennodex.Panel.Aggregator.Scheduler.GroupActions.Calibration
{
    public class BuildCalibrationGroupAction : SchedulerGroupAction
    {
        #region Static Member
        public static string ActionName = Resources.BuildCalibration;
        #endregion

        #region Static Member

        public const string ID = nameof(BuildCalibrationGroupAction);
        private const uint ColId = 0xFF0055FF;
        private CalibrationActionSettings _settings = new CalibrationActionSettings();

        #endregion

        #region Override Members


        public override uint ColorId => ColId;

        public override string Name => ActionName;

        public override string Icon => Panel.Common.Helpers.SvgHelper.GetSvg(Properties.Resources.ResourceManager, "CalibrationIcon");
        public override string DisabledIcon => Panel.Common.Helpers.SvgHelper.GetSvg(Properties.Resources.ResourceManager, "CalibrationIcon");
        public override string Id => ID;

        #endregion

        #region Constructor

        public BuildCalibrationGroupAction()
        {
        }

        #endregion

        #region Properties

        public CalibrationActionSettings Settings
        {
            get => _settings;
            set => SetProperty(ref _settings, value);
        }

        #endregion

        #region Override Methods

        public override SchedulerGroupAction CreateInstance()
        {
            return new BuildCalibrationGroupAction();
        }

        private bool _isRepeat = false;
        private Calibrations _lastCalibrations;

        public override SchedulerGroupAction Run()
        {
            _isRepeat = false;
            var scheduler = this.GetParent<Model.Scheduler>();

            if (scheduler is null)
            {
                return null;
            }

            // Active tasks are ordered by their position in the parent event. Tasks without an
            // event get index -1 and sort first, and OrderBy keeps ties in their original order.
            var tasks = Tasks.OfType<AnalysisTask>().OrderBy(t => GetIndex(t)).Where(t => t.IsActive).ToArray();

            // All tasks of this run share one packet id and name, but only the first sample info
            // of each task receives them.
            var packedId = Guid.NewGuid().ToString("N");
            var packedName = $"Calibration {DateTime.Now}";
            for (var i = 0; i < tasks.Length; i++)
            {
                var task = tasks[i];
                task.SampleInfos[0].LocalPacketId = packedId;
                task.SampleInfos[0].LocalPacketName = packedName;

                task.Purpose = AnalysisChromatogramPurpose.Calibration;
                // In a fresh calibration the first task's samples get IsLastDateMethod false and
                // every later task's samples get true. When continuing, every task gets true.
                if (i == 0 && Settings.ContinueCalibration == false)
                    task.SampleInfos.ProcessAll(si => si.IsLastDateMethod = false);
                else
                    task.SampleInfos.ProcessAll(si => si.IsLastDateMethod = true);
            }

            // CheckResult assigns this reference back to the scheduler.
            _lastCalibrations = scheduler.Calibrations;
            // A false result, such as a failed method lookup, makes Run return null.
            if (scheduler.Calibrations.Engine.BeginNewCalibration(tasks, Settings.ContinueCalibration) == false)
                return null;
            return this;
        }

        private int GetIndex(AnalysisTask task)
        {
            var eventAction = task.GetParent<SchedulerEvent>();
            if (eventAction is null)
            {
                // -1 puts tasks outside any event ahead of the others in the ordering used by Run
                // and ConfirmCompletion.
                return -1;
            }

            return eventAction.Tasks.IndexOf(task);
        }
        public override SchedulerGropActionCalcResult ConfirmCompletion()
        {
            var result = new SchedulerGropActionCalcResult { ExecutionResult = SchedulerGroupActionResult.Success };
            var scheduler = this.GetParent<Model.Scheduler>();

            if (scheduler is null)
            {
                return result;
            }

            // With graduation control off, completion succeeds without contacting the service.
            if (Settings.GraduationControl == false)
                return result;

            // Finds each active task's calibration through the task and its first sample info. A
            // task whose calibration is not found yields null.
            var calibrations = this.Tasks.OfType<AnalysisTask>().OrderBy(t => GetIndex(t)).Where(t => t.IsActive).Select((schedulerTask, index) => scheduler.Calibrations[schedulerTask, schedulerTask.SampleInfos[0]]).ToArray();
            // Only the first calibration is checked. If none is found, the action still succeeds.
            if (calibrations.Length == 0 || calibrations[0] is null)
                return result;

            if (CheckCalibration(scheduler.Calibrations.Engine, calibrations[0].Project, calibrations[0].DynamicMethod))
                return result;

            // Values outside the two listed actions throw. The listed ones leave the result as
            // success.
            switch (Settings.CalibrationUnacceptedAction)
            {
                case CalibrationUnacceptableActions.StopSequence:
                    break;
                case CalibrationUnacceptableActions.RepeatLast:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return result;
        }

        private bool CheckCalibration(CalibrationBuilderEngine engine, string project, string dynamicMethod)
        {
            // The dynamic method id is parsed, with non-numeric text becoming -1, and checked with
            // report id 1.
            return engine.CheckCalibration(project, int.TryParse(dynamicMethod, out var id) ? id : -1, 1);
        }

        public override void LoadFromJsonString(string json)
        {
            Settings = Panel.Common.Primitives.Helpers.Serializer.JsonDeserializeFromString<CalibrationActionSettings>(json);
        }

        public override string SaveToJsonString()
        {
            return Panel.Common.Primitives.Helpers.Serializer.JsonSerializeToString(Settings);
        }

        private SchedulerGropActionCalcResult CheckResult(CalibrationUnacceptableActions action, AnalysisTask[] tasks)
        {
            var result = new SchedulerGropActionCalcResult { ExecutionResult = SchedulerGroupActionResult.Stop };
            var scheduler = this.GetParent<Model.Scheduler>();
            if (scheduler is null)
                return result;

            // Without a parent scheduler the Stop result is returned. Otherwise the scheduler's
            // calibrations are set to those remembered by Run, and a default result is returned.
            scheduler.Calibrations = _lastCalibrations;

            return new SchedulerGropActionCalcResult();
        }


        /// <summary>
        /// Повтор калибровки с предыдущим количеством проб 
        /// </summary>
        private void Repeat(Model.Scheduler scheduler, AnalysisTask[] tasks)
        {
            _isRepeat = true;
            // The restart happens only when the given array is as long as the action's task list.
            // It uses all analysis tasks of the action, active or not.
            if (tasks.Length == Tasks.Count)
            {
                scheduler.Calibrations.Engine.BeginNewCalibration(Tasks.OfType<AnalysisTask>(), Settings.ContinueCalibration);
            }
        }
        #endregion
    }

}
