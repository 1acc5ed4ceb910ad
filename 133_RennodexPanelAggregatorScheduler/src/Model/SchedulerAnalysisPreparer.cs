/*
 * Registers a task's sample analyses with the aggregator's session processor and readies the
 * instruments for them. PrepareAnalysis returns at once for system-suitability tasks. For other
 * tasks it stamps each sample with the task purpose, submits a dynamic AggregatorSession together
 * with an AnalysisPackage, and then calls PrepareMethod. PrepareMethod sets the task's volume on
 * the active aggregator's volume-capable instruments. For last-date methods it also chooses a
 * DynamicMethod from the scheduler's calibrations. SetInstrumentMode records the task and loads
 * the sample's instrument method in Run mode. Both returned actions are no-ops.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;
using Rennodex.Panel.Common;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Aggregator.Scheduler.Model
{
    internal class SchedulerAnalysisPreparer
    {
        private readonly SchedulerManager _scheduler;
        private readonly AggregatorEngine _aggregator;
        private readonly SessionProcessor _sessionProcessor;
        private readonly ConcurrentDictionary<SessionEngine, string> _fileNames = new ConcurrentDictionary<SessionEngine, string>();

        public SchedulerAnalysisPreparer(SchedulerManager scheduler, AggregatorEngine aggregator)
        {
            _scheduler = scheduler;
            _aggregator = aggregator;
            _sessionProcessor = aggregator.SessionProcessor;
        }

        public Action PrepareAnalysis(int startChannel, AnalysisTask task)
        {
            if (task.Purpose == AnalysisChromatogramPurpose.SystemSuitability)
                return () => { };

            // ToArray iterates a snapshot, so changes to SampleInfos made during processing cannot
            // break the enumeration.
            foreach (var sampleInfo in task.SampleInfos.ToArray())
            {
                // The purpose is copied first because PrepareMethod reads sampleInfo.Purpose
                // rather than the task's.
                sampleInfo.Purpose = task.Purpose;
                // The task's StartChannel is converted from 1-based to 0-based, so channel 1
                // becomes 0.
                var session = new AggregatorSession
                              {
                                  Project = sampleInfo.Project,
                                  StartChannel = task.StartChannel - 1,
                                  IsDynamic = true,
                                  ChannelsSettings = sampleInfo.Channels,
                                  Method = sampleInfo.Method,
                                  SampleInfoId = sampleInfo.Id
                              };

                // The session is submitted before PrepareMethod runs, so its volume and
                // DynamicMethod changes happen after submission.
                _sessionProcessor.ProcessAnalysis(_aggregator, session, new AnalysisPackage
                                                               {
                                                                   AnalysisTask = task,
                                                                   SampleInfo = sampleInfo
                                                               });

                // Passing false skips the method load inside PrepareMethod for this path.
                PrepareMethod(sampleInfo, task, false);
            }

            return () => { };
        }

        public void RemoveAnalysis(string sampleInfoId)
        {
            _sessionProcessor.RemoveAnalysis(sampleInfoId);
        }

        private void PrepareMethod(AnalysisSampleInfo sampleInfo, AnalysisTask task, bool runMethod)
        {
            SchedulerElementHelper.GetParent<Model.Scheduler>(task);

            // This branch loads onto AggregatorManager's active aggregator, not the _aggregator
            // passed to the constructor.
            if (runMethod)
                InstrumentMethodStorage.LoadMethod(AggregatorManager.Instance.ActiveAggregator, sampleInfo.InstrumentMethod, ModeType.Run);

            // Every instrument implementing IVolumeChaeter receives the same volume, taken from
            // the task's peripheral settings.
            foreach (IVolumeChaeter instrument in AggregatorManager.Instance.ActiveAggregator.Engine.Instruments.Values.OfType<IVolumeChaeter>().ToArray())
                instrument.SetVolume(task.PeripheralSettings.Volume);

            // System-suitability samples stop after the volume step and get no calibration lookup.
            if (sampleInfo.Purpose == AnalysisChromatogramPurpose.SystemSuitability)
            {
                return;
            }

            // The lookup is keyed by project, the peripheral start channel and the method, and may
            // yield null.
            var calibration = _scheduler.Scheduler.Calibrations[sampleInfo.Project, task.PeripheralSettings.StartChannel, sampleInfo.Method];

            // только для методов с последней датой
            if (sampleInfo.IsLastDateMethod)
            {
                // When no calibration matches, the sample's own Method is used. Samples that are
                // not last-date keep whatever DynamicMethod they already had.
                sampleInfo.DynamicMethod = calibration != null
                                               ? calibration.DynamicMethod
                                               : sampleInfo.Method;
            }
        }

        /// <summary>
        /// Holds the task from the most recent SetInstrumentMode call and changes only there.
        /// </summary>
        public AnalysisTask LastModeTask { get; private set; }

        public void SetInstrumentMode(AnalysisSampleInfo sampleInfo, AnalysisTask task)
        {
            LastModeTask = task;
            EventsLogger.Info(this, "Передан метод: " + sampleInfo.InstrumentMethod);
            // The method is loaded onto this preparer's own aggregator, not the globally active
            // one.
            InstrumentMethodStorage.LoadMethod(_aggregator.Aggregator, sampleInfo.InstrumentMethod, ModeType.Run);
        }
    }
}
