/*
 * Creates and feeds the calibrations held by a shared Calibrations container. BeginNewCalibration
 * rebuilds the container from a set of analysis tasks. For each distinct project, start channel
 * and method it creates a copy of the source method on the calculation service, and that copy
 * becomes the dynamic method being calibrated. InformNewChromatogram then sends each new
 * chromatogram as a calibration point of that dynamic method. StopCalibration detaches the
 * analyses so later points are ignored, and CheckCalibration asks the service whether a method's
 * calibration is acceptable.
 */
using System;
using System.Collections.Generic;
using Analytic4.DBClient;
using Analytic4.Model;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using Rennodex.Panel.Instrument.Aggregator.Nc.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Engines
{
    public class CalibrationBuilderEngine
    {
        private readonly Calibrations _calibrations;
        private A4CalcClient _client;
        private DBClientWrapper _dbClientWrapper;
        /// <summary>
        /// Takes the owning container. The calculation client and the database wrapper are
        /// configured from the uploader's URLs and authentication headers, which are read once
        /// here.
        /// </summary>
        public CalibrationBuilderEngine(Calibrations calibrations)
        {
            _calibrations = calibrations;
            _client = new A4CalcClient();
            _client.SetupUrl(ChromatogramUploader.AnalyticUrl);

            _client.SetSetupHeaders(AuthClientWrappers.Instance[ChromatogramUploader.AuthUrl].FillHeaders);

            _dbClientWrapper = new DBClientWrapper(ChromatogramUploader.DBUrl);
        }



        /// <summary>
        /// Начать новые калибровки
        /// </summary>
        public bool BeginNewCalibration(IEnumerable<AnalysisTask> analyses, bool continueCalibration)
        {
            // Old calibrations are emptied of their analyses, samples and dynamic method before
            // they are dropped, so any code still holding one of those objects no longer sees the
            // previous run.
            _calibrations.Items.ProcessAll(c => c.Analyses.Clear());
            _calibrations.Items.ProcessAll(c => c.SampleInfos.Clear());
            _calibrations.Items.ProcessAll(c => c.DynamicMethod = null);

            _calibrations.Items.Clear();
            foreach (var analysis in analyses)
            {
                foreach (var sampleInfo in analysis.SampleInfos)
                {
                    // Samples that share project, start channel and method join one calibration.
                    // Only the first such sample creates the calibration and its dynamic method.
                    var calibration = _calibrations[sampleInfo.Project, analysis.PeripheralSettings.StartChannel, sampleInfo.Method];
                    if (calibration is null)
                    {
                        calibration = new Calibration {Project = sampleInfo.Project, StartChannel = analysis.PeripheralSettings.StartChannel};
                        _calibrations.Items.Add(calibration);

                       
                        // A method id that is not an integer is sent as -1. A failed lookup is
                        // logged and returns false, and the calibrations added so far stay in the
                        // container.
                        var getMethodResult = _dbClientWrapper.GetMethodById(sampleInfo.Project,int.TryParse(sampleInfo.Method, out var sourceMethod) ? sourceMethod : -1).Result;
                        if (!getMethodResult.IsSuccessful)
                        {
                            EventsLogger.Info(this, $"Не удалось загрузить метод {sampleInfo.Method} из проекта {sampleInfo.Project}. Причина: {getMethodResult.WebException.Message}");
                            return false;
                        }
                        // The copy's name is the source method's name, an underscore and the
                        // current time in sortable "s" format. A failure here throws instead of
                        // returning false.
                        var createMethodRes = _client.CreateMethodBySample(sampleInfo.Project, int.TryParse(sampleInfo.Method, out var id) ? id : -1,
                            sampleInfo.Project, $"{getMethodResult.item.name}_{DateTime.Now.ToString("s")}");
                        if (!createMethodRes.IsSuccessful)
                            throw createMethodRes.WebException;

                        // Asks the rest of the panel to refresh the newly created method from the
                        // database.
                        CommonMsg.SendRecMessage(new PanelRecMet
                        {
                            operation = PanelOperation.DbRefreshOnly,
                            projId = sampleInfo.Project,
                            metId = createMethodRes.item.id
                        });


                        // The dynamic method id is stored as text. Method keeps the source id so
                        // the key indexer finds this calibration for later samples and points.
                        calibration.DynamicMethod = createMethodRes.item.id.ToString();
                        calibration.Method = sampleInfo.Method;
                    }

                    // Set on reused calibrations too. With continueCalibration false, the first
                    // chromatogram that arrives clears the earlier points.
                    calibration.IsNew = !continueCalibration;
                    calibration.Analyses.Add(analysis);
                    calibration.SampleInfos.Add(sampleInfo);
                }
            }

            // Each sample then carries its calibration's dynamic method, which
            // InformNewChromatogram prefers over the source method when it sends points.
            foreach (var calibration in _calibrations.Items)
            {
                calibration.SampleInfos.ProcessAll(si => si.DynamicMethod = calibration.DynamicMethod.ToString());
            }
            
            return true;
        }

        public void StopCalibration()
        {
            _calibrations.Items.ProcessAll(c => c.Analyses.Clear());
        }

        public void InformNewChromatogram (int chromatogramId, AnalysisTask analysisTask, IAnalysisSampleInfo sampleInfo)
        {
            // Uses PeripheralSettings.StartChannel, the same key as registration. Stopped
            // calibrations have no analyses and ignore the point.
            var calibration = _calibrations[sampleInfo.Project, analysisTask.PeripheralSettings.StartChannel, sampleInfo.Method];
            if (calibration is null || calibration.Analyses.Count == 0) return;

            // Only the first point after a non-continuing start discards the chromatogram ids
            // collected earlier.
            if (calibration.IsNew)
            {
                calibration.Chromatograms.Clear();
                calibration.IsNew = false;
            }

            calibration.Chromatograms.Add(chromatogramId);

            // The point goes to the dynamic method, or to the source method when no dynamic method
            // is set. A non-numeric id becomes -1.
            var response = _client.UpdateGradPoint(sampleInfo.Project, int.TryParse(sampleInfo.DynamicMethod ?? sampleInfo.Method, out var id) ? id : -1, chromatogramId,
                sampleInfo.CalibrationLevel);
        }

        /// <summary>
        /// Проверка корректности калибровки.
        /// </summary>
        public bool CheckCalibration(string projId, int methodId, int? reportId)
        {
            var response = _client.CheckMethod(projId, methodId, reportId);
            // The calibration counts as unacceptable if the call raised an exception or the
            // service reports it as not acceptable.
            return !response.HasException && response.item.isCalibrationAcceptable;
        }
    }
}
