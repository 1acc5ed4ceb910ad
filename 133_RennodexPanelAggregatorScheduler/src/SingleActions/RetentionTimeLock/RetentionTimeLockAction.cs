/*
 * Runs an analysis task as a five-step retention time lock sequence on the task's first sample.
 * Before each step, CycleStepPreview saves the sample's instrument method and method. For steps 1
 * to 4 it calls CreateTempMethod and points the sample at the temporary file. CycleStepFinished
 * then restores the saved names and deletes that file, so Preview and Finished must be called in
 * pairs for the same step. Only Settings, which hold the inlet number, are saved to and loaded
 * from JSON.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Aggregator.Scheduler.Tasks;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Plugin.Common;
using Rennodex.Panel.Common;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using ModeHelper = Rennodex.Panel.Common.Modes.ModeHelper;

namespace Rennodex.Panel.Aggregator.Scheduler.SingleActions.RetentionTimeLock
{
    public class RetentionTimeLockAction : SchedulerSingleAction
    {
        public const string ID = "Rennodex.Panel.Scheduler.SingleActions.RetentionTimeLock";
        public static string NAME = Scheduler.Properties.Resources.RetentionTimeLockAction_Name;

        /// <summary>
        /// LoadFromJsonString replaces this whole object through the Settings setter, which goes
        /// through SetProperty.
        /// </summary>
        private RetentionTimeLockSettings _settings = new RetentionTimeLockSettings();
        /// <summary>
        /// Path of the temporary method file for the current step. Initialize clears it, and
        /// File.Exists returns false for null, so DeleteTempMethod does nothing until a new path is
        /// set.
        /// </summary>
        private string _tempMethodFileName;

        public const string SettingsPropertyName = "Settings";

        public RetentionTimeLockSettings Settings
        {
            get => _settings;
            set => SetProperty(ref _settings, value);
        }

        /// <summary>
        /// The sample's instrument method and method as they were before the current step changed
        /// them; CycleStepFinished writes them back.
        /// </summary>
        string _instrumentMethod;
        string _method;
        double _initialPresFlow;


        public override string Id => RetentionTimeLockAction.ID;

        public override string Name => RetentionTimeLockAction.NAME;

        public override string Icon => "Resources.RetentionTimeLockIcon";

        /// <summary>
        /// Five cycles match the step indices 0 to 4 that CycleStepPreview handles.
        /// </summary>
        public override int CyclesCount => 5;

        public override SchedulerSingleAction CreateInstance()
        {
            return new RetentionTimeLockAction();
        }

        public override void Initialize()
        {
            _tempMethodFileName = null;
        }

        public override string CycleStepPreview(int stepIndex, AnalysisTask anlTask)
        {
            // Only the first sample is used. Its original names are saved before any change so
            // that the step can be undone afterwards.
            var sampleInfo = anlTask.SampleInfos[0];
            _instrumentMethod = sampleInfo.InstrumentMethod;
            _method = sampleInfo.Method;
            // Step 0 leaves the method unchanged, while steps 1 to 4 pass +10, +20, -10 and -20
            // percent. An index outside 0 to 4 creates nothing but still points the sample at the
            // current temporary path.
            switch (stepIndex)
            {
                case 0:
                    break;
                case 1:
                    CreateTempMethod(+10, anlTask);
                    break;
                case 2:
                    CreateTempMethod(+20, anlTask);
                    break;
                case 3:
                    CreateTempMethod(-10, anlTask);
                    break;
                case 4:
                    CreateTempMethod(-20, anlTask);
                    break;
            }
            // Step 0 keeps the original instrument method; later steps use the new temp file.
            if (stepIndex != 0)
                sampleInfo.InstrumentMethod = Path.GetFileName(_tempMethodFileName);
            // Always returns null; the step's effect is the change made to the sample info.
            return null;
        }

        private void CreateTempMethod(double percents, AnalysisTask anlTask)
        {
        }

        /// <summary>
        /// A failure to delete is logged and swallowed, so this method never throws.
        /// </summary>
        private void DeleteTempMethod()
        {
            try
            {
                if (File.Exists(_tempMethodFileName))
                    File.Delete(_tempMethodFileName);
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{d30032a4-21f3-4fa5-b2f9-ab692231634f}");
            }
        }

        public override void CycleStepFinished(int stepIndex, AnalysisTask anlTask)
        {
            var sampleInfo = anlTask.SampleInfos[0];
            // Restores the names before deleting, so the sample no longer points at the temporary
            // file even if deletion fails.
            sampleInfo.InstrumentMethod = _instrumentMethod;
            sampleInfo.Method = _method;

            DeleteTempMethod();
        }

        public override string SaveToJsonString()
        {
            return Serializer.JsonSerializeToString(Settings, null);
        }

        public override void LoadFromJsonString(string json)
        {
            Settings = Serializer.JsonDeserializeFromString<RetentionTimeLockSettings>(json, null);
        }

        /// <summary>
        /// Restores the method's parameters from XML and returns the assigned value of the
        /// parameter found by GetIsoPressParam, or NaN when that parameter is absent.
        /// </summary>
        private double GetInletPressFlow(string methodXml, AnalysisTask anlTask)
        {
            var prms = GetModeParams(methodXml, anlTask);

            var isoPressParam = GetIsoPressParam(prms);
            if (isoPressParam == null)
                return double.NaN;

            return ParamValueHelper.GetValue<double>(isoPressParam, p => p.Assigned);
        }

        private Param GetIsoPressParam(Params prms)
        {
            // Looks the parameter up by three keys, the middle one being Settings.Inlet, so
            // changing the inlet number selects a different parameter.
            return prms["P", Settings.Inlet, "GCAIsoPress"];
        }

        private Params GetModeParams(string methodXml, AnalysisTask anlTask)
        {
            // Returns null when GetParent finds no SchedulerManager for the task. Otherwise both
            // the ParamInfoEngine and the restore use the aggregator's first instrument only.
            var schedManager = anlTask.GetParent<SchedulerManager>();
            if (schedManager == null) return null;

            var engine = new ParamInfoEngine(schedManager.Aggregator.Instruments.FirstOrDefault().Value);
            return ModeHelper.RestoreParams(methodXml, infos => { }, engine, schedManager.Aggregator.Instruments.FirstOrDefault().Value);
        }
    }
}
