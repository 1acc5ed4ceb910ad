/*
 * Holds sample info and a device; here Device is settable, unlike in the interface.
 */
#nullable enable
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;

internal class AnalysisPackage : IAnalysisPackage
{
	public IAnalysisSampleInfo SampleInfo { get; set; }
	public IPeripheralDevice Device { get; set; }
}
