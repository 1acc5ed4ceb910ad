/*
 * Plain holder of flash counters as doubles, which CountersBundle fills with total milliseconds,
 * next to the flash configuration it passes over unchanged.
 */
using Rennodex.Msd.Communication;

namespace Rennodex.Panel3.Communication
{
    public class FlashCountersProxy
    {
        public double TurboPumpOilCartridgeUse { get; set; }

        public double TurboPumpBearingUse { get; set; }

        public double ForelinePumpOilUse { get; set; }

        public double ForelinePumpOilAge { get; set; }

        public double VacuumFluidOfDiffusionPumpAge { get; set; }

        public double OilFreeForelinePumpAge { get; set; }

        public FlashConfiguration Configuration { get; set; }
    }
}
