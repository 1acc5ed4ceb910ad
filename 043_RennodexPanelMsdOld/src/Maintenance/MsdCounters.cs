using System.Collections.Generic;
using Rennodex.Msd.Communication;
using Rennodex.Panel.Common;
using Rennodex.Panel.MsdOld.Properties;

namespace Rennodex.Panel.MsdOld.Maintenance
{
    /// <summary>
    /// Счетчики и регламентные работы MSD
    /// </summary>
    internal class MsdCounters : IMsdCounters
    {
        /// <summary>
        /// Each wrapper is bound to the same FlashCounters instance and reads or writes only its
        /// own field through the getter and setter lambdas, so a reset of one counter writes back
        /// only that field.
        /// </summary>
        public MsdCounters (FlashCounters flashCounters)
        {
            TurboPumpOilCartridgeUse = new MsdCounterWrapper<FlashCounters> (
                nameof (TurboPumpOilCartridgeUse),
                flashCounters,
                c => c.TurboPumpOilCartridgeUse,
                (c, span) => c.TurboPumpOilCartridgeUse = span,
                FlashCounters.MaxTurboPumpOilCartridgeUse,
                Resources.TurboPumpOilCartridgeUse_Name,
                Resources.TurboPumpOilCartridgeUse_Action,
                MsdCountersUnits.HoursUnit);

            TurboPumpBearingUse = new MsdCounterWrapper<FlashCounters> (
                nameof (TurboPumpBearingUse),
                flashCounters,
                c => c.TurboPumpBearingUse,
                (c, span) => c.TurboPumpBearingUse = span,
                FlashCounters.MaxTurboPumpBearingUse,
                Resources.TurboPumpBearingUse_Name,
                Resources.TurboPumpBearingUse_Action,
                MsdCountersUnits.HoursUnit);

            VacuumFluidOfDiffusionPumpAge = new MsdCounterWrapper<FlashCounters> (
                nameof (VacuumFluidOfDiffusionPumpAge),
                flashCounters,
                c => c.VacuumFluidOfDiffusionPumpAge,
                (c, span) => c.VacuumFluidOfDiffusionPumpAge = span,
                FlashCounters.MaxVacuumFluidOfDiffusionPumpAge,
                Resources.VacuumFluidOfDiffusionPumpAge_Name,
                Resources.VacuumFluidOfDiffusionPumpAge_Action,
                MsdCountersUnits.MonthsUnit);

            ForelinePumpOilUse = new MsdCounterWrapper<FlashCounters> (
                nameof (ForelinePumpOilUse),
                flashCounters,
                c => c.ForelinePumpOilUse,
                (c, span) => c.ForelinePumpOilUse = span,
                FlashCounters.MaxForelinePumpOilUse,
                Resources.ForelinePumpOilUse_Name,
                Resources.ForelinePumpOilUse_Action,
                MsdCountersUnits.HoursUnit);

            // This counter reuses the ForelinePumpOilUse name and action resources, so in the UI
            // it shows the same labels as the usage counter and differs only by its months unit.
            ForelinePumpOilAge = new MsdCounterWrapper<FlashCounters> (
                nameof (ForelinePumpOilAge),
                flashCounters,
                c => c.ForelinePumpOilAge,
                (c, span) => c.ForelinePumpOilAge = span,
                FlashCounters.MaxForelinePumpOilAge,
                Resources.ForelinePumpOilUse_Name,
                Resources.ForelinePumpOilUse_Action,
                MsdCountersUnits.MonthsUnit);

            // Age counters are measured in months, and usage counters in hours. The unit passed
            // here must match how the matching FlashCounters field is counted.
            OilFreeForelinePumpAge = new MsdCounterWrapper<FlashCounters> (
                nameof (OilFreeForelinePumpAge),
                flashCounters,
                c => c.OilFreeForelinePumpAge,
                (c, span) => c.OilFreeForelinePumpAge = span,
                FlashCounters.MaxOilFreeForelinePumpAge,
                Resources.OilFreeForelinePumpAge_Name,
                Resources.OilFreeForelinePumpAge_Action,
                MsdCountersUnits.MonthsUnit);
        }

        /// <summary>
        /// Замена масляного картриджа турбомолекулярного насоса
        /// </summary>
        public MsdCounterWrapper<FlashCounters> TurboPumpOilCartridgeUse { get; private set; }

        /// <summary>
        /// Explicit interface members expose the typed wrappers as IMsdCounter, so consumers of
        /// IMsdCounters cannot reach the FlashCounters-specific API.
        /// </summary>
        IMsdCounter IMsdCounters.TurboPumpBearingUse => TurboPumpBearingUse;

        IMsdCounter IMsdCounters.TurboPumpOilCartridgeUse => TurboPumpOilCartridgeUse;

        IMsdCounter IMsdCounters.ForelinePumpOilUse => ForelinePumpOilUse;

        IMsdCounter IMsdCounters.ForelinePumpOilAge => ForelinePumpOilAge;

        IMsdCounter IMsdCounters.VacuumFluidOfDiffusionPumpAge => VacuumFluidOfDiffusionPumpAge;

        IMsdCounter IMsdCounters.OilFreeForelinePumpAge => OilFreeForelinePumpAge;

        /// <summary>
        /// The interface enumeration goes through Items, so its order and its membership follow
        /// Items.
        /// </summary>
        IEnumerable<IMsdCounter> IMsdCounters.Counters => Items;

        /// <summary>
        /// Замена подшипника насоса
        /// </summary>
        public MsdCounterWrapper<FlashCounters> TurboPumpBearingUse { get; set; }

        /// <summary>
        /// Замена масла форвакуумного насоса
        /// </summary>
        public MsdCounterWrapper<FlashCounters> ForelinePumpOilUse { get; set; }

        /// <summary>
        /// Срок эксплуатации масла форвакуумного насоса
        /// </summary>
        public MsdCounterWrapper<FlashCounters> ForelinePumpOilAge { get; set; }

        /// <summary>
        /// Срок эксплуатации вакуумной жидкости диффузионного насоса
        /// </summary>
        public MsdCounterWrapper<FlashCounters> VacuumFluidOfDiffusionPumpAge { get; set; }

        /// <summary>
        /// Срок эксплуатации безмасляного форвакуумного насоса
        /// </summary>
        public MsdCounterWrapper<FlashCounters> OilFreeForelinePumpAge { get; set; }

        /// <summary>
        /// Fixed order of all six counters. Every new counter must be added here as well, or it
        /// will not be updated, subscribed for reset, or listed as a maintenance operation.
        /// </summary>
        public IEnumerable<MsdCounterWrapper<FlashCounters>> Items
        {
            get
            {
                yield return TurboPumpOilCartridgeUse;
                yield return TurboPumpBearingUse;
                yield return ForelinePumpOilUse;
                yield return ForelinePumpOilAge;
                yield return VacuumFluidOfDiffusionPumpAge;
                yield return OilFreeForelinePumpAge;
            }
        }
    }
}
