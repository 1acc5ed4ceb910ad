/*
 * Describes one calibration, identified by project, start channel and source method, and records
 * the chromatogram ids collected for it. Analyses and sample infos are marked XmlIgnore, so XML
 * serialization keeps only the keys, the method ids, the chromatogram list and the IsNew flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Analytic4.DBClient;
using Rennodex.Panel.Aggregator.Scheduler.GroupActions;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;

namespace Rennodex.Panel.Aggregator.Scheduler.Engines
{
    [Serializable ]
    public class Calibration
    {
        /// <summary>
        /// Ids of the chromatograms added as calibration points. The list is cleared when a
        /// calibration flagged as new receives its first point.
        /// </summary>
        private readonly ObservableCollection<int> _chromatograms = new ObservableCollection<int>();
        private readonly List<AnalysisTask> _analyses = new List<AnalysisTask>();
        private readonly List<IAnalysisSampleInfo> _sampleInfos = new List<IAnalysisSampleInfo>();
        public ObservableCollection<int> Chromatograms => _chromatograms;

        public string Project { get; set; }

        public int StartChannel { get; set; }

        [XmlIgnore]
        public List<AnalysisTask> Analyses => _analyses;

        [XmlIgnore]
        public List<IAnalysisSampleInfo> SampleInfos => _sampleInfos;

        /// <summary>
        /// ИД динамического метода по которому идет калибровка
        /// </summary>
        public string DynamicMethod { get; set; }


        /// <summary>
        /// ИД метода который идет на калибровку
        /// </summary>
        public string Method { get; set; }

        /// <summary>
        /// When true, the next incoming chromatogram empties the list before it is added.
        /// </summary>
        public bool IsNew { get; set; }
    }
}
