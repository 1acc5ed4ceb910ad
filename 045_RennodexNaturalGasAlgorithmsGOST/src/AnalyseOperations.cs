/*
 * Static helpers that edit an analysis's component list in place: summing concentrations,
 * rescaling to a target total, filling in methane by difference, applying the oxygen-based air
 * correction to nitrogen, converting between molar, volume and mass parts, and folding grouped
 * components into one sum component. GetConcentration supplies the totals that Normalize is asked
 * to restore. So DoAirCorrection and ChangeAmountPartType first change individual values and then
 * rescale back to the total taken before the change. Components whose Identity is Undetected or
 * Basic count as determined by difference, and all others as measured.
 */
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Auxiliary.Collections;
using System;
using System.Collections.Generic;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    public static class AnalyseOperations
    {
        //--Суммирование концентраций компонентов.
        public static double GetConcentration(Analyse analyse)
        {
            // Plain sum of every Concentration, undetected components included; an empty list
            // gives 0.
            return AuxCont.Summ(analyse.Components, (AnalyseComponent c) => { return c.Concentration; });
        }

        //--Приведение суммы  концентраций к единичному нормированному  или  процентному значению (с учетом неидентифицированных компонентов неизменными).
        public static void Normalize(Analyse analyse, double norm)
        {
            // Undetected components keep their values and all others get one common factor so that
            // the full sum equals norm. Example: norm 100, detected 60 and 30, undetected 5:
            // renorm = (100 − 5) / (95 − 5) ≈ 1.0556, giving 63.33 and 31.67 for a total of 100.
            // With nothing detected the factor may be infinite or NaN, but then it multiplies no
            // component and the list stays as it was.
            double undet = 0.0, sumall = 0.0;
            foreach (AnalyseComponent c in analyse.Components)
            {
                sumall += c.Concentration;
                undet += c.Identity == IdentityMethod.Undetected ? c.Concentration : 0.0;
            }
            var renorm = (norm - undet) / (sumall - undet);
            if (renorm != 1)
            {
                foreach (AnalyseComponent c in analyse.Components)
                {
                    c.Concentration *= c.Identity == IdentityMethod.Undetected ? 1.0 : renorm;
                }
            }
        }

        //--Расчет метана по разности до 100% для хроматограмм на чистном метане.
        public static void EnsureMethanPresent(Analyse calc, PartUnits partUnits)
        {
            AnalyseComponent methan = calc.Components.Find(Reference.Ready.Methan);
            if (methan != null)
            {
                return;
            }
            // The remainder up to 1 or 100, depending on the unit scale: with the rest summing to
            // 2.5 percent, methane gets 97.5. Identity Basic makes Detection report it as found by
            // difference.
            double metan = (partUnits == PartUnits.Unity ? 1.0 : 100.0) - GetConcentration(calc);
            methan = new AnalyseComponent(Reference.Ready.Methan.Token, string.Empty, metan, double.NaN, double.NaN,
                                          double.NaN, -1, null, double.NaN, 0.0, IdentityMethod.Basic);
            // A negative remainder means the other components already exceed the full scale, so
            // the analysis is rejected before methane is added.
            if (methan.Concentration < 0)
            {
                throw new Exception("Отрицательная концентрация метана в результате расчета по разности.");
            }
            calc.Components.Add(methan);
        }

        //--Расчет азота по разности при коррекции по воздуху.
        public static void DoAirCorrection(Analyse calc, AirCorrectMode mode)
        {
            if (mode == AirCorrectMode.None)
            {
                return;
            }
            AnalyseComponent oxygen = calc.Components.Find(Reference.Ready.Oxygen);
            AnalyseComponent nitrogen = calc.Components.Find(Reference.Ready.Nitrogen);
            if (oxygen == null || nitrogen == null)
            {
                return;
            }
            // The total is taken before nitrogen is reduced and oxygen dropped, so the final
            // Normalize spreads the removed amount back over the remaining detected components.
            double totalConc = GetConcentration(calc);
            // Oxygen above 0.02, or the AirSeparate mode, takes 78/21 of the oxygen away from
            // nitrogen; otherwise 100/21 is used. Example: oxygen 0.05 removes 78/21 × 0.05 ≈
            // 0.186 from nitrogen, while oxygen 0.01 in another mode removes about 0.048.
            double add = ((oxygen.Concentration > 0.02 || mode == AirCorrectMode.AirSeparate) ? 78.0 : 100.0);
            nitrogen.Concentration = nitrogen.Concentration - add / 21.0 * oxygen.Concentration;
            calc.Components.Remove(oxygen);
            if (nitrogen.Concentration < 0)
            {
                throw new Exception("Отрицательная концентрация азота в результате коррекции по воздуху.");
            }
            Normalize(calc, totalConc);
        }

        //--Способ определения компонента.
        public static DetectionWay Detection(AnalyseComponent component)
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

        //--Определен ли компонент по хроматограмме?
        public static bool IsDetectedByAnalyse(this AnalyseComponent component)
        {
            return (Detection(component) == DetectionWay.ByAnalyse);
        }

        //--Способ определения метана.
        public static DetectionWay MethanDetection(Analyse analyse)
        {
            // Detection reads Identity from whatever Find returns, so a methane component has to
            // be in the list, as EnsureMethanPresent arranges.
            AnalyseComponent methan = analyse.Components.Find(Reference.Ready.Methan);
            return Detection(methan);
        }

        //--Определен ли метан по хроматограмме?
        public static bool IsMethanByAnalyse(Analyse analyse)
        {
            AnalyseComponent methan = analyse.Components.Find(Reference.Ready.Methan);
            return IsDetectedByAnalyse(methan);
        }

        //--Пересчет концентраций компонентов в различные типы долей.
        public static void ChangeAmountPartType(Analyse calc, PartType src, PartType dst)
        {
            // Each component is converted on its own. Normalize then rescales the detected
            // components so the total equals the sum before conversion, and undetected ones keep
            // their converted value. Example: mass 32 of a component with molar mass 16 becomes 2
            // before rescaling.
            double norm = GetConcentration(calc);
            calc.Components.ForEach(
                (AnalyseComponent c) => { c.Concentration = GetAnotherTypeAmount(c, src, dst); });
            Normalize(calc, norm);
        }

        private static double GetAnotherTypeAmount(BasicComponent comp, PartType src, PartType dst)
        {
            return GetAnotherTypeAmount(comp.Reference, comp.Concentration, src, dst);
        }

        /// <summary>
        /// Volume and mass are both reached through the molar amount: volume = molar ×
        /// CompressFactor and mass = molar × MolarMass. Every other pair therefore divides by one
        /// factor and multiplies by the other. Any src or dst outside the three handled values
        /// falls through to the exception.
        /// </summary>
        private static double GetAnotherTypeAmount(Reference refd, double amount, PartType src, PartType dst)
        {
            switch (src)
            {
                case PartType.Molar:
                    switch (dst)
                    {
                        case PartType.Molar:
                            return amount;
                        case PartType.Volume:
                            return amount * refd.CompressFactor;
                        case PartType.Mass:
                            return amount * refd.MolarMass;
                    }
                    break;
                case PartType.Volume:
                    switch (dst)
                    {
                        case PartType.Molar:
                            return amount / refd.CompressFactor;
                        case PartType.Volume:
                            return amount;
                        case PartType.Mass:
                            return amount / refd.CompressFactor * refd.MolarMass;
                    }
                    break;
                case PartType.Mass:
                    switch (dst)
                    {
                        case PartType.Molar:
                            return amount / refd.MolarMass;
                        case PartType.Volume:
                            return amount / refd.MolarMass * refd.CompressFactor;
                        case PartType.Mass:
                            return amount;
                    }
                    break;
            }
            throw new ArgumentOutOfRangeException("Wrong PartType combination");
        }

        //--Приведение хроматограммы к молярным долям.
        public static void ConvertToMolarPartsInPercent(Analyse calc, PartType ptype, PartUnits punits)
        {
            // Unity-based values are first scaled to percent; the later conversion keeps the sum,
            // so the result stays on the percent scale.
            if (punits == PartUnits.Unity)
            {
                calc.Components.ForEach((AnalyseComponent c) => { c.Concentration *= 100.0; });
            }
            ChangeAmountPartType(calc, ptype, PartType.Molar);
        }

        //--Исправление групп компонентов.
        public static void MergeComponentGroups(Analyse calc)
        {
            // Components with an empty Group stay as they are; the rest are collected under their
            // group name, ignoring letter case, in list order.
            Dictionary<string, List<AnalyseComponent>> groups =
                new Dictionary<string, List<AnalyseComponent>>(StringComparer.OrdinalIgnoreCase);
            List<AnalyseComponent> comp;
            foreach (AnalyseComponent c in calc.Components)
            {
                if (c.Group == string.Empty)
                {
                    continue;
                }
                if (!groups.TryGetValue(c.Group, out comp))
                {
                    groups.Add(c.Group, comp = new List<AnalyseComponent>());
                }
                comp.Add(c);
            }
            AnalyseComponent ASumm;
            foreach (KeyValuePair<string, List<AnalyseComponent>> d in groups)
            {
                ASumm = null;
                foreach (AnalyseComponent c in d.Value)
                {
                    // A component already present under the group's own name would clash with the
                    // sum component about to be added, so the merge stops.
                    if (calc.Components.Find(d.Key) != null)
                    {
                        throw new AlgorithmException("При суммировании в группы компонентов анализа, обнаружен компонент с именем совпадающим с названием группы: {0}.", d.Key);
                    }
                    // The sum component starts at zero and takes its identity from the first
                    // member; every later member must match that identity.
                    ASumm = ASumm ?? new AnalyseComponent(c.Group, string.Empty, 0.0, 0.0, 0.0, 0.0, 0, null, 0.0, 0.0,
                                                         c.Identity);
                    if (ASumm.Identity != c.Identity)
                    {
                        throw new AlgorithmException("Различные методы идентификации у компонентов суммируемых в группу. Хроматограмма {0}, компонент {1}.", calc.Injection.ToString(), c.ToString());
                    }
                    calc.Components.Remove(c);
                    ASumm.Concentration += c.Concentration;
                    ASumm.ConcentrationPredefined += c.ConcentrationPredefined;
                    ASumm.ConcentrationMinimum += c.ConcentrationMinimum;
                    ASumm.ConcentrationMaximum += c.ConcentrationMaximum;
                    ASumm.Response += c.Response;
                    // Uncertainties combine as a root sum of squares, finished after the loop:
                    // members with 0.3 and 0.4 give 0.5. All the other values simply add up.
                    ASumm.Uncertainty += Math.Pow(c.Uncertainty, 2);
                }
                ASumm.Uncertainty = Math.Sqrt(ASumm.Uncertainty);
                calc.Components.Add(ASumm);
            }
        }
    }
}
