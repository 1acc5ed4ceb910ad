/*
 * Calibrates chromatogram peaks, turns their areas into concentrations and attaches uncertainties,
 * using one of three methods (A, B or V) chosen per component. For A and B,
 * GetCalibratedPeaksMethodAorB derives a response factor from each standard peak and averages it
 * per name. CalcConcentrationMethodAorB then applies that factor to sample or control peaks. For
 * V, GetCalibratedPeaksMethodV fits linear calibrations per name, and CalcConcentrationMethodV
 * applies them. Both concentration paths end in ConcCheckAndCorrection, and CalcUncertainty then
 * sets Conc2.Delta from the coefficient tables or from fallbacks chosen by the static
 * UncertOutOfRange setting. Results pass between steps as peak extras keyed by Id plus a suffix,
 * so calibration must run before concentration, and concentration before uncertainty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rennodex.Analytic31.Combine.Base;
using Rennodex.Analytic31.Combine.Properties;
using Rennodex.Analytic31.CommonClasses;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;
using Rennodex.ReportHelper;

namespace Rennodex.Analytic31.Combine.Calculations
{
    /// <summary>
    /// All members are static. Apart from the UncertOutOfRange setting, every result is written
    /// back onto the PeakWrapper objects that callers pass in, as Conc, Conc2 or extras.
    /// </summary>
    public class Gost31371_7_2020ext
    {
        //IDS
        public const string Id = "Gost31371_7_2020";
        /// <summary>
        /// Message keys attached to peaks with AddExtra, each with the component name as value. The
        /// literal already carries the Id prefix, and CalcUncertainty adds this key with a trailing
        /// 2 when the settings fallback supplied the uncertainty.
        /// </summary>
        public const string MsgConcOutOfRange = "Gost31371_7_2020ConcOutOfRange";
        public const string MsgAnalysesLess5 = "Gost31371_7_2020AnalysesLess5";
        public const string MsgLevelsLess5 = "Gost31371_7_2020LevelsLess5";
        public const string MsgCalibrationLevels = "Gost31371_7_2020CalibrationLevels";
        /// <summary>
        /// Flag set by GetPeakUncertaintyData when a peak matches no table row and its formula has
        /// fewer than 6 carbon atoms.
        /// </summary>
        public const string UncontrolUncert = "Gost31371_7_2020UncontrolUncert";
        /// <summary>
        /// Flag set whenever a peak's name matches no table row. CalcUncertainty checks it to take
        /// the weighted-mean path instead of the settings fallback.
        /// </summary>
        public const string OutOfTable1 = "Gost31371_7_2020OutOfTable1";
        /// <summary>
        /// Unlike the message keys, these are stored as Id plus the constant, for example
        /// Gost31371_7_2020RangeInfo.
        /// </summary>
        public const string RangeInfo = "RangeInfo";
        public const string InRangeMethodA = "InRangeMethodA";
        public const string Method = "Method";

        //Extras
        private const string CalibrationFactor = "CalibrationFactor";
        /// <summary>
        /// Suffixes appended to Id to form extra keys. The averaged calibration factor uses Id +
        /// CalibrationFactor + 2, which concatenates to Gost31371_7_2020CalibrationFactor2.
        /// </summary>
        private const string RangeNorm = "RangeNorm";
        private const string ConcentrationStandard = "ConcentrationStandard";
        private const string UncertStandard = "UncertStandard";
        private const string Range = "Range";
        private const string ConcCalibrationCalculated = "ConcCalibrationCalculated";
        private const string Acceptability = "Acceptability";

        /// <summary>
        /// Recognised values of UncertOutOfRange. Any other value, null included, makes
        /// CalcPeakUncertaintyBySettings return NaN, because none of its branches then assigns the
        /// coefficients.
        /// </summary>
        private const string UncertOutOfRangeNaN = "NaN";
        private const string UncertOutOfRangeApproximation = "Approximation";
        private const string UncertOutOfRangeClosestLimit = "ClosestLimit";
        /// <summary>
        /// Note key suffix, added after Id when a chromatogram's concentration total falls outside
        /// 98 to 102.
        /// </summary>
        private const string Gost31371SumConcOutOfRange = "Gost31371SumConcOutOfRange";

        /// <summary>
        /// Process-wide setting read on every CalcPeakUncertaintyBySettings call, so changing it
        /// affects all later calculations.
        /// </summary>
        public static string UncertOutOfRange { get; set; }

        //PUBS
        public static readonly UncertaintyData[] UncertaintyMethodA =
        {
            new UncertaintyData {Name = "метан", Min = 40, Max = 99.97, Uk = -0.0023, Ub = 0.29},
            new UncertaintyData {Name = "этан", Min = 0.001, Max = 15, Uk = 0.04, Ub = 0.00026},
            new UncertaintyData {Name = "пропан", Min = 0.001, Max = 6, Uk = 0.06, Ub = 0.00024},
            new UncertaintyData {Name = "изобутан", Min = 0.001, Max = 4, Uk = 0.06, Ub = 0.00024},
            new UncertaintyData {Name = "н-бутан", Min = 0.001, Max = 4, Uk = 0.06, Ub = 0.00024 },
            new UncertaintyData {Name = "изопентан", Min = 0.001, Max = 2, Uk = 0.06, Ub = 0.00024 },
            new UncertaintyData {Name = "н-пентан", Min = 0.001, Max = 2, Uk = 0.06, Ub = 0.00024 },
            new UncertaintyData {Name = "неопентан", Min = 0.001, Max = 0.05, Uk = 0.06, Ub = 0.00024 },
            new UncertaintyData {Name = "C6+", Min = 0.005, Max = 1.5, Uk = 0.1, Ub = 0.001 },
            new UncertaintyData {Name = "гексаны", Min = 0.001, Max = 1, Uk = 0.06, Ub = 0.00024 },
            new UncertaintyData {Name = "гептаны", Min = 0.001, Max = 0.25, Uk = 0.06, Ub = 0.00024 },
            new UncertaintyData {Name = "октаны", Min = 0.001, Max = 0.05, Uk = 0.08, Ub = 0.00022 },
            new UncertaintyData {Name = "бензол", Min = 0.001, Max = 0.05, Uk = 0.08, Ub = 0.00022 },
            new UncertaintyData {Name = "толуол", Min = 0.001, Max = 0.05, Uk = 0.08, Ub = 0.00022 },
            new UncertaintyData {Name = "диоксид углерода", Min = 0.005, Max = 10, Uk = 0.06, Ub = 0.0012 },
            new UncertaintyData {Name = "гелий", Min = 0.001, Max = 0.5, Uk = 0.06, Ub = 0.00024 },
            new UncertaintyData {Name = "водород", Min = 0.001, Max = 0.5, Uk = 0.06, Ub = 0.00024 },
            new UncertaintyData {Name = "кислород", Min = 0.005, Max = 2, Uk = 0.06, Ub = 0.0012 },
            new UncertaintyData {Name = "азот", Min = 0.005, Max = 15, Uk = 0.04, Ub = 0.0013 },
            new UncertaintyData {Name = "метанол", Min = 0.001, Max = 0.05, Uk = 0.08, Ub = 0.00022 }
        };

        /// <summary>
        /// All method tables share one row layout: a component name, a concentration range [Min,
        /// Max] and coefficients giving uncertainty = Uk * conc + Ub. For example, этан at 2 in
        /// this table gives 0.04 * 2 + 0.0013 = 0.0813. GetPeakUncertaintyData also reads this
        /// table's C6+ row directly, and compares its Min values with table A for the low-range
        /// fallback.
        /// </summary>
        public static readonly UncertaintyData[] UncertaintyMethodB =
        {
            new UncertaintyData {Name = "метан", Min = 40, Max = 99.97, Uk = -0.0023, Ub = 0.29},
            new UncertaintyData {Name = "этан", Min = 0.005, Max = 15, Uk = 0.04, Ub = 0.0013},
            new UncertaintyData {Name = "пропан", Min = 0.005, Max = 6, Uk = 0.06, Ub = 0.0012},
            new UncertaintyData {Name = "изобутан", Min = 0.005, Max = 4, Uk = 0.06, Ub = 0.0012},
            new UncertaintyData {Name = "н-бутан", Min = 0.005, Max = 4, Uk = 0.06, Ub = 0.0012 },
            new UncertaintyData {Name = "изопентан", Min = 0.005, Max = 2, Uk = 0.06, Ub = 0.0012 },
            new UncertaintyData {Name = "н-пентан", Min = 0.005, Max = 2, Uk = 0.06, Ub = 0.0012 },
            new UncertaintyData {Name = "неопентан", Min = 0.005, Max = 0.05, Uk = 0.06, Ub = 0.0012 },
            new UncertaintyData {Name = "C6+", Min = 0.005, Max = 1.5, Uk = 0.1, Ub = 0.001 },
            new UncertaintyData {Name = "гексаны", Min = 0.005, Max = 1.5, Uk = 0.1, Ub = 0.001 },
            new UncertaintyData {Name = "диоксид углерода", Min = 0.005, Max = 10, Uk = 0.06, Ub = 0.0012 },
            new UncertaintyData {Name = "гелий", Min = 0.005, Max = 0.5, Uk = 0.06, Ub = 0.0012 },
            new UncertaintyData {Name = "водород", Min = 0.005, Max = 0.5, Uk = 0.06, Ub = 0.0012 },
            new UncertaintyData {Name = "кислород", Min = 0.005, Max = 2, Uk = 0.06, Ub = 0.0012 },
            new UncertaintyData {Name = "азот", Min = 0.005, Max = 15, Uk = 0.04, Ub = 0.0013 },
            new UncertaintyData {Name = "метанол", Min = 0.005, Max = 0.05, Uk = 0.06, Ub = 0.0012 }
        };

        /// <summary>
        /// Some names have two rows split at 0.025, and the second row's Min sits just above 0.025
        /// so that 0.025 itself takes the first row. Rows of one name must stay in ascending order,
        /// because the scan stops at the first row whose Min exceeds the concentration. Example:
        /// диоксид углерода at 0.05 skips the first row and gives 0.07 * 0.05 + 0.003 = 0.0065.
        /// </summary>
        public static readonly UncertaintyData[] UncertaintyMethodV =
        {
            new UncertaintyData { Name = "метан", Min = 40, Max = 99.97, Uk = 0.0012, Ub = 0.35 },
            new UncertaintyData { Name = "этан", Min = 0.005, Max = 15, Uk = 0.04, Ub = 0.001},
            new UncertaintyData { Name = "пропан", Min = 0.005, Max = 6, Uk = 0.06, Ub = 0.0010 },
            new UncertaintyData { Name = "изобутан", Min = 0.005, Max = 4, Uk = 0.06, Ub = 0.0010 },
            new UncertaintyData { Name = "н-бутан", Min = 0.005, Max = 4, Uk = 0.06, Ub = 0.0010 },
            new UncertaintyData { Name = "изопентан", Min = 0.005, Max = 2, Uk = 0.07, Ub = 0.0009 },
            new UncertaintyData { Name = "н-пентан", Min = 0.005, Max = 2, Uk = 0.07, Ub = 0.0009 },
            new UncertaintyData { Name = "неопентан", Min = 0.005, Max = 0.05, Uk = 0.1, Ub = 0.0008 },
            new UncertaintyData { Name = "гексаны", Min = 0.005, Max = 1, Uk = 0.06, Ub = 0.0010 },
            new UncertaintyData { Name = "C6+", Min = 0.005, Max = 1.5, Uk = 0.15, Ub = 0.0007 },
            new UncertaintyData { Name = "гептаны", Min = 0.005, Max = 0.25, Uk = 0.12, Ub = 0.0007 },
            new UncertaintyData { Name = "октаны", Min = 0.005, Max = 0.05, Uk = 0.14, Ub = 0.0006 },
            new UncertaintyData { Name = "бензол", Min = 0.005, Max = 0.05, Uk = 0.14, Ub = 0.0006 },
            new UncertaintyData { Name = "толуол", Min = 0.005, Max = 0.05, Uk = 0.14, Ub = 0.0006 },
            new UncertaintyData { Name = "диоксид углерода", Min = 0.005, Max = 0.025, Uk = 0.18, Ub = 0.0005 },
            new UncertaintyData { Name = "диоксид углерода", Min = 0.02500000001, Max = 10, Uk = 0.07, Ub = 0.003 },
            new UncertaintyData { Name = "гелий", Min = 0.005, Max = 0.5, Uk = 0.09, Ub = 0.0008 },
            new UncertaintyData { Name = "водород", Min = 0.005, Max = 0.5, Uk = 0.09, Ub = 0.0008 },
            new UncertaintyData { Name = "кислород", Min = 0.005, Max = 0.025, Uk = 0.11, Ub = 0.0009 },
            new UncertaintyData { Name = "кислород", Min = 0.02500000001, Max = 2, Uk = 0.07, Ub = 0.0020 },
            new UncertaintyData { Name = "азот", Min = 0.005, Max = 0.025, Uk = 0.11, Ub = 0.0009 },
            new UncertaintyData { Name = "азот", Min = 0.02500000001, Max = 15, Uk = 0.04, Ub = 0.0025 },
            new UncertaintyData { Name = "метанол", Min = 0.005, Max = 0.05, Uk = 0.12, Ub = 0.0007 }
        };

        /// <summary>
        /// Rows read by GetUncertaintyStandard. метан is split into several consecutive ranges, so
        /// callers receive an array of rows rather than a single row.
        /// </summary>
        public static readonly UncertaintyData[] UncertaintyStandard =
        {
            new UncertaintyData { Name = "метан", Min = 19.6, Max = 39.99999999999, Uk = -0.008, Ub = 0.76 },
            new UncertaintyData { Name = "метан", Min = 40, Max = 70, Uk = -0.0093, Ub = 0.939 },
            new UncertaintyData { Name = "метан", Min = 70.00000000001, Max = 85.71428571428571, Uk = -0.0093, Ub = 0.939 },
            new UncertaintyData { Name = "метан", Min = 85.71428571428571, Max = 97, Uk = -0.0037, Ub = 0.459 },
            new UncertaintyData { Name = "метан", Min = 97.00000000001, Max = 99.5, Uk = 0.1, Ub = 0 },
            new UncertaintyData { Name = "метан", Min = 99.50000000001, Max = 100, Uk = -0.0012, Ub = 0.15  },
            new UncertaintyData { Name = "этан", Min = 0.0007, Max = 15.3, Uk = 0.02, Ub = 8E-05  },
            new UncertaintyData { Name = "пропан", Min = 0.0007, Max = 6.3, Uk = 0.03, Ub = 8E-05  },
            new UncertaintyData { Name = "изобутан", Min = 0.0007, Max = 4.2, Uk = 0.03, Ub = 8E-05  },
            new UncertaintyData { Name = "н-бутан", Min = 0.0007, Max = 4.2, Uk = 0.03, Ub = 8E-05  },
            new UncertaintyData { Name = "изопентан", Min = 0.0007, Max = 2.1, Uk = 0.03, Ub = 8E-05  },
            new UncertaintyData { Name = "н-пентан", Min = 0.0007, Max = 2.1, Uk = 0.03, Ub = 8E-05  },
            new UncertaintyData { Name = "неопентан", Min = 0.0005, Max = 0.0575, Uk = 0.03, Ub = 8E-05  },
            new UncertaintyData { Name = "гексаны", Min = 0.0007, Max = 1.07, Uk = 0.03, Ub = 8E-05 },
            new UncertaintyData { Name = "C6+", Min = 0.004, Max = 1.575, Uk = 0.05, Ub = 0.0005 },
            new UncertaintyData { Name = "гептаны", Min = 0.0007, Max = 0.2675, Uk = 0.03, Ub = 8E-05  },
            new UncertaintyData { Name = "октаны", Min = 0.0007, Max = 0.0575, Uk = 0.04, Ub = 8E-05  },
            new UncertaintyData { Name = "бензол", Min = 0.0007, Max = 0.0575, Uk = 0.04, Ub = 8E-05  },
            new UncertaintyData { Name = "толуол", Min = 0.0007, Max = 0.0575, Uk = 0.04, Ub = 8E-05  },
            new UncertaintyData { Name = "диоксид углерода", Min = 0.004, Max = 10.5, Uk = 0.03, Ub = 0.0004 },
            new UncertaintyData { Name = "гелий", Min = 0.0007, Max = 0.535, Uk = 0.03, Ub = 8E-05  },
            new UncertaintyData { Name = "водород", Min = 0.0007, Max = 0.535, Uk = 0.03, Ub = 8E-05  },
            new UncertaintyData { Name = "кислород", Min = 0.004, Max = 2.1, Uk = 0.03, Ub = 0.0004 },
            new UncertaintyData { Name = "кислород+аргон", Min = 0.004, Max = 2.1, Uk = 0.04, Ub = 0.0004 },
            new UncertaintyData { Name = "азот", Min = 0.004, Max = 15.3, Uk = 0.02, Ub = 0.0004 },
            new UncertaintyData { Name = "метанол", Min = 0.0007, Max = 0.0575, Uk = 0.04, Ub = 8E-05  }
        };

        /// <summary>
        /// Same layout as UncertaintyStandard with narrower limits, for example этан 0.001 to 15
        /// instead of 0.0007 to 15.3.
        /// </summary>
        public static readonly UncertaintyData[] uncertaintyStandardWithoutTolerance =
        {
            new UncertaintyData { Name = "метан", Min = 20, Max = 39.99999999999, Uk = -0.008, Ub = 0.76 },
            new UncertaintyData { Name = "метан", Min = 40, Max = 70, Uk = -0.0093, Ub = 0.939 },
            new UncertaintyData { Name = "метан", Min = 70.00000000001, Max = 85.71428571428571, Uk = -0.0093, Ub = 0.939 },
            new UncertaintyData { Name = "метан", Min = 85.71428571528571, Max = 97, Uk = -0.0037, Ub = 0.459 },
            new UncertaintyData { Name = "метан", Min = 97.00000000001, Max = 99.5, Uk = 0.1, Ub = 0 },
            new UncertaintyData { Name = "метан", Min = 99.50000000001, Max = 99.97, Uk = -0.0012, Ub = 0.15  },
            new UncertaintyData { Name = "этан", Min = 0.001, Max = 15, Uk = 0.02, Ub = 8E-05  },
            new UncertaintyData { Name = "пропан", Min = 0.001, Max = 6, Uk = 0.03, Ub = 8E-05  },
            new UncertaintyData { Name = "изобутан", Min = 0.001, Max = 4, Uk = 0.03, Ub = 8E-05  },
            new UncertaintyData { Name = "н-бутан", Min = 0.001, Max = 4, Uk = 0.03, Ub = 8E-05  },
            new UncertaintyData { Name = "изопентан", Min = 0.001, Max = 2, Uk = 0.03, Ub = 8E-05  },
            new UncertaintyData { Name = "н-пентан", Min = 0.001, Max = 2, Uk = 0.03, Ub = 8E-05  },
            new UncertaintyData { Name = "неопентан", Min = 0.0005, Max = 0.05, Uk = 0.03, Ub = 8E-05  },
            new UncertaintyData { Name = "гексаны", Min = 0.001, Max = 1, Uk = 0.03, Ub = 8E-05 },
            new UncertaintyData { Name = "C6+", Min = 0.005, Max = 1.5, Uk = 0.05, Ub = 0.0005 },
            new UncertaintyData { Name = "гептаны", Min = 0.001, Max = 0.25, Uk = 0.03, Ub = 8E-05  },
            new UncertaintyData { Name = "октаны", Min = 0.001, Max = 0.05, Uk = 0.04, Ub = 8E-05  },
            new UncertaintyData { Name = "бензол", Min = 0.001, Max = 0.05, Uk = 0.04, Ub = 8E-05  },
            new UncertaintyData { Name = "толуол", Min = 0.001, Max = 0.05, Uk = 0.04, Ub = 8E-05  },
            new UncertaintyData { Name = "диоксид углерода", Min = 0.005, Max = 10, Uk = 0.03, Ub = 0.0004 },
            new UncertaintyData { Name = "гелий", Min = 0.001, Max = 0.5, Uk = 0.03, Ub = 8E-05  },
            new UncertaintyData { Name = "водород", Min = 0.001, Max = 0.5, Uk = 0.03, Ub = 8E-05  },
            new UncertaintyData { Name = "кислород", Min = 0.005, Max = 2, Uk = 0.03, Ub = 0.0004 },
            new UncertaintyData { Name = "кислород+аргон", Min = 0.005, Max = 2, Uk = 0.04, Ub = 0.0004 },
            new UncertaintyData { Name = "азот", Min = 0.005, Max = 15, Uk = 0.02, Ub = 0.0004 },
            new UncertaintyData { Name = "метанол", Min = 0.001, Max = 0.05, Uk = 0.04, Ub = 8E-05  }
        };

        /// <summary>
        /// Concentration bands, each paired with a MinCalibration to MaxCalibration range. No band
        /// covers the span between 15 and 40.
        /// </summary>
        public static readonly Gost31371AcceptableCalibrationConc[] AcceptableCalibrationConc =
        {
            new Gost31371AcceptableCalibrationConc { Min = 0.001, Max = 0.01, MinCalibration = 0.5, MaxCalibration = 3 },
            new Gost31371AcceptableCalibrationConc { Min = 0.01, Max = 1, MinCalibration = 0.5, MaxCalibration = 2 },
            new Gost31371AcceptableCalibrationConc { Min = 1, Max = 15, MinCalibration = 0.5, MaxCalibration = 1.5 },
            new Gost31371AcceptableCalibrationConc { Min = 40, Max = 75, MinCalibration = 0.8, MaxCalibration = 1.2},
            new Gost31371AcceptableCalibrationConc { Min = 75, Max = 90, MinCalibration = 0.9, MaxCalibration = 1.1},
            new Gost31371AcceptableCalibrationConc { Min = 90, Max = 100, MinCalibration = 0.95, MaxCalibration = 1.05 }
        };

        /// <summary>
        /// Concentration bands from just under 0.001 up to 99.9, each paired with a Deviation value
        /// that shrinks as concentration grows.
        /// </summary>
        public static readonly Gost31371Deviation[] StandardDeviation =
        {
            new Gost31371Deviation { Min = 0.001 - 1e-9, Max = 0.005, Deviation = 30 },
            new Gost31371Deviation { Min = 0.005, Max = 0.01, Deviation = 20 },
            new Gost31371Deviation { Min = 0.01, Max = 0.1, Deviation = 15 },
            new Gost31371Deviation { Min = 0.1, Max = 1, Deviation = 7 },
            new Gost31371Deviation { Min = 1,  Max = 10, Deviation = 5 },
            new Gost31371Deviation { Min = 10, Max = 90, Deviation = 2 },
            new Gost31371Deviation { Min = 90.000999999, Max = 99, Deviation = 0.5 },
            new Gost31371Deviation { Min = 99, Max = 99.9, Deviation = 0.05 }
        };

        /// <summary>
        /// Chooses V when any component has two or more distinct positive standard concentrations
        /// among the calibration peaks, and A otherwise. Example: этан standards at 2 and 5 give V.
        /// If every name has one level, or only zero standards, the result is A.
        /// </summary>
        public static Gost31371Method GetMethod(List<PeakWrapper> allCalibratedPeaks)
        {
            var groups = allCalibratedPeaks.GroupBy(p => p.Name);

            foreach (var group in groups)
            {
                // Re-filters the whole list rather than using the group, and drops zero standards
                // so that a blank level does not count as a second concentration.
                var peaks = allCalibratedPeaks.Where(p => p.Name == group.Key && p.ConcStandard.Value > 0);

                var peakFirst = peaks.FirstOrDefault();

                if (peakFirst == null) continue;

                // IsEqual is used instead of == so that values differing only by rounding noise
                // count as one level.
                if (peaks.Any(peak => !NumericExtension.IsEqual(peak.ConcStandard.Value, peakFirst.ConcStandard.Value)))
                    return Gost31371Method.V;
            }

            return Gost31371Method.A;
        }

        /// <summary>
        /// Chooses the method per peak in a fixed order. Manual mode always gives B and a linearity
        /// check gives V. A name without positive standards gives A, and several standard levels
        /// give V. Otherwise C6+ gets B and every other name gets A.
        /// </summary>
        public static Gost31371Method GetMethod(CombineData data, Gost31371DataProvider provider31371,
            PeakWrapper peak, bool isCheckLinearity = false)
        {
            if (!provider31371.IsCalcMethodAuto) return Gost31371Method.B;
            if (isCheckLinearity) return Gost31371Method.V;

            var peaks = provider31371.AllCalibratedPeaks.Where(p => p.Name == peak.Name && p.ConcStandard.Value > 0);
            var peakFirst = peaks.FirstOrDefault();

            if (peakFirst == null) return Gost31371Method.A;

            if (peaks.Any(p => !NumericExtension.IsEqual(p.ConcStandard.Value, peakFirst.ConcStandard.Value)))
                return Gost31371Method.V;

            // ToLower lets C6+ in any letter case match the c6+ literal.
            return peak.Name.ToLower() == "c6+" ? Gost31371Method.B : Gost31371Method.A;
        }

        /// <summary>
        /// For each calibration peak with a positive standard, computes the response factor conc *
        /// volume / area and its uncertainty. It then stores the factor averaged over each
        /// component name on every peak of that name. CalcConcentrationMethodAorB reads only the
        /// averaged value.
        /// </summary>
        public static void GetCalibratedPeaksMethodAorB(CombineData data, List<Chromatogram.Model.Chromatogram> chromatograms,
            Gost31371DataProvider provider31371)
        {
            foreach (var peak in provider31371.AllCalibratedPeaks.Where(p => p.ConcStandard.Value > 0))
            {
                var chrom = chromatograms.FirstOrDefault(c => c.Id == peak.ChromId);
                // A peak whose chromatogram is not in the list gets volume 0 and therefore factor
                // 0, which the averaging step below leaves out.
                double volume = chrom?.Sample.Volume.Value ?? 0;
                double concStandard = peak.ConcStandard.Value;
                // Example: standard 5, volume 1 and area 1000 give factor 0.005.
                double factor = concStandard * volume / peak.Area;
                peak.Extras.AddOrSet(new Extra { Key = Id + CalibrationFactor, Value = factor });

                // Passing isStandard as true keeps GetPeakUncertaintyData from falling back to the
                // carbon-group row for unlisted names.
                double uk = CalcPeakUncertainty(data, provider31371, peak, concStandard, true);
                // A NaN uncertainty leaves Conc2.Delta and RangeNorm unset but keeps the factor
                // stored above.
                if(double.IsNaN(uk)) continue;
                // Relative value scaled by 80: uk 0.08026 at standard 2 gives 80 * 0.08026 / 2 =
                // 3.2104.
                double uc = 80 * uk / concStandard;

                peak.Conc2.Delta = uk;
                peak.Extras.AddOrSet(new Extra { Key = Id + RangeNorm, Value = uc });
            }

            // This second pass runs only after every factor has been stored, so each average sees
            // all peaks of its name.
            var groups = provider31371.AllCalibratedPeaks.GroupBy(p => p.Name);

            foreach (var group in groups)
            {
                // Zero factors are excluded so they do not pull the average down, and peaks never
                // given a factor read as 0 by default. A name whose factors are all zero gets no
                // averaged extra at all.
                var peaks = provider31371.AllCalibratedPeaks.Where(p => p.Name == group.Key && !p.Extras.GetExtraValue(Id + CalibrationFactor, 0.0).IsZero(1e-15));

                if (peaks.Any() == false) continue;

                // Example: factors 0.005 and 0.0052 average to 0.0051.
                var averageFactor = peaks.Average(p => p.Extras.GetExtraValue(Id + CalibrationFactor, 0.0));

                foreach (var peak in provider31371.AllCalibratedPeaks)
                {
                    if (peak.Name != group.Key) continue;

                    // Written onto every calibration peak of the name, including those with zero
                    // standards, so the lookup in CalcConcentrationMethodAorB finds it on
                    // whichever standard peak comes first.
                    peak.Extras.AddOrSet(new Extra { Key = Id + CalibrationFactor + 2, Value = averageFactor });
                }
            }
        }

        /// <summary>
        /// Converts the areas of sample or control peaks into concentrations using the averaged
        /// factor of their standard peak. It then stores per-name averages in Conc2 and runs the
        /// sum check. Without a prior GetCalibratedPeaksMethodAorB no factor is found, and Conc
        /// keeps its previous value.
        /// </summary>
        public static void CalcConcentrationMethodAorB(CombineData data,
            Gost31371DataProvider provider31371, bool isControlPeaks)
        {
            var allPeaks = isControlPeaks ? provider31371.AllControlPeaks : provider31371.AllPeaks;

            foreach (var peak in allPeaks)
            {
                var chrom = data.Package.AllChromatograms.FirstOrDefault(c => c.Id == peak.ChromId);

                if (chrom == null) continue;

                double volume = chrom.Sample.Volume.Value;
                // Matches the standard by the peak's Standard name. NameOriginal decides only when
                // Standard is empty, because && binds tighter than ||. Only standard peaks with a
                // positive concentration qualify.
                var standardPeak = provider31371.AllCalibratedPeaks.FirstOrDefault(p => p.ConcStandard.Value > 0
                    && (p.Name == peak.Standard || string.IsNullOrEmpty(peak.Standard) && p.NameOriginal == peak.NameOriginal));

                if (standardPeak == null) continue;

                // The NaN default marks a standard peak without an averaged factor.
                var factor = standardPeak.Extras.GetExtraValue(Id + CalibrationFactor + 2, double.NaN);

                // Example: area 2000, factor 0.005 and volume 1 give 2000 * 0.005 / 1 = 10.
                if(!double.IsNaN(factor)) peak.Conc.Value = peak.Area * factor / volume;

                // The standard's concentration and Delta are kept on the peak for
                // CalcPeakUncertaintyByAppA.
                peak.Extras.AddOrSet(new Extra { Key = Id + ConcentrationStandard, Value = standardPeak.ConcStandard.Value });
                peak.Extras.AddOrSet(new Extra { Key = Id + UncertStandard, Value = standardPeak.ConcStandard.Delta });

                // A peak with no positive area but its own positive standard takes the standard's
                // DeltaValue object in place of a computed value.
                if(peak.Area <= 0 && peak.ConcStandard.Value > 0) peak.Conc = peak.ConcStandard;
            }

            var groups = allPeaks.GroupBy(p => p.Name);

            foreach (var group in groups)
            {
                var peaks = allPeaks.Where(p => p.Name == group.Key);

                // Every peak of a name receives the same Conc2, which CalcUncertainty later uses
                // as the concentration for its table lookup.
                var averageConc = CombineHelper.AverageNonZero(peaks, p => p.Conc.Value);

                foreach (var peak in peaks)
                    peak.Conc2.Value = averageConc;
            }
            // In check-only mode, totals are warned about but not rescaled, while a chromatogram's
            // main component is still set to the balance.
            ConcCheckAndCorrection(data, allPeaks, true);
        }

        /// <summary>
        /// Builds one linear calibration per component name from non-rejected standard peaks. For
        /// кислород, азот and диоксид углерода, when the full fit fails the acceptance test, it
        /// tries separate fits at or below 0.025 and above 0.025. It also flags names that have a
        /// concentration level with fewer than 5 peaks.
        /// </summary>
        public static List<Gost31371CalibrationMethodV> GetCalibratedPeaksMethodV(CombineData data,
            List<PeakWrapper> allCalibratedPeaks)
        {
            var groups = allCalibratedPeaks.GroupBy(p => p.Name);
            var calibrations = new List<Gost31371CalibrationMethodV>();

            foreach (var group in groups)
            {
                var peaks = allCalibratedPeaks.Where(p => p.Name == group.Key && !p.IsReject && p.ConcStandard.Value > 0);

                if (peaks.Any() == false)
                {
                    continue;
                }

                var groupConcs = peaks.GroupBy(p => p.ConcStandard.Value);

                foreach (var groupConc in groupConcs.OrderBy(g => g.Key))
                {
                    var peaksConc = peaks.Where(p => NumericExtension.IsEqual(p.ConcStandard.Value, groupConc.Key));

                    if (peaksConc.Any() == false) continue;

                    // Levels are visited in ascending order. The first level with fewer than 5
                    // peaks flags every peak of the name once and ends the scan.
                    if (peaksConc.Count() < 5)
                    {
                        foreach (var peakError in peaks)
                        {
                            peakError.AddExtra(MsgLevelsLess5, group.Key);
                        }
                        break;
                    }
                }

                // The anchor is a peak at the lowest standard level. The fit's factors and
                // acceptance extras are written onto it, and its ConcStandard becomes the
                // calibration's ConcStandard.
                double minConc = peaks.Min(p => p.ConcStandard.Value);
                var peakFirst = peaks.FirstOrDefault(p => p.Name == group.Key && (p.ConcStandard.Value - minConc).IsZero(1e-15));
                var calibration = CalcCalibrationFactorMethodV(data, peakFirst, peaks, false);
                // The single calibration is kept when the fit passes, or for any component that
                // the synonym check does not relate to кислород, азот or диоксид углерода.
                if (calibration.IsAcceptability || !(CombineBase.IsRefSynonim(data, Id, peakFirst.Name, "кислород") 
                                                     || CombineBase.IsRefSynonim(data, Id, peakFirst.Name, "азот") 
                                                     || CombineBase.IsRefSynonim(data, Id, peakFirst.Name,
                                                         "диоксид углерода")))
                {
                    calibrations.Add(calibration);
                    continue;
                }

                var ok = true;
                // The lower half includes the 0.025 boundary itself.
                var peaksConcLess5 = peaks.Where(p => p.ConcStandard.Value > 0 && p.ConcStandard.Value <= 0.025);

                if (peaksConcLess5.Any())
                {
                    var count = peaksConcLess5.Count();

                    if (count < 2)
                    {
                        foreach (var peakError in peaks)
                        {
                            peakError.AddExtra(MsgCalibrationLevels, group.Key);
                        }
                        ok = false;
                    }
                    // Example: азот levels 0.01, 0.02, 0.5 and 1 give a low fit over the 0.01 and
                    // 0.02 peaks and a high fit over the rest. The low fit takes an intercept
                    // because its anchor is at or below 0.025.
                    if (ok) calibrations.Add(CalcCalibrationFactorMethodV(data, peakFirst, peaksConcLess5, true));
                }

                // Ordered so that FirstOrDefault returns a peak at the lowest level above 0.025 as
                // the anchor.
                var peaksConcMore5 = peaks.Where(p => p.ConcStandard.Value > 0.025).OrderBy(p=>p.ConcStandard.Value);
                var peakFirst2 = peaksConcMore5.FirstOrDefault();

                if (peaksConcMore5.Any())
                {
                    var count = peaksConcMore5.Count();

                    if (count < 2)
                    {
                        foreach (var peakError in peaks)
                        {
                            peakError.AddExtra(MsgCalibrationLevels, group.Key);
                        }
                        ok = false;
                    }
                    if (ok) calibrations.Add(CalcCalibrationFactorMethodV(data, peakFirst2, peaksConcMore5, true));
                    // The ok flag is shared by both halves, so a failure in either one adds the
                    // full-range fit here. After a successful low half, the name then holds both
                    // the low fit and the full fit. With no peaks above 0.025, a failed low half
                    // leaves the name with no calibration.
                    if(!ok) calibrations.Add(calibration);
                }
            }

            return calibrations;
        }

        /// <summary>
        /// Least-squares fit of area against x = standard concentration * volume. With an intercept
        /// (метан, or a second-pass fit anchored at or below 0.025), the slope is b = Σ A(x − x̄) /
        /// Σ (x − x̄)² and the intercept is B = mean area − b·x̄. Otherwise the line passes through
        /// zero, with b = Σ A·x / Σ x² and B = 0. Example through zero: x = 1, A = 100 and x = 2, A
        /// = 210 give b = 520 / 5 = 104.
        /// </summary>
        private static Gost31371CalibrationMethodV CalcCalibrationFactorMethodV(CombineData data, PeakWrapper peak, IEnumerable<PeakWrapper> peaks, bool isSecondCalc)
        {
            double bTop = 0;
            double bBottom = 0;

            // Here x̄ is taken as the product of the average volume and the average standard
            // concentration.
            var avgConcVol = peaks.Average(p=>p.Volume) * peaks.Average(p=>p.ConcStandard.Value);
            var avgArea = peaks.Average(p => p.Area);

            bool isMethane = CombineBase.IsRefSynonim(data, Id, peak.Name, "метан") || (isSecondCalc && peak.ConcStandard.Value <= 0.025);

            foreach (var p in peaks)
            {
                // Only peaks of the anchor's name that are not rejected and have a positive
                // standard enter the sums. The acceptance loop below still visits every peak
                // passed in.
                if (p.Name != peak.Name || p.IsReject || !(p.ConcStandard.Value > 0)) continue;

                double v = p.Volume;

                if (isMethane)
                {
                    bTop += p.Area * (p.ConcStandard.Value * v - avgConcVol);
                    bBottom += Math.Pow(p.ConcStandard.Value * v - avgConcVol, 2);
                }
                else
                {
                    bTop += p.Area * p.ConcStandard.Value * v;
                    bBottom += Math.Pow(p.ConcStandard.Value * v, 2);
                }
            }

            double calibrProp = bTop / bBottom;
            double calibrPropB = isMethane ? avgArea - calibrProp * avgConcVol : 0;

            double concCalibrationCalculated = double.NaN;
            double range = double.NaN;
            double rangeNorm = double.NaN;

            bool ok = true;

            foreach (var p in peaks)
            {
                double v = p.Volume;
                // Back-calculates each standard's concentration from its area as (A − B) / (b ·
                // v).
                concCalibrationCalculated = (p.Area - calibrPropB) / (calibrProp * v);
                // Relative deviation in percent: standard 5 and computed 5.1 give 100 · 0.1 / 5 =
                // 2.
                range = 100 * Math.Abs(p.ConcStandard.Value - concCalibrationCalculated) / p.ConcStandard.Value;
                double sigma = CalcSigma(p.ConcStandard.Value);
                // The allowed deviation is twice CalcSigma. At 5, sigma is 3 − 0.12 · 5 = 2.4,
                // giving a limit of 4.8, so the deviation of 2 above passes.
                rangeNorm = 2 * sigma;

                // One failing point makes the whole fit unacceptable. The values stored below are
                // those of the last point visited.
                if (range > rangeNorm) ok = false;
            }

            peak.Extras.AddOrSet(new Extra { Key = Id + CalibrationFactor, Value = calibrProp });
            peak.Extras.AddOrSet(new Extra { Key = Id + "CalibrationFactorB", Value = calibrPropB });
            peak.Extras.AddOrSet(new Extra { Key = Id + ConcCalibrationCalculated, Value = concCalibrationCalculated });
            peak.Extras.AddOrSet(new Extra { Key = Id + Range, Value = range });
            peak.Extras.AddOrSet(new Extra { Key = Id + RangeNorm, Value = rangeNorm });
            peak.Extras.AddOrSet(new Extra { Key = Id + Acceptability, Value = ok });

            return new Gost31371CalibrationMethodV
            {
                Name = peak.Name,
                Factorb = calibrProp,
                FactorB = calibrPropB,
                IsAcceptability = ok,
                Conc = concCalibrationCalculated,
                ConcStandard = peak.ConcStandard
            };
        }

        /// <summary>
        /// Applies the V calibrations to every peak of a matching name. When a name has several
        /// calibrations, the choice depends on which side of 0.025 the concentration falls. It then
        /// runs the sum check in check-only mode.
        /// </summary>
        public static void CalcConcentrationMethodV(CombineData data, List<PeakWrapper> allPeaks, 
            List<Gost31371CalibrationMethodV> calibrationsMethodV)
        {
            foreach (var peak in allPeaks)
            {
                double v = peak.Volume;
                var calibrations =
                    calibrationsMethodV.Where(p => p.Name == peak.Name).ToArray();

                if (calibrations.Length < 1) continue;

                var calibration = calibrations[0];

                if (calibrations.Length > 1)
                {
                    // A peak with its own standard takes the first calibration whose standard lies
                    // on the same side of 0.025. If none matches, FirstOrDefault gives null and
                    // the peak is skipped.
                    if (peak.ConcStandard.Value > 0)
                        calibration = calibrations.FirstOrDefault(c =>
                            c.ConcStandard.Value <= 0.025 == peak.ConcStandard.Value <= 0.025);
                    else
                    {
                        // Without a standard, only the first two calibrations are tried. Each
                        // counts as consistent when its result falls on the same side of 0.025 as
                        // its own standard. The second wins when it alone is consistent, or when
                        // both are and it gives the lower concentration. Example: a low
                        // calibration yields 0.3 and a high one yields 0.31, so only the high one
                        // is consistent and is used.
                        int index = 0;
                        var concFirst = (peak.Area - calibrations[0].FactorB) / (calibrations[0].Factorb * v);
                        bool isFirstMethaneOrLess5 = concFirst <= 0.025 == calibrations[0].ConcStandard.Value <= 0.025;
                        var concSecond = (peak.Area - calibrations[1].FactorB) / (calibrations[1].Factorb * v);
                        bool isSecondMethaneOrLess5 = concSecond <= 0.025 == calibrations[1].ConcStandard.Value <= 0.025;

                        if (!isFirstMethaneOrLess5 && isSecondMethaneOrLess5) index = 1;
                        if (isFirstMethaneOrLess5 && isSecondMethaneOrLess5 && concSecond < concFirst) index = 1;

                        calibration = calibrations[index];
                        // When neither calibration is consistent, the peak keeps its previous
                        // Conc.
                        if (!isFirstMethaneOrLess5 && !isSecondMethaneOrLess5) calibration = null;
                    }
                }

                if (calibration == null)
                {
                    continue;
                }

                double factorb = calibration.Factorb;
                double factorB = calibration.FactorB;
                DeltaValue concenStandard = calibration.ConcStandard;

                // Same inversion as in the fit: (area − B) / (b · volume).
                peak.Conc.Value = (peak.Area - factorB) / (factorb * v);

                peak.Extras.AddOrSet(new Extra { Key = Id + ConcentrationStandard, Value = concenStandard.Value });
                peak.Extras.AddOrSet(new Extra { Key = Id + UncertStandard, Value = concenStandard.Delta });

                // As in the A/B path, a peak with no positive area but a positive standard takes
                // the standard's DeltaValue.
                if (peak.Area <= 0 && peak.ConcStandard.Value > 0) peak.Conc = peak.ConcStandard;
            }

            ConcCheckAndCorrection(data, allPeaks, true);
        }

        /// <summary>
        /// Works per chromatogram. When a main component is named, it gets 100 minus the sum of the
        /// other peaks. Otherwise the total is checked against 98 to 102 and, unless isCheckOnly is
        /// set, every concentration is rescaled so the total becomes 100. The numbers of offending
        /// chromatograms are collected into one warning note.
        /// </summary>
        public static void ConcCheckAndCorrection(CombineData data, List<PeakWrapper> allPeaks, bool isCheckOnly)
        {
            var allSumWrong = new List<string>();
            var groups = allPeaks.GroupBy(p => p.ChromId);

            foreach (var group in groups)
            {
                var peaks = allPeaks.Where(p => p.ChromId == group.Key);

                if (peaks.Any() == false) continue;

                var chrom = data.Package.AllChromatograms.FirstOrDefault(c => c.Id == group.Key);

                if (chrom == null) continue;

                // Basic names the chromatogram's main component, and an empty value selects the
                // total check instead.
                string mainComponent = chrom.ProcessQuantitation.Basic;
                bool isMainComponent = !string.IsNullOrEmpty(mainComponent);

                if (isMainComponent)
                {
                    // Example: other components summing to 4.3 set the main component to 95.7.
                    // Only the first peak with that name is set.
                    var sum = peaks.Where(p => p.Name != mainComponent).Sum(peak => peak.Conc.Value);

                    var peakMain = peaks.FirstOrDefault(p => p.Name == mainComponent);

                    if (peakMain != null) peakMain.Conc.Value = 100 - sum;
                }
                else
                {
                    var sum = peaks.Sum(peak => peak.Conc.Value);

                    // Both bounds are exclusive, so a total of exactly 98 or 102 is reported.
                    if (sum <= 98 || sum >= 102) allSumWrong.Add(chrom.Number.ToString());

                    if (isCheckOnly)
                    {
                        continue;
                    }

                    foreach (var peak in peaks)
                    {
                        // Example: with a total of 97, a concentration of 48.5 becomes 100 · 48.5
                        // / 97 = 50.
                        peak.Conc.Value = 100 * peak.Conc.Value / sum;
                    }
                }
            }

            if (allSumWrong.Count > 0)
                CombineBase.AddNote(data, NoteType.Warning, Id + Gost31371SumConcOutOfRange, Resources.Gost31371SumConcOutOfRange, allSumWrong);
        }

        /// <summary>
        /// Sets Conc2.Delta for every sample or control peak from the table value at the peak's
        /// Conc2, and runs a chain of fallbacks when that gives NaN. Finally, the main component of
        /// the current chromatogram gets the combined uncertainty of the other components.
        /// </summary>
        public static void CalcUncertainty(CombineData data,
            Gost31371DataProvider provider31371, bool isControlPeaks)
        {
            // Only single and multi chromatograms count toward the minimum of 5 analyses.
            var allChromatograms =
                data.Package.AllChromatograms.Where(c =>
                    c.Purpose == ChromatogramPurpose.Single || c.Purpose == ChromatogramPurpose.Multi).ToArray();

            var allPeaks = isControlPeaks ? provider31371.AllControlPeaks : provider31371.AllPeaks;

            foreach (var peak in allPeaks)
            {
                double uk = CalcPeakUncertainty(data, provider31371, peak, peak.Conc2.Value, false);

                if (double.IsNaN(uk))
                {
                    // A peak whose own name has a table row, but whose concentration is out of
                    // range, tries the UncertOutOfRange setting and then the spread-based
                    // estimate. A peak flagged as having no row gets an inverse-variance weighted
                    // mean as its Conc2 instead.
                    if (peak.Extras.IsExtraExist(OutOfTable1) == false)
                    {
                        if (allChromatograms.Length < 5) peak.AddExtra(MsgAnalysesLess5, peak.Name);
                        uk = CalcPeakUncertaintyBySettings(data, provider31371, peak.Name, isControlPeaks);
                        if (double.IsNaN(uk))
                        {
                            uk = CalcPeakUncertaintyByAppA(allPeaks, peak.Name);
                            if (!peak.Extras.IsExtraExist(UncontrolUncert)) peak.AddExtra(MsgConcOutOfRange, peak.Name);
                        }
                        else
                        {
                            // The key with a trailing 2 marks a value taken from the
                            // UncertOutOfRange setting rather than from the table.
                            peak.AddExtra(MsgConcOutOfRange + 2, peak.Name);
                        }
                    }
                    else
                    {
                        // Replaces Conc2 with the weighted mean and its Delta, and skips the Delta
                        // assignment below.
                        peak.Conc2 = CalcConcUncertOutTable1(provider31371, peak, isControlPeaks);
                        continue;
                    }
                }

                peak.Conc2.Delta = uk;
            }

            // Only the current chromatogram's peaks feed the combined uncertainty, but every peak
            // with the main component's name receives it.
            string mainComponent = data.Package.Chromatogram.ProcessQuantitation.Basic;

            if (string.IsNullOrEmpty(mainComponent)) return;

            var peaks2 = allPeaks.Where(p => p.ChromId == data.Package.Chromatogram.Id);
            var peakMain = peaks2.FirstOrDefault(p => p.Name == mainComponent);

            if (peakMain == null) return;

            double sumDerivativeSquare = peaks2.Where(p => p.Name != mainComponent).Sum(p => Math.Pow(p.Conc2.Delta, 2));
            // Root of the sum of squares: deltas 0.03 and 0.04 give 0.05.
            double derivative = Math.Sqrt(sumDerivativeSquare);

            foreach (var peak in allPeaks.Where(p => p.Name == mainComponent))
            {
                peak.Conc2.Delta = derivative;
            }
        }

        /// <summary>
        /// Returns Uk · conc + Ub from the matching row, or NaN when no row applies. If the peak's
        /// own lookup yields nothing (no row, or conc out of range), it retries with the first
        /// calibration or linearity-check peak matching the peak's carbon-group name. Example:
        /// метан at 90 with table A gives −0.0023 · 90 + 0.29 = 0.083.
        /// </summary>
        public static double CalcPeakUncertainty(CombineData data, Gost31371DataProvider provider31371, PeakWrapper peak, double conc, bool isStandard, bool isCheckLinearity = false)
        {
            var uncertDatas = GetPeakUncertaintyData(data, provider31371, peak, conc, isStandard, isCheckLinearity);

            if(uncertDatas == null)
            {
                var groupName = GetGroupSynonym(peak);
                var allPeaks = isCheckLinearity ? provider31371.AllCheckLinearityPeaks : provider31371.AllCalibratedPeaks;
                var peakFirst = allPeaks.FirstOrDefault(p => CombineBase.IsRefSynonim(data, Id, p.Name, groupName));
                if(peakFirst != null) uncertDatas = GetPeakUncertaintyData(data, provider31371, peakFirst, conc, isStandard, isCheckLinearity);
            }

            // The coefficients are stored on the original peak even when they came from the group
            // peak.
            if(uncertDatas != null && peak!=null)
            {
                peak.Extras.AddOrSet(new Extra { Key = Id + "Uk", Value = uncertDatas.Uk });
                peak.Extras.AddOrSet(new Extra { Key = Id + "Ub", Value = uncertDatas.Ub });
            }

            return uncertDatas == null ? double.NaN : uncertDatas.Uk * conc + uncertDatas.Ub;
        }

        /// <summary>
        /// Picks the coefficient table from the method, with B switching to table A for гексан,
        /// гептан, октан, бензол and толуол. It finds rows for the peak's name and scans them for
        /// one whose range holds conc. It also writes the OutOfTable1 and UncontrolUncert flags,
        /// the range text and the method onto the peak. Returns null when no row applies.
        /// </summary>
        private static UncertaintyData GetPeakUncertaintyData(CombineData data, Gost31371DataProvider provider31371, 
            PeakWrapper peak, double conc, bool isStandard, bool isCheckLinearity = false)
        {
            UncertaintyData[] methodUncertData = null;
            var method = GetMethod(data, provider31371, peak, isCheckLinearity);

            switch (method)
            {
                case Gost31371Method.A:
                    methodUncertData = UncertaintyMethodA;
                    break;
                case Gost31371Method.B:
                    methodUncertData = UncertaintyMethodB;
                    if (method == Gost31371Method.B && (CombineBase.IsRefSynonim(data, Id, peak.Name, "гексан")
                        || CombineBase.IsRefSynonim(data, Id, peak.Name, "гептан")
                        || CombineBase.IsRefSynonim(data, Id, peak.Name, "октан")
                        || CombineBase.IsRefSynonim(data, Id, peak.Name, "бензол")
                        || CombineBase.IsRefSynonim(data, Id, peak.Name, "толуол")))
                        methodUncertData = UncertaintyMethodA;
                    break;
                case Gost31371Method.V:
                    methodUncertData = UncertaintyMethodV;
                    break;
            }

            if (methodUncertData == null || methodUncertData.Length < 1)
                return null;

            // Rows are matched by the synonym check, so a table name need not equal the peak name.
            var uncertDatas = methodUncertData.Where(u => CombineBase.IsRefSynonim(data, Id, peak.Name, u.Name))
                .ToArray();

            // In manual mode, a peak that the synonym check relates to C6 uses the C6+ row of
            // table B, whatever table was chosen above.
            bool isInRangeMethodA = !provider31371.IsCalcMethodAuto &&
                                    CombineBase.IsRefSynonim(data, Id, "C6", peak.Name);

            if (isInRangeMethodA)
                uncertDatas = UncertaintyMethodB.Where(u => CombineBase.IsRefSynonim(data, Id, "C6+", u.Name))
                    .ToArray();

            if (uncertDatas.Length < 1)
            {
                peak.AddExtra(OutOfTable1, true);

                // With fewer than 6 carbons there is no group row to fall back on, so null is
                // returned at once. A missing formula makes the comparison false, and such peaks
                // continue.
                if (peak?.ChemFormula?.AtomCount("C") < 6)
                {
                    peak.AddExtra(UncontrolUncert, true);
                    return null;
                }

                // Only non-standard lookups fall back to the carbon-group row. GetGroupSynonym
                // supplies the row name, which is matched here by plain equality.
                if (!isStandard)
                {
                    var groupName = GetGroupSynonym(peak);
                    uncertDatas = methodUncertData.Where(u => u.Name == groupName).ToArray();
                }
            }

            UncertaintyData uncertData = null;
            string rangeInfo = "";
            
            // Rows are scanned in table order. A concentration below a row's Min stops the scan
            // with the HTML-escaped less-than sign and the rounded Min. One above Max records the
            // greater-than text and moves on, and a row that contains the value clears the text
            // and is chosen. Example in table V: диоксид углерода at 20 exceeds both rows and ends
            // with the greater-than text for 10, so null is returned.
            foreach (var u in uncertDatas)
            {
                if (conc < u.Min)
                {
                    string min = u.Min.Round(provider31371.Round);
                    rangeInfo = "&lt;" + min;
                    break;
                }
                if (conc > u.Max)
                {
                    string max = u.Max.Round(provider31371.Round);
                    rangeInfo = "&gt;" + max;
                    continue;
                }

                rangeInfo = "";
                uncertData = u;
                break;
            }

            // Applies to method B only. A concentration below table B's Min, but at or above table
            // A's Min, takes table A's row and sets InRangeMethodA. Example: этан at 0.003 lies
            // between A's 0.001 and B's 0.005, giving 0.04 · 0.003 + 0.00026 = 0.00038.
            if (method == Gost31371Method.B && !string.IsNullOrEmpty(rangeInfo) && !isInRangeMethodA)
            {
                var uncertDataA = UncertaintyMethodA.FirstOrDefault(u => CombineBase.IsRefSynonim(data, Id, peak.Name, u.Name));
                var uncertDataB = UncertaintyMethodB.FirstOrDefault(u => CombineBase.IsRefSynonim(data, Id, peak.Name, u.Name));

                if (conc >= uncertDataA?.Min && conc < uncertDataB?.Min)
                {
                    uncertData = uncertDataA;
                    rangeInfo = "";
                    peak.Extras.AddOrSet(Id + InRangeMethodA, true);
                }

                // The range text is rewritten with unrounded limits, below A's Min or above B's
                // Max.
                if (conc < uncertDataA?.Min) rangeInfo = $"<{uncertDataA?.Min}";
                if (conc > uncertDataB?.Max) rangeInfo = $">{uncertDataB?.Max}";
            }
            
            peak.Extras.AddOrSet(Id + RangeInfo, rangeInfo);
            peak.Extras.AddOrSet(Id + Method, method);

            // A non-empty range text means out of range and yields null.
            return string.IsNullOrEmpty(rangeInfo) ? uncertData : null;
        }

        /// <summary>
        /// Estimates uncertainty from the spread of a component's concentrations plus the
        /// standard's contribution: 2 · sqrt(s + (0.5 · u/cs)² · (c2/100)² / 3). Here s is the sum
        /// of squared deviations about the first peak's Conc2, divided by the count of positive
        /// concentrations minus one. The values u and cs are the standard's Delta and concentration
        /// stored by the concentration step. Example: 10.0 and 10.2 about 10.1 give s = 0.02, and
        /// with u = 0.1 and cs = 10 the result is about 0.2828.
        /// </summary>
        public static double CalcPeakUncertaintyByAppA(IEnumerable<PeakWrapper> allPeaks, string name)
        {
            var peaks = allPeaks.Where(p => p.Name == name && p.Conc.Value > 0);
            var calibrPeak = allPeaks.FirstOrDefault(p => p.Name == name);

            if (calibrPeak == null) return double.NaN;

            double conc2 = calibrPeak.Conc2.Value;
            double sum = peaks.Sum(p => Math.Pow(p.Conc.Value - conc2, 2));
            int n = peaks.Count() - 1;
            // With one positive concentration or none, s is 0 and only the standard's term
            // remains.
            double s = n > 0 ? sum / n : 0;
            double uk = calibrPeak.Extras.GetExtraValue(Id + UncertStandard, 0.0);
            double conc = calibrPeak.Extras.GetExtraValue(Id + ConcentrationStandard, 0.0);

            return 2 * Math.Sqrt(s + (Math.Pow(0.5 * uk / conc, 2) + Math.Pow(0, 2)) * Math.Pow(conc2 / 100, 2) / 3);
        }

        /// <summary>
        /// Fallback driven by UncertOutOfRange. Approximation applies the first row's coefficients
        /// to the actual concentration, and ClosestLimit clamps it to the nearest row limit. The
        /// NaN setting or an unrecognised value gives NaN. Below 0.005, methods B and V switch to
        /// table A.
        /// </summary>
        private static double CalcPeakUncertaintyBySettings(CombineData data, Gost31371DataProvider provider31371, string name, bool isControlPeaks)
        {
            if (UncertOutOfRange == UncertOutOfRangeNaN) return double.NaN;

            var allPeaks = isControlPeaks ? provider31371.AllControlPeaks : provider31371.AllPeaks;
            var peakFirst = allPeaks.FirstOrDefault(p => p.Name == name);

            if (peakFirst == null) return double.NaN;

            double concUk2 = peakFirst.Conc2.Value;
            UncertaintyData[] methodUncertData = null;
            var method = GetMethod(data, provider31371, peakFirst);

            switch (method)
            {
                case Gost31371Method.A:
                    methodUncertData = UncertaintyMethodA;
                    break;
                case Gost31371Method.B:
                    methodUncertData = concUk2 < 0.005 ? UncertaintyMethodA : UncertaintyMethodB;
                    break;
                case Gost31371Method.V:
                    methodUncertData = concUk2 < 0.005 ? UncertaintyMethodA : UncertaintyMethodV;
                    break;
            }

            if (methodUncertData == null)
                return double.NaN;

            var uncertDatas = methodUncertData.Where(u => CombineBase.IsRefSynonim(data, Id, name, u.Name))
                .ToArray();

            if (uncertDatas.Length < 1) return double.NaN;

            double uk = double.NaN;
            double ub = double.NaN;
            double conc = double.NaN;

            if (UncertOutOfRange == UncertOutOfRangeApproximation)
            {
                uk = uncertDatas[0].Uk;
                ub = uncertDatas[0].Ub;
                conc = concUk2;
            }

            if (UncertOutOfRange == UncertOutOfRangeClosestLimit)
            {
                // The ClosestLimit checks run in sequence, and later matches overwrite earlier
                // ones. Example with этан in table A: a Conc2 of 20 is clamped to Max 15, giving
                // 0.04 · 15 + 0.00026 = 0.60026. A Conc2 of 0.0005 is raised to Min 0.001, giving
                // 0.0003.
                if ((concUk2 >= uncertDatas[0].Max))
                {
                    // At or above the first row's Max, the last row is used at its Max. For
                    // two-row names, the check below replaces this when the value lies inside the
                    // second row.
                    int index = uncertDatas.Length - 1;
                    uk = uncertDatas[index].Uk;
                    ub = uncertDatas[index].Ub;
                    conc = uncertDatas[index].Max;
                }

                if (concUk2 >= uncertDatas[0].Min && concUk2 < uncertDatas[0].Max)
                {
                    uk = uncertDatas[0].Uk;
                    ub = uncertDatas[0].Ub;
                    conc = concUk2;
                }

                if (uncertDatas.Length > 1 && concUk2 >= uncertDatas[1].Min && concUk2 < uncertDatas[1].Max)
                {
                    uk = uncertDatas[1].Uk;
                    ub = uncertDatas[1].Ub;
                    conc = concUk2;
                }

                if (concUk2 < uncertDatas[0].Min)
                {
                    uk = uncertDatas[0].Uk;
                    ub = uncertDatas[0].Ub;
                    conc = uncertDatas[0].Min;
                }

            }

            peakFirst.Extras.AddOrSet(new Extra { Key = Id + "Uk", Value = uk });
            peakFirst.Extras.AddOrSet(new Extra { Key = Id + "Ub", Value = ub });

            // The coefficients are stored on the first peak of the name, not on the peak being
            // processed.
            return uk * conc + ub;
        }

        /// <summary>
        /// Inverse-variance weighted mean over all peaks of the name, using each Conc.Delta as d:
        /// conc = Σ(c/d²) / Σ(1/d²) and delta = sqrt(n / Σ(1/d²)). Example: c 1 with d 0.1 and c 2
        /// with d 0.2 give weights 100 and 25, so conc is 150/125 = 1.2 and delta is sqrt(2/125),
        /// about 0.126.
        /// </summary>
        private static DeltaValue CalcConcUncertOutTable1(Gost31371DataProvider provider31371, PeakWrapper peak, bool isControlPeaks)
        {
            var allPeaks = isControlPeaks ? provider31371.AllControlPeaks : provider31371.AllPeaks;
            var peaks = allPeaks.Where(p => p.Name == peak.Name);

            double del1 = 0;
            double del2 = 0;

            foreach (var p in peaks)
            {
                del1 += p.Conc.Value/Math.Pow(p.Conc.Delta, 2);
                del2 += 1/Math.Pow(p.Conc.Delta, 2);
            }

            double conc = del1 / del2;
            double delta = Math.Sqrt(peaks.Count() / del2);

            return new DeltaValue { Value = conc, Delta = delta };
        }

        /// <summary>
        /// Group row name by carbon count, 6 to 8. Other counts give an empty string, which matches
        /// no table row. A peak without a formula also gives an empty string.
        /// </summary>
        public static string GetGroupSynonym(PeakWrapper peak)
        {
            var carbon = peak?.ChemFormula?.AtomCount("C");

            switch(carbon)
            {
                case 6: return "гексаны";
                case 7: return "гептаны";
                case 8: return "октаны";
            }

            return "";
        }
        /// <summary>
        /// Piecewise linear function of the standard concentration. Doubled, it becomes the percent
        /// acceptance limit for the V fit. Values below 0.005, above 15 through 40, or above 99
        /// give 0, so any non-zero deviation there fails. Example: 0.05 gives 10 − 40 · 0.05 = 8,
        /// and 90 gives 0.68 − 0.567 = 0.113.
        /// </summary>
        public static double CalcSigma(double concStandard)
        {
            double sigma = 0;

            if (concStandard >= 0.005 && concStandard <= 0.01) sigma = 20 - 1000 * concStandard;
            if (concStandard > 0.01 && concStandard <= 0.1) sigma = 10 - 40 * concStandard;
            if (concStandard > 0.1 && concStandard <= 1) sigma = 6 - 3 * concStandard;
            if (concStandard > 1 && concStandard <= 15) sigma = 3 - 0.12 * concStandard;
            if (concStandard > 40 && concStandard <= 99) sigma = 0.68 - 0.0063 * concStandard;

            return sigma;
        }

        /// <summary>
        /// Coefficient of determination: 1 minus the residual sum of squares over the total sum of
        /// squares about the mean Y, with the model evaluated by CalcValue. An empty point set
        /// returns 0.
        /// </summary>
        public static double Determination(IEnumerable<CalPoint> points, IEnumerable<double> coeffs)
        {
            if (points.Any() == false) return 0;

            double avgY = points.Average(point => point.Y);
            double allSquares = points.Sum(point => Math.Pow(point.Y - avgY, 2));
            double regressionSquares = points.Sum(point => Math.Pow(point.Y - CalcValue(coeffs, point.X), 2));
            return 1 - regressionSquares / allSquares;
        }

        /// <summary>
        /// Polynomial with coefficients in ascending power order: [1, 2, 3] at x = 2 gives 1 + 4 +
        /// 12 = 17.
        /// </summary>
        public static double CalcValue(IEnumerable<double> coeffs, double x)
        {
            return coeffs.Select((coeff, index) => coeff * Math.Pow(x, index)).Sum();
        }

        /// <summary>
        /// Returns the standard-table rows for the peak's name. When none match, it returns the
        /// rows of the peak's carbon group (6, 7 or 8 atoms). Otherwise the first query, which is
        /// empty, comes back as an empty array.
        /// </summary>
        public static UncertaintyData[] GetUncertaintyStandard(CombineData data, PeakWrapper peak)
        {
            var uncertTable = UncertaintyStandard.Where(u => CombineBase.IsRefSynonim(data, Id, peak.Name, u.Name));

            if (uncertTable.Any()) return uncertTable.ToArray();

            var carbon = peak?.ChemFormula?.AtomCount("C");

            switch (carbon)
            {
                case 6:
                    uncertTable = UncertaintyStandard.Where(u => CombineBase.IsRefSynonim(data, Id, "гексаны", u.Name));
                    break;
                case 7:
                    uncertTable = UncertaintyStandard.Where(u => CombineBase.IsRefSynonim(data, Id, "гептаны", u.Name));
                    break;
                case 8:
                    uncertTable = UncertaintyStandard.Where(u => CombineBase.IsRefSynonim(data, Id, "октаны", u.Name));
                    break;
            }

            return uncertTable.ToArray();
        }
    }
}
