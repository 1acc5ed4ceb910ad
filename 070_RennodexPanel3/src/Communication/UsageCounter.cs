/*
 * Usage counters for wear parts: operating times of pumps, ion source, cathodes and multiplier,
 * plus oil and fluid use and age.
 */
namespace Rennodex.Panel3.Communication
{
    public enum UsageCounter
    {
        TmpTime,
        ForevacuumPumpTime,
        IonSourceTime,
        Cathode1Time,
        Cathode2Time,
        MultiplierTime,
        TurboPumpOilCartridgeUse,
        TurboPumpBearingUse,
        VacuumFluidOfDiffusionPumpAge,
        ForelinePumpOilUse,
        ForelinePumpOilAge,
        OilFreeForelinePumpAge,
    }
}
