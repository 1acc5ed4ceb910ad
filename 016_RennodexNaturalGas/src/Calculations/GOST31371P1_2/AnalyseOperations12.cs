/*
 * Changes a chromatogram's component concentrations in place. It normalises them to a total, fills
 * in methane by difference, applies air correction, converts between molar, mass and volume
 * shares, and merges named groups into single components. It also classifies how each component
 * was found. Normalize is the common last step: operations that change concentrations record the
 * total first, then rescale back to it. Undetected components are held fixed in that step. Two
 * helpers read averaged run tables or calibration components instead of one chromatogram: they
 * compute a weighted undetected total and an air correction.
 */
using System;
using System.Collections.Generic;
using Rennodex.Auxiliary.Collections;
using Rennodex.Auxiliary.Mathematic;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2
{
    using Ref = Reference.Ready;

    public static class AnalyseOperations12
    {
        /// <summary>
        /// Возвращает общую концентрацию хроматограмм (сумму концентраций всех их компонентов)
        /// </summary>
        /// <param name="analyse">Хроматограмма</param>
        /// <returns>Суммарная концентрация компонентов хроматограммы</returns>
        public static double GetConcentration(Analyse12 analyse)
        {
            // The sum covers every component, whatever its identity.
            return AuxCont.Summ(analyse.Components, c => c.Concentration);
        }

        /// <summary>
        /// Нормализует хроматограмму по уровню <paramref name="norm"/>. При этом
        /// концентрации, полученные встроенным методом, не изменяются.
        /// </summary>
        public static void Normalize(Analyse12 analyse, double norm)
        {
            // Undetected components are held fixed; only the remaining components are scaled to fill
            // norm minus the fixed part.
            double internum = 0, sum = 0;
            foreach (AnalyseComponent12 comp in analyse.Components)
            {
                sum += comp.Concentration;
                internum += comp.Identity == IdentityMethod.Undetected ? comp.Concentration : 0;
            }

            // For example, an Undetected component at 2 and the others summing to 48, normalised
            // to 100, give a factor of 98 / 48. The others then total 98.
            double factor = (norm - internum) / (sum - internum);
            // An exact factor of 1 skips the rescaling pass.
            if (factor != 1)
                foreach (AnalyseComponent12 comp in analyse.Components)
                    comp.Concentration *= comp.Identity == IdentityMethod.Undetected ? 1 : factor;
        }

        public static void EnsureMethanPresent(Analyse12 calc, PartUnits partUnits)
        {
            AnalyseComponent12 methan = calc.Components.Find(Ref.Methan);
            if (methan == null)
            {
                // Methane takes whatever is left below 1 or 100, depending on the units. For
                // example, other components summing to 97 % give 3 %.
                double value = (partUnits == PartUnits.Unity ? 1 : 100) - GetConcentration(calc);
                // The added methane has identity Basic, so Detection reports it as found by
                // difference.
                methan = new AnalyseComponent12(
                    Ref.Methan.Token, String.Empty, value,
                    Double.NaN, Double.NaN, Double.NaN, -1, null, null,
                    Double.NaN, 0, IdentityMethod.Basic
                    );
                if (methan.Concentration < 0)
                    throw new Exception("Отрицательная концентрация метана в результате расчета по разности.");
                calc.Components.Add(methan);
            }
        }

		public static void DoAirCorrection(Analyse12 calc, AirCorrectMode mode)
        {
            if (mode != AirCorrectMode.None)
            {
                AnalyseComponent12 oxyg = calc.Components.Find(Ref.Oxygen);
                AnalyseComponent12 nitr = calc.Components.Find(Ref.Nitrogen);
                if (oxyg != null && nitr != null)
                {
                    // The total is taken before nitrogen drops and oxygen is removed, so the final
                    // Normalize restores the original sum.
                    double amount = GetConcentration(calc);
                    // Oxygen above 0.02, or AirSeparate mode, takes N2/O2 = 78/21 as the air ratio;
                    // otherwise 100/21 is used. The threshold assumes percent units.
                    double airamount = oxyg.Concentration > 0.02 || mode == AirCorrectMode.AirSeparate ? 78 : 100;
                    // For example, 0.5 % oxygen takes 78 / 21 × 0.5 ≈ 1.86 off nitrogen.
                    nitr.Concentration -= airamount / 21d * oxyg.Concentration;
                    // Oxygen is dropped entirely. Its air share is assumed to be accounted for by
                    // the nitrogen reduction.
                    calc.Components.Remove(oxyg);
                    if (nitr.Concentration < 0)
                        throw new Exception("Отрицательная концентрация азота в результате коррекции по воздуху.");
                    Normalize(calc, amount);
                }
            }
        }

        /// <summary>
        /// Undetected and Basic count as calculated; every other identity counts as analysed.
        /// </summary>
        public static DetectionWay Detection(AnalyseComponent12 component)
        {
            switch (component.Identity)
            {
                case IdentityMethod.Undetected:
                case IdentityMethod.Basic:
                    return DetectionWay.ByDifference;
                default:
                    return DetectionWay.ByAnalyse;
            }
        }

        public static bool IsDetectedByAnalyse(AnalyseComponent12 component)
        {
            // This returns true for any identity other than Undetected or Basic.
            return Detection(component) == DetectionWay.ByAnalyse;
        }

        /// <summary>
        /// Возвращает информацию о способе детекции метана в хроматограмме.
        /// </summary>
        public static DetectionWay MethanDetection(Analyse12 analyse)
        {
            // The result depends on the identity of the methane component found by reference.
            AnalyseComponent12 methan = analyse.Components.Find(Ref.Methan);
            return Detection(methan);
        }

        /// <summary>
        /// Детектируется ли метан по результатам анализа во входной хроматограмме.
        /// </summary>
        public static bool IsMethanByAnalyse(Analyse12 analyse)
        {
            AnalyseComponent12 methan = analyse.Components.Find(Ref.Methan);
            return IsDetectedByAnalyse(methan);
        }

        /// <summary>
        /// Изменяет способ отображения концентраций хроматограммы.
        /// </summary>
        /// <param name="calc">Хроматограмма</param>
        /// <param name="src">Рассчитанный метод</param>
        /// <param name="dst">Требуемый метод</param>
        public static void ChangeAmountPartType(Analyse12 calc, PartType src, PartType dst)
        {
            // The total is captured first, so the converted shares are rescaled back to the same
            // sum. Only the ratios between components change.
            double amount = GetConcentration(calc);
            calc.Components.ForEach(c => c.Concentration = GetAnotherTypeAmount(c, src, dst));
            Normalize(calc, amount);
        }

        private static double GetAnotherTypeAmount(BasicComponent comp, PartType src, PartType dst)
        {
            return GetAnotherTypeAmount(comp.Reference, comp.Concentration, src, dst);
        }

        /// <summary>
        /// MolarMass and CompressFactor both come from the component's Reference.
        /// </summary>
        private static double GetAnotherTypeAmount(Reference refd, double amount, PartType src, PartType dst)
        {
            switch (src)
            {
                case PartType.Molar:
                    switch (dst)
                    {
                        case PartType.Molar: return amount;
                        // Mass share is molar times MolarMass, volume share is molar times
                        // CompressFactor; each reverse case divides by the same factor.
                        case PartType.Mass: return amount * refd.MolarMass;
                        case PartType.Volume: return amount * refd.CompressFactor;
                    }
                    break;
                case PartType.Mass:
                    switch (dst)
                    {
                        case PartType.Molar: return amount / refd.MolarMass;
                        case PartType.Mass: return amount;
                        case PartType.Volume: return amount / refd.MolarMass * refd.CompressFactor;
                    }
                    break;
                case PartType.Volume:
                    switch (dst)
                    {
                        case PartType.Molar: return amount / refd.CompressFactor;
                        case PartType.Mass: return amount / refd.CompressFactor * refd.MolarMass;
                        case PartType.Volume: return amount;
                    }
                    break;
            }
            // This is reached only for PartType values that none of the cases cover.
            throw new ArgumentOutOfRangeException("Wrong PartType combination");
        }

        public static void ConvertToMolarPartsInPercent(Analyse12 calc, PartType ptype, PartUnits punits)
        {
            // Unity fractions are scaled to percent before the conversion.
            if (punits == PartUnits.Unity)
                calc.Components.ForEach(c => c.Concentration *= 100);
            // After conversion, Normalize keeps the percent total of the scaled values.
            ChangeAmountPartType(calc, ptype, PartType.Molar);
        }

        public static void MergeComponentGroups(Analyse12 calc)
        {
            // Group names are matched case-insensitively. A group with one member is still merged,
            // which renames the component to its group.
            Dictionary<string, List<AnalyseComponent12>> groups =
                new Dictionary<string, List<AnalyseComponent12>>(StringComparer.OrdinalIgnoreCase);
            List<AnalyseComponent12> gr;

            // Members are only collected here. The removals happen in the next loop, because
            // changing Components while enumerating it would throw.
            foreach (AnalyseComponent12 comp in calc.Components)
            {
                // Components with an empty group are left as they are.
                if (comp.Group != String.Empty)
                {
                    if (!groups.TryGetValue(comp.Group, out gr))
                        groups.Add(comp.Group, gr = new List<AnalyseComponent12>());
                    gr.Add(comp);
                }
            }

            foreach (var pair in groups)
            {
                AnalyseComponent12 merge = null;
                foreach (AnalyseComponent12 comp in pair.Value)
                {
                    // This check repeats for every member, but only the group name is tested. A
                    // clash means the merged component would share a name with an existing one.
                    if (calc.Components.Find(pair.Key) != null)
                        throw new AlgorithmException("При суммировании в группы компонентов анализа, обнаружен компонент с именем совпадающим с названием группы: {0}.",
                            pair.Key);
                    // The merged component is created from the first member. It takes the group as
                    // its name and no group of its own.
                    merge = merge ?? new AnalyseComponent12(comp.Group, String.Empty,
                        0, 0, 0, 0, 0, new double[0], new string[0], 0, 0, comp.Identity);

                    if (merge.Identity != comp.Identity)
                        throw new AlgorithmException("Различные методы идентификации у компонентов суммируемых в группу. Хроматограмма {0}, компонент {1}.",
                            calc.Injection.ToString(), comp);

                    // The member leaves the list, and its Analyse link is cleared.
                    calc.Components.Remove(comp);
                    merge.Concentration += comp.Concentration;
                    merge.ConcentrationPredefined += comp.ConcentrationPredefined;
                    merge.ConcentrationMinimum += comp.ConcentrationMinimum;
                    merge.ConcentrationMaximum += comp.ConcentrationMaximum;
                    merge.Response += comp.Response;
                    // Uncertainties add as a root sum of squares. For example, 3 and 4 give √25 =
                    // 5 after the square root below.
                    merge.Uncertainty += Math.Pow(comp.Uncertainty, 2);
                }
                merge.Uncertainty = Math.Sqrt(merge.Uncertainty);
                // The merged component goes to the end of the list.
                calc.Components.Add(merge);
            }
        }

        /// <summary>
        /// Adds up the inverse-variance weighted mean concentration of every row whose first run is
        /// Undetected. For example, rows weighted to 12 and to 0.5 give 12.5.
        /// </summary>
        public static double AverageUndetectSumForEqually(AnalyseComponentMatrix12 matrix12)
        {
            double undetect = 0;
            foreach (AnalyseComponent12[] row in matrix12.Values)
            {
                if (row[0].Identity == IdentityMethod.Undetected)
                {
                    // wei starts at 0, so the denominator is Σw.
                    double avg = 0, wei = 0;
                    foreach (AnalyseComponent12 comp in row)
                    {
                        if (comp.Identity == IdentityMethod.Undetected)
                        {
                            // The weight is 1/u². It is taken per run, so a run with a smaller
                            // uncertainty pulls the mean toward it.
                            double w = 1 / comp.Uncertainty / comp.Uncertainty;
                            avg += comp.Concentration * w;
                            wei += w;
                        }
                        else
                        {
                            // If any run of the row is not Undetected, the whole row contributes 0.
                            avg = 0;
                            break;
                        }
                    }
                    undetect += avg / wei;
                }
            }
            return undetect;
        }

        /// <summary>
        /// This is the same air correction as DoAirCorrection, applied to calibration components' X
        /// values. Here the oxygen threshold depends on the units, and nothing is renormalised
        /// afterwards.
        /// </summary>
        public static void CorrectAir(List<CalcCalibrComponent> calCompList, AirCorrectMode airCorrectionMode, PartUnits amountPartUnits)
        {
            if (airCorrectionMode != AirCorrectMode.None)
            {
                CalcCalibrComponent oxyg = calCompList.Find(c => c.Reference == Reference.Ready.Oxygen);
                CalcCalibrComponent nitr = calCompList.Find(c => c.Reference == Reference.Ready.Nitrogen);
                if (oxyg != null && nitr != null)
                {
                    // 0.02 % and 0.0002 are the same share, in percent and in fractions of one.
                    double minOxyg = amountPartUnits == PartUnits.Percent ? 0.02 : 0.0002;
                    double amount = oxyg.X > minOxyg || airCorrectionMode == AirCorrectMode.AirSeparate ? 78 : 100;
                    nitr.X -= amount / 21d * oxyg.X;
                    // Oxygen is removed from the list before the negative nitrogen check. If that
                    // check throws, the list is already changed.
                    calCompList.Remove(oxyg);
                    if (nitr.X < 0)
                        throw new Exception("Отрицательная концентрация азота в результате коррекции по воздуху.");
                }
            }
        }
    }
}
