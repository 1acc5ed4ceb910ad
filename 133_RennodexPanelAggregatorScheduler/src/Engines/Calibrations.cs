/*
 * Holds the scheduler's calibrations and owns the engine that builds them. It passes itself to the
 * engine, so both work on one list. There are two lookups: by key, used while building and while
 * receiving points, and by the analysis task and sample info linked at runtime.
 */
using System;
using System.Linq;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using System.Collections.ObjectModel;

namespace Rennodex.Panel.Aggregator.Scheduler.Engines
{
    /// <summary>
    /// Контейнер для калибровок
    /// </summary>
    [Serializable]
    public class Calibrations
    {
        private readonly CalibrationBuilderEngine _engine;
        private readonly ObservableCollection<Calibration> _calibrations = new ObservableCollection<Calibration>();

        public Calibrations()
        {
            _engine = new CalibrationBuilderEngine(this);
        }

        public ObservableCollection<Calibration> Items => _calibrations;

        /// <summary>
        /// Returns the first match or null. The engine adds a calibration only when this lookup
        /// finds none, so each key appears once.
        /// </summary>
        internal Calibration this[string project, int startChannel, string method] =>
            _calibrations.FirstOrDefault(c => c.Project == project && c.StartChannel == startChannel && c.Method == method);

        /// <summary>
        /// Matches only while the calibration still holds its runtime links, which StopCalibration
        /// and a new start clear.
        /// </summary>
        internal Calibration this[AnalysisTask analysisTask, IAnalysisSampleInfo sampleInfo] =>
            _calibrations.FirstOrDefault(c => c.Analyses.Contains(analysisTask) && c.SampleInfos.Contains(sampleInfo));

        public CalibrationBuilderEngine Engine => _engine;
    }
}
