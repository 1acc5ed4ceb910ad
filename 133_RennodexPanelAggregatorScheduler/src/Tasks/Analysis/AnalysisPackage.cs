/*
 * Pairs an analysis task with one sample info. Device reads through the task and is null when
 * AnalysisTask is unset.
 */
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis
{
    public class AnalysisPackage : IAnalysisPackage
    {
        public AnalysisTask AnalysisTask { get; set; }
        public IAnalysisSampleInfo SampleInfo { get; set; }
        public IPeripheralDevice Device
        {
            get { return AnalysisTask?.PeripheralDevice; }
        }
    }
}
