/*
 * Set of MSD counters: six named counters for pump oil, bearing and fluid use or age, plus a
 * Counters sequence.
 */
using System.Collections.Generic;

namespace Rennodex.Panel.Common
{
    public interface IMsdCounters
    {
        IMsdCounter TurboPumpOilCartridgeUse { get; }
        IMsdCounter TurboPumpBearingUse { get; }
        IMsdCounter ForelinePumpOilUse { get; }
        IMsdCounter ForelinePumpOilAge { get; }
        IMsdCounter VacuumFluidOfDiffusionPumpAge { get; }
        IMsdCounter OilFreeForelinePumpAge { get; }
        IEnumerable<IMsdCounter> Counters { get; }
    }
}
