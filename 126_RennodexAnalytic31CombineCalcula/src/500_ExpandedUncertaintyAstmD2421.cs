/*
 * Sorts each fraction into an uncertainty category and evaluates a piecewise-linear formula for
 * its expanded uncertainty U. The repeatability limit and the molar and mass absolute errors are
 * all built from U. The constructor builds a synonym lookup of reference components. GetDgType
 * classifies each fraction name once through DetectDgType and caches the result.
 * CalcExpandedUncertainty then picks the segment whose range holds the concentration, and a value
 * outside every segment gives NaN, which the error methods turn into zero. The methane and
 * methanol formulas also depend on the modes given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Reference;
using Rennodex.Reference.Helpers;

namespace Rennodex.Analytic31.Combine.Calculations
{
    /// <summary>
    /// Поля расширенной неопределённости ГОСТ Р 57851.1-2017
    /// </summary>
    public enum Gost57851_1DgFractionExpandedUncertaintyType
    {
        /// <summary>
        /// DetectDgType returns Undefined for a known component that fits no group, and
        /// CalcExpandedUncertainty gives it zero instead of NaN.
        /// </summary>
        Undefined = -1,

        /// <summary>
        /// Азот (N2), кислород (O2), гелий (He), водород (H2), диоксид углерода (CO2)
        /// </summary>
        Component = 0,
        /// <summary>
        /// These names share the value 0 with Component, so a switch cannot tell them apart and
        /// they all reach the Component formulas; C2 to C10 below share the value of C2C10 in the
        /// same way.
        /// </summary>
        DgNitrogen = 0,
        O2 = 0,
        He = 0,
        H2 = 0,
        CO2 = 0,
        /// <summary>
        /// Метан (C1) ограниченного состава (ГОСТ Р 57851.1-2017, п.7.2.3.3.3)
        /// </summary>
        Methane = 1,
        /// <summary>
        /// С2-С10
        /// </summary>
        C2C10 = 2,
        C2 = 2,
        C3 = 2,
        C4 = 2,
        C5 = 2,
        C6 = 2,
        C7 = 2,
        C8 = 2,
        C9 = 2,
        C10 = 2,
        /// <summary>
        /// С6+
        /// </summary>
        C6Plus = 3,
        /// <summary>
        /// Сернистые соединения
        /// </summary>
        Sulphide = 4,
        /// <summary>
        /// Метанол
        /// </summary>
        Methanol = 5
    }

    /// <summary>
    /// Расчет расширенной неопределенности U по формулам из ГОСТ Р 57851.1-2017
    /// </summary>
    public class Gost57851_1_2017_DgExpandedUncertaintyCalculator : IExpandedUncertaintyCalculator, IRepeatabilityLimitCalculator, IAbsoluteErrorCalculator
    {
        /// <summary>
        /// Keyed by the ToSynonym form of every name of every component; ToDictionary throws
        /// ArgumentException if two names give the same key, so duplicate synonyms make the
        /// constructor fail.
        /// </summary>
        private readonly Dictionary<string, DistComponent> _componentBySynonym;
        /// <summary>
        /// Cache keyed by the raw fraction name, not its synonym form; GetDgType fills it lazily
        /// and nothing here ever removes entries.
        /// </summary>
        private readonly Dictionary<string, Gost57851_1DgFractionExpandedUncertaintyType> _typeBySynonym;
        /// <summary>
        /// Only DistillationMethane.ByAnalysis turns on the methane formula; in any other mode
        /// methane gets NaN.
        /// </summary>
        private readonly DistillationMethane _methaneType;
        /// <summary>
        /// Chooses between the Direct and Water formula sets for methanol; any other value leaves
        /// methanol at NaN.
        /// </summary>
        private readonly DistillationMethanol _methanolType;

        public Gost57851_1_2017_DgExpandedUncertaintyCalculator(IEnumerable<DistComponent> components, DistillationMethane methaneType, DistillationMethanol methanolType)
        {
            _methaneType = methaneType;
            _methanolType = methanolType;
            _componentBySynonym = components.SelectMany(c => c.Names, (component,
                    synonymName) => new KeyValuePair<string, DistComponent>(synonymName.ToSynonym(), component))
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            _typeBySynonym = new Dictionary<string, Gost57851_1DgFractionExpandedUncertaintyType>();
        }

        /// <summary>
        /// The limit is 1.2 × U at the average concentration, and NaN is passed on unchanged; for
        /// example, a Component fraction averaging 2.0 gets U = 0.033·2 + 0.07 = 0.136 and a limit
        /// of 0.1632.
        /// </summary>
        public double CalcRepeatabilityLimit(IAvgFraction fraction)
        {
            Gost57851_1DgFractionExpandedUncertaintyType dgType = GetDgType(fraction.Name);
            return 1.2 * CalcExpandedUncertainty(fraction.AverageConcentration,dgType);
        }

        /// <summary>
        /// Returns the spread between the largest and smallest value the fraction enumerates,
        /// whatever its category; 1.02, 0.98 and 1.05 give 0.07. NaN values fail both comparisons
        /// and are skipped, and with no values the two sentinels remain and the result is positive
        /// infinity.
        /// </summary>
        public double CalcAcceptability(IAvgFraction fraction)
        {
            double maxConc = double.MinValue;
            double minConc = double.MaxValue;

            foreach (var conc in fraction)
            {
                if (conc > maxConc)
                {
                    maxConc = conc;
                }
                if (conc < minConc)
                {
                    minConc = conc;
                }
            }
            return Math.Abs(maxConc - minConc);
        }

        /// <summary>
        /// Converts U from the molar to the mass basis by the ratio Wmass / Xmol, so the relative
        /// error is the same on both bases; Xmol 0.5, Wmass 0.8 and a Component fraction give U =
        /// 0.09·0.5 + 0.006 = 0.051, and the error is 0.8·0.051/0.5 = 0.0816.
        /// </summary>
        public double CalcWAbsoluteError(IFraction fraction)
        {
            Gost57851_1DgFractionExpandedUncertaintyType dgType = GetDgType(fraction.Name);
            double wAbsoluteError = fraction.Wmass * CalcExpandedUncertainty(fraction.Xmol, dgType) / fraction.Xmol;
            // NaN appears when Xmol lies outside every segment of its category, including Xmol =
            // 0, and the error is then reported as zero.
            if (double.IsNaN(wAbsoluteError))
            {
                wAbsoluteError = 0;
            }
            return wAbsoluteError;
        }

        /// <summary>
        /// On the molar basis the absolute error is U itself, with NaN replaced by zero.
        /// </summary>
        public double CalcXAbsoluteError(IFraction fraction)
        {
            Gost57851_1DgFractionExpandedUncertaintyType dgType = GetDgType(fraction.Name);
            double xAbsoluteError = CalcExpandedUncertainty(fraction.Xmol, dgType);
            if (double.IsNaN(xAbsoluteError))
            {
                xAbsoluteError = 0;
            }
            return xAbsoluteError;
        }

        /// <summary>
        /// Each segment includes its upper bound, so a boundary value uses the lower segment's
        /// formula; an x below the first segment, above the last, or NaN leaves the result at NaN.
        /// </summary>
        public double CalcExpandedUncertainty(double x, Gost57851_1DgFractionExpandedUncertaintyType type)
        {
            // NaN means that no formula applies; each case overwrites it only inside a matching
            // range.
            double result = double.NaN;

            switch (type)
            {
                case Gost57851_1DgFractionExpandedUncertaintyType.Component:
                    // At x = 0.005 the first segment gives 0.0015; at x = 0.006 the second gives
                    // 0.1·0.006 + 0.001 = 0.0016. This category ends at 30.
                    if (x >= 0.001 && x <= 0.005)
                    {
                        result = 0.3 * x;
                    }
                    else if (x > 0.005 && x <= 0.01)
                    {
                        result = 0.1 * x + 0.001;
                    }
                    else if (x > 0.01 && x <= 0.1)
                    {
                        result = 0.145 * x + 0.0005;
                    }
                    else if (x > 0.1 && x <= 1.0)
                    {
                        result = 0.09 * x + 0.006;
                    }
                    else if (x > 1.0 && x <= 10.0)
                    {
                        result = 0.033 * x + 0.07;
                    }
                    else if (x > 10.0 && x <= 30.0)
                    {
                        result = 0.015 * x + 0.25;
                    }
                    break;
                case Gost57851_1DgFractionExpandedUncertaintyType.Methane:
                    // Applies only from 30 to 99.97 and only in ByAnalysis mode, and U falls as x
                    // rises; x = 90 gives 0.47 − 0.063 = 0.407.
                    if (x >= 30.0 && x <= 99.97 && _methaneType == DistillationMethane.ByAnalysis)
                    {
                        result = 0.47 - 0.0007 * x;
                    }
                    break;
                // Up to 1.0 the segments match those of Component, but here the last segment runs
                // from 1 to 25 instead of splitting at 10 and going on to 30.
                case Gost57851_1DgFractionExpandedUncertaintyType.C2C10:
                    if (x >= 0.001 && x <= 0.005)
                    {
                        result = 0.3 * x;
                    }
                    else if (x > 0.005 && x <= 0.01)
                    {
                        result = 0.1 * x + 0.001;
                    }
                    else if (x > 0.01 && x <= 0.1)
                    {
                        result = 0.145 * x + 0.0005;
                    }
                    else if (x > 0.1 && x <= 1.0)
                    {
                        result = 0.09 * x + 0.006;
                    }
                    else if (x > 1.0 && x <= 25.0)
                    {
                        result = 0.033 * x + 0.07;
                    }
                    break;
                case Gost57851_1DgFractionExpandedUncertaintyType.C6Plus:
                    // A single segment from 0.005 to 1.5; x = 1.0 gives 0.1507.
                    if (x >= 0.005 && x <= 1.5)
                    {
                        result = 0.15 * x + 0.0007;
                    }
                    break;
                case Gost57851_1DgFractionExpandedUncertaintyType.Sulphide:
                    // Four segments cover the range from 0.001 to 35; x = 0.5 falls in the second
                    // and gives 0.08·0.5 + 0.0007 = 0.0407.
                    if (x >= 0.001 && x <= 0.01)
                    {
                        result = 0.15 * x + 0.00001;
                    }
                    else if (x > 0.01 && x <= 1.0)
                    {
                        result = 0.08 * x + 0.0007;
                    }
                    else if (x > 1.0 && x <= 10.0)
                    {
                        result = 0.047 * x + 0.033;
                    }
                    else if (x > 10.0 && x <= 35.0)
                    {
                        result = 0.02 * x + 0.3;
                    }
                    break;
                case Gost57851_1DgFractionExpandedUncertaintyType.Methanol:
                    // The inner switch has no default, so a mode other than Direct or Water leaves
                    // the result at NaN.
                    switch (_methanolType)
                    {
                        case DistillationMethanol.Direct:
                            if (x >= 0.002 && x <= 0.01)
                            {
                                result = 0.19 * x + 0.0001;
                            }
                            else if (x > 0.01 && x <= 0.05)
                            {
                                result = 0.15 * x + 0.0005;
                            }
                            break;
                        case DistillationMethanol.Water:
                            if (x >= 0.001 && x <= 0.05)
                            {
                                result = 0.1 * x + 0.0002;
                            }
                            break;
                    }
                    break;
                // Zero instead of NaN, so unclassified components add no uncertainty.
                case Gost57851_1DgFractionExpandedUncertaintyType.Undefined:
                    result = 0;
                    break;
                default:
                    // Reached only by a value the enum does not declare, such as an integer cast
                    // to it.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            return result;
        }

        /// <summary>
        /// Classifies each distinct fraction name once and reuses the result afterwards; a null
        /// name makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public Gost57851_1DgFractionExpandedUncertaintyType GetDgType(string fractionName)
        {
            if (!_typeBySynonym.TryGetValue(fractionName, out Gost57851_1DgFractionExpandedUncertaintyType dgType))
            {
                dgType = DetectDgType(fractionName);
                _typeBySynonym.Add(fractionName, dgType);
            }
            return dgType;
        }

        /// <summary>
        /// The order of the tests decides the category. Plus-notation names come first. Names
        /// missing from the reference become Component. Sulfur is tested before methanol, then
        /// carbon count for hydrocarbons, then the listed gases. A hydrocarbon that contains sulfur
        /// is therefore Sulphide.
        /// </summary>
        private Gost57851_1DgFractionExpandedUncertaintyType DetectDgType(string fractionName)
        {
            // Only names that TryParseCnName accepts with the plus flag set become C6Plus; a plain
            // carbon-number name goes on to the synonym lookup.
            if (DistillationCommonFunctions.TryParseCnName(fractionName, out int _, out bool isPlusNotation) && isPlusNotation)
            {
                return Gost57851_1DgFractionExpandedUncertaintyType.C6Plus;
            }
            // This lookup uses the synonym form of the name, while the cache in GetDgType uses the
            // name as given.
            _componentBySynonym.TryGetValue(fractionName.ToSynonym(), out DistComponent component);
            if (component == null)
            {
                // Names missing from the reference get the Component formulas, not Undefined.
                return Gost57851_1DgFractionExpandedUncertaintyType.Component;
            }

            if (component.HasSulfur)
            {
                return Gost57851_1DgFractionExpandedUncertaintyType.Sulphide;
            }

            if (component.IsMethanol)
            {
                return Gost57851_1DgFractionExpandedUncertaintyType.Methanol;
            }

            if (component.IsHydrocarbon)
            {
                if (component.FormulaCn == 1)
                {
                    return Gost57851_1DgFractionExpandedUncertaintyType.Methane;
                }
                if (component.FormulaCn >= 2 && component.FormulaCn <= 10)
                {
                    return Gost57851_1DgFractionExpandedUncertaintyType.C2C10;
                }
                // A hydrocarbon with FormulaCn above 10 also uses the C6Plus formula; one with
                // FormulaCn below 1 goes on to the gas checks.
                if (component.FormulaCn > 10)
                {
                    return Gost57851_1DgFractionExpandedUncertaintyType.C6Plus;
                }
            }

            if (component.IsNitrogen
                || component.IsOxygen
                || component.IsHelium
                || component.IsHydrogen
                || component.IsCarbonDioxide)
            {
                return Gost57851_1DgFractionExpandedUncertaintyType.Component;
            }

            // For example, a known component that has no sulfur, is not methanol or a hydrocarbon
            // and is none of the listed gases.
            return Gost57851_1DgFractionExpandedUncertaintyType.Undefined;
        }
    }
}
