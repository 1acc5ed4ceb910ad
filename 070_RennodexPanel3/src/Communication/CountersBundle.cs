/*
 * Builds a pair of plain counter objects from flash and vacuum counters, turning each duration
 * counter into a double of its total milliseconds.
 */
using Rennodex.Msd.Communication;
using Rennodex.Msd.Communication.Frames;

namespace Rennodex.Panel3.Communication
{
    public class CountersBundle
    {
        /// <summary>
        /// Both arguments must be non-null, because every field is read from them directly. For
        /// example, a counter holding 1.5 hours becomes 5400000.
        /// </summary>
        public CountersBundle(FlashCounters fc, VacuumCounters vc)
        {
            // Configuration is passed over as it is, with no conversion.
            FlashCounters = new FlashCountersProxy
            {
                ForelinePumpOilAge = fc.ForelinePumpOilAge.TotalMilliseconds,
                ForelinePumpOilUse = fc.ForelinePumpOilUse.TotalMilliseconds,
                OilFreeForelinePumpAge = fc.OilFreeForelinePumpAge.TotalMilliseconds,
                TurboPumpBearingUse = fc.TurboPumpBearingUse.TotalMilliseconds,
                TurboPumpOilCartridgeUse = fc.TurboPumpOilCartridgeUse.TotalMilliseconds,
                VacuumFluidOfDiffusionPumpAge = fc.VacuumFluidOfDiffusionPumpAge.TotalMilliseconds,
                Configuration = fc.Configuration
            };
            // Power is the only vacuum field taken without TotalMilliseconds.
            VacuumCounters = new VacuumCountersProxy
            {
                All = vc.All.TotalMilliseconds,
                Fil1 = vc.Fil1.TotalMilliseconds,
                Fil2 = vc.Fil2.TotalMilliseconds,
                Ion = vc.Ion.TotalMilliseconds,
                Mult = vc.Mult.TotalMilliseconds,
                Oil = vc.Oil.TotalMilliseconds,
                Power = vc.Power,
                Pump = vc.Pump.TotalMilliseconds,
            };
        }

        public FlashCountersProxy FlashCounters { get; set; }

        public VacuumCountersProxy VacuumCounters { get; set; }
    }
}
