/*
 * Decides for each gas component which of three calibration methods (A, B or V) applies, then
 * derives calibration factors or linear calibration equations, sample concentrations and their
 * expanded uncertainties from the static tables of range limits and Uk/Ub coefficients declared at
 * the top of the class. Each intermediate result is stored in a peak's Extras under a key made of
 * Id plus a suffix, and later methods read those keys back with defaults, so calls depend on
 * order: GetPeakMethods first, then calibration (with CheckLinearity before
 * GetCalibratedPeaksMethodV), then concentrations, averaging and finally CalcUncertainty, which
 * reads the averaged Conc2.Value that CalcConc2 writes. A peak with no method key is read as
 * method A everywhere. The static UncertOutOfRange setting, shared by all callers, chooses how an
 * uncertainty is found for a concentration outside the tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Analytic31.CommonClasses;
using Rennodex.Analytic31.Combine;
using Rennodex.Analytic31.Combine.Base;
using Rennodex.Analytic31.Combine.Properties;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;
using Rennodex.ReportHelper;

namespace Rennodex.Analytic31.Combine.Calculations
{
	/// <summary>
	/// Вычисления по ГОСТ 31371.7-2020
	/// </summary>
	public class Gost31371_7_2020_1ext
	{
        /// <summary>
        /// Prefix of the Extras keys this class builds at run time, such as Id + Method; the
        /// message and reference keys below already start with the same text, so they are used
        /// without adding it.
        /// </summary>
        public const string Id = "Gost31371_7_2020_1";

        /// <summary>
        /// Message keys added to peaks as extras: ConcOutOfRange marks a concentration outside the
        /// uncertainty tables (with 2 appended when a settings-based value was found instead),
        /// AnalysesLess5 marks fewer than five analysis and calibration chromatograms, LevelsLess5
        /// a calibration level with fewer than five peaks, and CalibrationLevels too few levels to
        /// fit an intercept.
        /// </summary>
        public const string MsgConcOutOfRange = "Gost31371_7_2020_1ConcOutOfRange";
        public const string MsgAnalysesLess5 = "Gost31371_7_2020_1AnalysesLess5";
        public const string MsgLevelsLess5 = "Gost31371_7_2020_1LevelsLess5";
        public const string MsgCalibrationLevels = "Gost31371_7_2020_1CalibrationLevels";
        /// <summary>
        /// Set to true by GetPeakUncertaintyData when a peak matches no row of the uncertainty
        /// table for its method; callers then skip the factor and norm work and report a NaN
        /// uncertainty.
        /// </summary>
        public const string OutOfTable1 = "Gost31371_7_2020_1OutOfTable1";
        /// <summary>
        /// Suffixes appended to Id: RangeInfo holds a "&amp;lt;" or "&amp;gt;" text with the
        /// crossed limit (empty when in range), and RangeInfoMin/RangeInfoMax tell
        /// CalcPeakUncertainty which limit to evaluate at.
        /// </summary>
        public const string RangeInfo = "RangeInfo";
        public const string RangeInfoMin = "RangeInfoMin";
        public const string RangeInfoMax = "RangeInfoMax";
        /// <summary>
        /// Set when a method B peak lies below its B range but inside the method A range, so the
        /// method A coefficients were used for it.
        /// </summary>
        public const string InRangeMethodA = "InRangeMethodA";
        /// <summary>
        /// Set when a concentration outside its table range still lies inside the tolerance table;
        /// the uncertainty is then taken at the crossed limit instead of at the concentration.
        /// </summary>
        public const string InToleranceRange = "InToleranceRange";
        /// <summary>
        /// Suffix of the key that holds a peak's Gost31371Method; every reader in this class uses
        /// method A as the default when the key is absent.
        /// </summary>
        public const string Method = "Method";
        public const string UncertByAnnexAForOutOfTable1 = "UncertByAnnexAForOutOfTable1";

        /// <summary>
        /// Setting names read in GetCalibratedPeaksMethodV, one each for oxygen, nitrogen, carbon
        /// dioxide and all other components; when linearity chromatograms are absent and external
        /// linearity is declared, a true value lets the split components use one equation over all
        /// their levels.
        /// </summary>
        public const string Gost31371O2Linearity = "Gost31371O2Linearity";
        public const string Gost31371N2Linearity = "Gost31371N2Linearity";
        public const string Gost31371CO2Linearity = "Gost31371CO2Linearity";
        public const string Gost31371OtherLinearity = "Gost31371OtherLinearity";

        /// <summary>
        /// Suffixes for values written per calibrated peak: the response factor (with 2 appended
        /// for the per-component average and B for the method V intercept), the allowed and actual
        /// deviation, and the method V acceptability flag.
        /// </summary>
        private const string CalibrationFactor = "CalibrationFactor";
        private const string RangeNorm = "RangeNorm";
        private const string Range = "Range";
        private const string Acceptability = "Acceptability";

        /// <summary>
        /// Values UncertOutOfRange may hold; CalcPeakUncertaintyBySettings compares against them,
        /// and any other value, null included, gives NaN there so the Annex A formula is used.
        /// </summary>
        private const string UncertOutOfRangeAnnexA = "AnnexA";
        private const string UncertOutOfRangeApproximation = "Approximation";
        private const string UncertOutOfRangeClosestLimit = "ClosestLimit";
        /// <summary>
        /// Static, so a single setting is shared by every calculation in the process; it has to be
        /// set before CalcUncertainty runs.
        /// </summary>
        public static string UncertOutOfRange { get; set; }

        /// <summary>
        /// Keys holding the Uk and Ub last picked by GetPeakUncertaintyData; they are stored even
        /// when the concentration is out of range so GetCalibratedPeaksMethodAorB can still build
        /// RangeNormRef.
        /// </summary>
        public const string UkRef = "Gost31371_7_2020_1UkRef";
        public const string UbRef = "Gost31371_7_2020_1UbRef";
        /// <summary>
        /// Key for the normative range that is filled even when the regular RangeNorm is NaN.
        /// </summary>
        public const string RangeNormRef = "Gost31371_7_2020_1RangeNormRef";
        /// <summary>
        /// Set on the main peak when it is computed by difference, in place of an uncertainty
        /// value.
        /// </summary>
        public const string MainComponent = "Gost31371_7_2020_1MainComponent";

        /// <summary>
        /// Method A table: for each component the range [Min, Max] in which the expanded
        /// uncertainty is Uk * conc + Ub. Rows are matched by name through IsRefSynonim, and the
        /// гексаны, гептаны and октаны rows also by chemical formula through GetGroupSynonym.
        /// Example: этан at 1.0 gives 0.04 * 1.0 + 0.00026 = 0.04026.
        /// </summary>
        public static readonly UncertaintyData[] UncertaintyMethodA =
        {
            new UncertaintyData
            {
                // For "метан" at 90 the formula gives 0.0077 * 90 + 0.11 = 0.803.
                Name = "метан",
                Min = 40,
                Max = 99.97,
                Uk = 0.0077,
                Ub = 0.11
            },
            new UncertaintyData
            {
                Name = "этан",
                Min = 0.001,
                Max = 15,
                Uk = 0.04,
                Ub = 0.00026
            },
            new UncertaintyData
            {
                Name = "пропан",
                Min = 0.001,
                Max = 6,
                Uk = 0.06,
                Ub = 0.00024
            },
            new UncertaintyData
            {
                Name = "изобутан",
                Min = 0.001,
                Max = 4,
                Uk = 0.06,
                Ub = 0.00024
            },
            new UncertaintyData
            {
                Name = "н-бутан",
                Min = 0.001,
                Max = 4,
                Uk = 0.06,
                Ub = 0.00024
            },
            new UncertaintyData
            {
                Name = "изопентан",
                Min = 0.001,
                Max = 2,
                Uk = 0.06,
                Ub = 0.00024
            },
            new UncertaintyData
            {
                Name = "н-пентан",
                Min = 0.001,
                Max = 2,
                Uk = 0.06,
                Ub = 0.00024
            },
            new UncertaintyData
            {
                Name = "неопентан",
                Min = 0.001,
                Max = 0.05,
                Uk = 0.06,
                Ub = 0.00024
            },
            new UncertaintyData
            {
                Name = "гексаны",
                Min = 0.001,
                Max = 1,
                Uk = 0.06,
                Ub = 0.00024
            },
            new UncertaintyData
            {
                Name = "C6+",
                Min = 0.005,
                Max = 1.5,
                Uk = 0.1,
                Ub = 0.001
            },
            new UncertaintyData
            {
                Name = "гептаны",
                Min = 0.001,
                Max = 0.25,
                Uk = 0.06,
                Ub = 0.00024
            },
            new UncertaintyData
            {
                Name = "октаны",
                Min = 0.001,
                Max = 0.05,
                Uk = 0.08,
                Ub = 0.00022
            },
            new UncertaintyData
            {
                Name = "бензол",
                Min = 0.001,
                Max = 0.05,
                Uk = 0.08,
                Ub = 0.00022
            },
            new UncertaintyData
            {
                Name = "толуол",
                Min = 0.001,
                Max = 0.05,
                Uk = 0.08,
                Ub = 0.00022
            },
            new UncertaintyData
            {
                Name = "диоксид углерода",
                Min = 0.005,
                Max = 10,
                Uk = 0.06,
                Ub = 0.0012
            },
            new UncertaintyData
            {
                Name = "гелий",
                Min = 0.001,
                Max = 0.5,
                Uk = 0.06,
                Ub = 0.00024
            },
            new UncertaintyData
            {
                Name = "водород",
                Min = 0.001,
                Max = 0.5,
                Uk = 0.06,
                Ub = 0.00024
            },
            new UncertaintyData
            {
                Name = "кислород",
                Min = 0.005,
                Max = 2,
                Uk = 0.06,
                Ub = 0.0012
            },
            new UncertaintyData
            {
                Name = "кислород + аргон",
                Min = 0.005,
                Max = 2,
                Uk = 0.06,
                Ub = 0.0012
            },
            new UncertaintyData
            {
                Name = "азот",
                Min = 0.005,
                Max = 15,
                Uk = 0.04,
                Ub = 0.0013
            },
            new UncertaintyData
            {
                Name = "метанол",
                Min = 0.001,
                Max = 0.05,
                Uk = 0.08,
                Ub = 0.00022
            },
        };
        /// <summary>
        /// Wider limits around the method A ranges; GetPeakUncertaintyData uses them only when
        /// withTolerance is set, to accept a concentration just outside its table range. Example:
        /// этан at 15.2 exceeds Max 15 but stays under 15.3, so its uncertainty is taken at 15,
        /// giving 0.04 * 15 + 0.00026 = 0.60026.
        /// </summary>
        public static readonly Gost31371_7_2020_1ComponentRange[] ToleranceMethodA =
        {
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "метан",
                Min = 39.2,
                Max = 100
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "этан",
                Min = 0.0007,
                Max = 15.3,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "пропан",
                Min = 0.0007,
                Max = 6.3,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "изобутан",
                Min = 0.0007,
                Max = 4.2,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "н-бутан",
                Min = 0.0007,
                Max = 4.2,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "изопентан",
                Min = 0.0007,
                Max = 2.1,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "н-пентан",
                Min = 0.0007,
                Max = 2.1,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "неопентан",
                Min = 0.0005,
                Max = 0.0575,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "гексаны",
                Min = 0.0007,
                Max = 1.07,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "гептаны",
                Min = 0.0007,
                Max = 0.2675,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "октаны",
                Min = 0.0007,
                Max = 0.0575,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "бензол",
                Min = 0.0007,
                Max = 0.0575,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "толуол",
                Min = 0.0007,
                Max = 0.0575,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "диоксид углерода",
                Min = 0.0035,
                Max = 10.5
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "гелий",
                Min = 0.0007,
                Max = 0.535,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "водород",
                Min = 0.0007,
                Max = 0.535,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "кислород",
                Min = 0.0035,
                Max = 2.1
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "кислород + аргон",
                Min = 0.0035,
                Max = 2.1
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "азот",
                Min = 0.0035,
                Max = 15.3
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "метанол",
                Min = 0.0007,
                Max = 0.0575,
            },
        };

        /// <summary>
        /// Method B table with the layout of method A but higher lower limits and no rows for
        /// гептаны, октаны, бензол or толуол; below a B Min, GetPeakUncertaintyData falls back to
        /// the method A row of the component.
        /// </summary>
        public static readonly UncertaintyData[] UncertaintyMethodB =
        {
            new UncertaintyData
            {
                Name = "метан",
                Min = 40,
                Max = 99.97,
                Uk = 0.0077,
                Ub = 0.11
            },
            new UncertaintyData
            {
                Name = "этан",
                Min = 0.005,
                Max = 15,
                Uk = 0.04,
                Ub = 0.0013
            },
            new UncertaintyData
            {
                Name = "пропан",
                Min = 0.005,
                Max = 6,
                Uk = 0.06,
                Ub = 0.0012
            },
            new UncertaintyData
            {
                Name = "изобутан",
                Min = 0.005,
                Max = 4,
                Uk = 0.06,
                Ub = 0.0012
            },
            new UncertaintyData
            {
                Name = "н-бутан",
                Min = 0.005,
                Max = 4,
                Uk = 0.06,
                Ub = 0.0012
            },
            new UncertaintyData
            {
                Name = "изопентан",
                Min = 0.005,
                Max = 2,
                Uk = 0.06,
                Ub = 0.0012
            },
            new UncertaintyData
            {
                Name = "н-пентан",
                Min = 0.005,
                Max = 2,
                Uk = 0.06,
                Ub = 0.0012
            },
            new UncertaintyData
            {
                Name = "неопентан",
                Min = 0.005,
                Max = 0.05,
                Uk = 0.06,
                Ub = 0.0012
            },
            new UncertaintyData
            {
                Name = "гексаны",
                Min = 0.005,
                Max = 1,
                Uk = 0.1,
                Ub = 0.001
            },
            new UncertaintyData
            {
                Name = "C6+",
                Min = 0.005,
                Max = 1.5,
                Uk = 0.1,
                Ub = 0.001
            },
            new UncertaintyData
            {
                Name = "диоксид углерода",
                Min = 0.005,
                Max = 10,
                Uk = 0.06,
                Ub = 0.0012
            },
            new UncertaintyData
            {
                Name = "гелий",
                Min = 0.005,
                Max = 0.5,
                Uk = 0.06,
                Ub = 0.0012
            },
            new UncertaintyData
            {
                Name = "водород",
                Min = 0.005,
                Max = 0.5,
                Uk = 0.06,
                Ub = 0.0012
            },
            new UncertaintyData
            {
                Name = "кислород",
                Min = 0.005,
                Max = 2,
                Uk = 0.06,
                Ub = 0.0012
            },
            new UncertaintyData
            {
                Name = "кислород + аргон",
                Min = 0.005,
                Max = 2,
                Uk = 0.06,
                Ub = 0.0012
            },
            new UncertaintyData
            {
                Name = "азот",
                Min = 0.005,
                Max = 15,
                Uk = 0.04,
                Ub = 0.0013
            },
            new UncertaintyData
            {
                Name = "метанол",
                Min = 0.005,
                Max = 0.05,
                Uk = 0.06,
                Ub = 0.0012
            },
        };
        /// <summary>
        /// Tolerance limits for method B, used like ToleranceMethodA; when a method B peak leaves
        /// its B range, GetPeakUncertaintyData switches to ToleranceMethodA together with the A
        /// row.
        /// </summary>
        public static readonly Gost31371_7_2020_1ComponentRange[] ToleranceMethodB =
        {
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "метан",
                Min = 39.2,
                Max = 100
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "этан",
                Min = 0.0007,
                Max = 15.3,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "пропан",
                Min = 0.0007,
                Max = 6.3,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "изобутан",
                Min = 0.0007,
                Max = 4.2,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "н-бутан",
                Min = 0.0007,
                Max = 4.2,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "изопентан",
                Min = 0.0007,
                Max = 2.1,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "н-пентан",
                Min = 0.0007,
                Max = 2.1,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "неопентан",
                Min = 0.0005,
                Max = 0.0575,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "гексаны",
                Min = 0.0007,
                Max = 1.07,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "C6+",
                Min = 0.0035,
                Max = 1.575,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "диоксид углерода",
                Min = 0.0035,
                Max = 10.5
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "гелий",
                Min = 0.0007,
                Max = 0.535,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "водород",
                Min = 0.0007,
                Max = 0.535,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "кислород",
                Min = 0.0035,
                Max = 2.1
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "кислород + аргон",
                Min = 0.0035,
                Max = 2.1
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "азот",
                Min = 0.0035,
                Max = 15.3
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "метанол",
                Min = 0.0007,
                Max = 0.0575,
            },
        };

        /// <summary>
        /// Method V table. "диоксид углерода", "кислород", "кислород + аргон" and "азот" have two
        /// consecutive rows, a low range up to 0.025 and a top range whose Min is 0.025 plus 1e-11,
        /// so exactly 0.025 belongs to the low row. GetPeakUncertaintyData walks these rows in
        /// order, and GetCalibratedPeaksMethodV gives such components one calibration equation per
        /// row; RangeViewTemplate with MinView and MaxView builds the range label shown with each
        /// equation.
        /// </summary>
        public static readonly Gost31371_1_2020_1UncertaintyData[] UncertaintyMethodV =
        {
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "метан",
                RangeViewTemplate = Resources.Gost31371Range,
                Min = 40,
                Max = 99.97,
                Uk = 0.006,
                Ub = 0,
                MinView = "40",
                MaxView = "99.97",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "этан",
                RangeViewTemplate = Resources.Gost31371Range,
                Min = 0.005,
                Max = 15,
                Uk = 0.04,
                Ub = 0.001,
                MinView = "0.005",
                MaxView = "15",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "пропан",
                RangeViewTemplate = Resources.Gost31371Range,
                Min = 0.005,
                Max = 6,
                Uk = 0.06,
                Ub = 0.001,
                MinView = "0.005",
                MaxView = "6.0",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "изобутан",
                RangeViewTemplate = Resources.Gost31371Range,
                Min = 0.005,
                Max = 4,
                Uk = 0.06,
                Ub = 0.001,
                MinView = "0.005",
                MaxView = "4.0",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "н-бутан",
                RangeViewTemplate = Resources.Gost31371Range,
                Min = 0.005,
                Max = 4,
                Uk = 0.06,
                Ub = 0.001,
                MinView = "0.005",
                MaxView = "4.0",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "изопентан",
                RangeViewTemplate = Resources.Gost31371Range,
                Min = 0.005,
                Max = 2,
                Uk = 0.07,
                Ub = 0.0009,
                MinView = "0.005",
                MaxView = "2.0",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "н-пентан",
                RangeViewTemplate = Resources.Gost31371Range,
                Min = 0.005,
                Max = 2,
                Uk = 0.07,
                Ub = 0.0009,
                MinView = "0.005",
                MaxView = "2.0",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "неопентан",
                RangeViewTemplate = Resources.Gost31371Range,
                Min = 0.005,
                Max = 0.05,
                Uk = 0.1,
                Ub = 0.0008,
                MinView = "0.005",
                MaxView = "0.05",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "гексаны",
                RangeViewTemplate = Resources.Gost31371Range,
                Min = 0.005,
                Max = 1,
                Uk = 0.06,
                Ub = 0.001,
                MinView = "0.005",
                MaxView = "1.0",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "C6+",
                RangeViewTemplate = Resources.Gost31371Range,
                Min = 0.005,
                Max = 1.5,
                Uk = 0.15,
                Ub = 0.0007,
                MinView = "0.005",
                MaxView = "1.5",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "гептаны",
                RangeViewTemplate = Resources.Gost31371Range,
                Min = 0.005,
                Max = 0.25,
                Uk = 0.12,
                Ub = 0.0007,
                MinView = "0.005",
                MaxView = "0.25",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "октаны",
                RangeViewTemplate = Resources.Gost31371Range,
                Min = 0.005,
                Max = 0.05,
                Uk = 0.14,
                Ub = 0.0006,
                MinView = "0.005",
                MaxView = "0.05",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "бензол",
                RangeViewTemplate = Resources.Gost31371Range,
                Min = 0.005,
                Max = 0.05,
                Uk = 0.14,
                Ub = 0.0006,
                MinView = "0.005",
                MaxView = "0.05",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "толуол",
                RangeViewTemplate = Resources.Gost31371Range,
                Min = 0.005,
                Max = 0.05,
                Uk = 0.14,
                Ub = 0.0006,
                MinView = "0.005",
                MaxView = "0.05",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "диоксид углерода",
                RangeViewTemplate = Resources.Gost31371LowRange,
                Min = 0.005,
                Max = 0.025,
                Uk = 0.18,
                Ub = 0.0005,
                MinView = "0.005",
                MaxView = "0.025",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "диоксид углерода",
                RangeViewTemplate = Resources.Gost31371TopRange,
                Min = 0.025 + 0.00000000001,
                Max = 10,
                Uk = 0.07,
                Ub = 0.003,
                MinView = "0.025",
                MaxView = "10",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "гелий",
                RangeViewTemplate = Resources.Gost31371Range,
                Min = 0.005,
                Max = 0.5,
                Uk = 0.09,
                Ub = 0.0008,
                MinView = "0.005",
                MaxView = "0.5",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "водород",
                RangeViewTemplate = Resources.Gost31371Range,
                Min = 0.005,
                Max = 0.5,
                Uk = 0.09,
                Ub = 0.0008,
                MinView = "0.005",
                MaxView = "0.5",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "кислород",
                RangeViewTemplate = Resources.Gost31371LowRange,
                Min = 0.005,
                Max = 0.025,
                Uk = 0.11,
                Ub = 0.0009,
                MinView = "0.005",
                MaxView = "0.025",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "кислород",
                RangeViewTemplate = Resources.Gost31371TopRange,
                Min = 0.025 + 0.00000000001,
                Max = 2,
                Uk = 0.07,
                Ub = 0.002,
                MinView = "0.025",
                MaxView = "2.0",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "кислород + аргон",
                RangeViewTemplate = Resources.Gost31371LowRange,
                Min = 0.005,
                Max = 0.025,
                Uk = 0.11,
                Ub = 0.0009,
                MinView = "0.005",
                MaxView = "0.025",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "кислород + аргон",
                RangeViewTemplate = Resources.Gost31371TopRange,
                Min = 0.025 + 0.00000000001,
                Max = 2,
                Uk = 0.07,
                Ub = 0.002,
                MinView = "0.025",
                MaxView = "2.0",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "азот",
                RangeViewTemplate = Resources.Gost31371LowRange,
                Min = 0.005,
                Max = 0.025,
                Uk = 0.11,
                Ub = 0.0009,
                MinView = "0.005",
                MaxView = "0.025",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "азот",
                RangeViewTemplate = Resources.Gost31371TopRange,
                Min = 0.025 + 0.00000000001,
                Max = 15,
                Uk = 0.04,
                Ub = 0.0025,
                MinView = "0.025",
                MaxView = "15",
            },
            new Gost31371_1_2020_1UncertaintyData
            {
                Name = "метанол",
                RangeViewTemplate = Resources.Gost31371Range,
                Min = 0.005,
                Max = 0.05,
                Uk = 0.12,
                Ub = 0.0007,
                MinView = "0.005",
                MaxView = "0.05",
            },
        };
        /// <summary>
        /// Tolerance limits for method V; apart from "метан" every row starts at 0.0035.
        /// </summary>
        public static readonly Gost31371_7_2020_1ComponentRange[] ToleranceMethodV =
        {
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "метан",
                Min = 39.2,
                Max = 100
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "этан",
                Min = 0.0035,
                Max = 15.3,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "пропан",
                Min = 0.0035,
                Max = 6.3,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "изобутан",
                Min = 0.0035,
                Max = 4.2,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "н-бутан",
                Min = 0.0035,
                Max = 4.2,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "изопентан",
                Min = 0.0035,
                Max = 2.1,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "н-пентан",
                Min = 0.0035,
                Max = 2.1,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "неопентан",
                Min = 0.0035,
                Max = 0.0575,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "гексаны",
                Min = 0.0035,
                Max = 1.07,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "C6+",
                Min = 0.0035,
                Max = 1.575,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "гептаны",
                Min = 0.0035,
                Max = 0.2675,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "октаны",
                Min = 0.0035,
                Max = 0.0575,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "бензол",
                Min = 0.0035,
                Max = 0.0575,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "толуол",
                Min = 0.0035,
                Max = 0.0575,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "диоксид углерода",
                Min = 0.0035,
                Max = 10.5
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "гелий",
                Min = 0.0035,
                Max = 0.535,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "водород",
                Min = 0.0035,
                Max = 0.535,
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "кислород",
                Min = 0.0035,
                Max = 2.1
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "кислород + аргон",
                Min = 0.0035,
                Max = 2.1
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "азот",
                Min = 0.0035,
                Max = 15.3
            },
            new Gost31371_7_2020_1ComponentRange
            {
                Name = "метанол",
                Min = 0.0035,
                Max = 0.0575,
            },
        };

        /// <summary>
        /// Norms for a peak's ConcStandard, used by GetStandardAcceptabilityNorm as Uk * conc + Ub
        /// inside [Min, Max]; "метан", гексаны and "C6+" have no row and are handled by the
        /// formulas in that method.
        /// </summary>
        public static readonly UncertaintyData[] UncertaintyStandard =
        {
            new UncertaintyData
            {
                Name = "этан",
                Min = 0.0007,
                Max = 15.3,
                Uk = 0.02,
                Ub = 0.00008
            },
            new UncertaintyData
            {
                Name = "пропан",
                Min = 0.0007,
                Max = 6.3,
                Uk = 0.03,
                Ub = 0.00008
            },
            new UncertaintyData
            {
                Name = "изобутан",
                Min = 0.0007,
                Max = 4.2,
                Uk = 0.03,
                Ub = 0.00008
            },
            new UncertaintyData
            {
                Name = "н-бутан",
                Min = 0.0007,
                Max = 4.2,
                Uk = 0.03,
                Ub = 0.00008
            },
            new UncertaintyData
            {
                Name = "изопентан",
                Min = 0.0007,
                Max = 2.1,
                Uk = 0.03,
                Ub = 0.00008
            },
            new UncertaintyData
            {
                Name = "н-пентан",
                Min = 0.0007,
                Max = 2.1,
                Uk = 0.03,
                Ub = 0.00008
            },
            new UncertaintyData
            {
                Name = "неопентан",
                Min = 0.0005,
                Max = 0.0575,
                Uk = 0.03,
                Ub = 0.00008
            },
            new UncertaintyData
            {
                Name = "гептаны",
                Min = 0.0007,
                Max = 0.2675,
                Uk = 0.03,
                Ub = 0.00008
            },
            new UncertaintyData
            {
                Name = "октаны",
                Min = 0.0007,
                Max = 0.0575,
                Uk = 0.04,
                Ub = 0.00008
            },
            new UncertaintyData
            {
                Name = "бензол",
                Min = 0.0007,
                Max = 0.0575,
                Uk = 0.04,
                Ub = 0.00008
            },
            new UncertaintyData
            {
                Name = "толуол",
                Min = 0.0007,
                Max = 0.0575,
                Uk = 0.04,
                Ub = 0.00008
            },
            new UncertaintyData
            {
                Name = "диоксид углерода",
                Min = 0.004,
                Max = 10.5,
                Uk = 0.03,
                Ub = 0.0004
            },
            new UncertaintyData
            {
                Name = "гелий",
                Min = 0.0007,
                Max = 0.535,
                Uk = 0.03,
                Ub = 0.00008
            },
            new UncertaintyData
            {
                Name = "водород",
                Min = 0.0007,
                Max = 0.535,
                Uk = 0.03,
                Ub = 0.00008
            },
            new UncertaintyData
            {
                Name = "кислород",
                Min = 0.004,
                Max = 2.1,
                Uk = 0.03,
                Ub = 0.0004
            },
            new UncertaintyData
            {
                Name = "кислород + аргон",
                Min = 0.004,
                Max = 2.1,
                Uk = 0.03,
                Ub = 0.0004
            },
            new UncertaintyData
            {
                Name = "азот",
                Min = 0.004,
                Max = 15.3,
                Uk = 0.02,
                Ub = 0.0004
            },
            new UncertaintyData
            {
                Name = "метанол",
                Min = 0.0007,
                Max = 0.0575,
                Uk = 0.04,
                Ub = 0.00008
            },
        };

        /// <summary>
        /// Concentration bands, each with a lower and an upper calibration bound; the bands cover
        /// 0.001 to 15 and 40 to 100, neighbouring bands share their end values, and no band covers
        /// 15 to 40.
        /// </summary>
        public static readonly Gost31371AcceptableCalibrationConc[] AcceptableCalibrationConc =
        {
            new Gost31371AcceptableCalibrationConc
            {
                Min = 0.001,
                Max = 0.01,
                MinCalibration = 0.5,
                MaxCalibration = 3
            },
            new Gost31371AcceptableCalibrationConc
            {
                Min = 0.01,
                Max = 1,
                MinCalibration = 0.5,
                MaxCalibration = 2
            },
            new Gost31371AcceptableCalibrationConc
            {
                Min = 1,
                Max = 15,
                MinCalibration = 0.5,
                MaxCalibration = 1.5
            },
            new Gost31371AcceptableCalibrationConc
            {
                Min = 40,
                Max = 75,
                MinCalibration = 0.8,
                MaxCalibration = 1.2
            },
            new Gost31371AcceptableCalibrationConc
            {
                Min = 75,
                Max = 90,
                MinCalibration = 0.9,
                MaxCalibration = 1.1
            },
            new Gost31371AcceptableCalibrationConc
            {
                Min = 90,
                Max = 100,
                MinCalibration = 0.95,
                MaxCalibration = 1.05
            },
        };

        /// <summary>
        /// Stores the method of each component in Id + Method on calibrated and linearity peaks,
        /// then copies the calibrated result to the analysed and control peaks that map to that
        /// calibration. Calibrated peaks are processed before linearity peaks, and each list
        /// decides its method from its own peaks. In manual mode any analysed or control peak still
        /// without a method afterwards gets B; in automatic mode such peaks keep no key and read as
        /// A elsewhere.
        /// </summary>
        public static void GetPeakMethods(CombineData data, Gost31371DataProvider provider31371)
        {
            var mainPeaksTypes = new List<string> {"calibrated", "linearity"};

            foreach (string type in mainPeaksTypes)
            {
                // GetMethod receives the list being processed, so in automatic mode linearity
                // peaks are classed by their own standard levels, not by the calibration ones.
                List<PeakWrapper> peaks = type == "linearity" ? provider31371.AllCheckLinearityPeaks : provider31371.AllCalibratedPeaks;
                // Only the calibration pass propagates to analysed and control peaks; linearity
                // peaks keep their method to themselves.
                bool saveMethodA = type == "calibrated";
                IEnumerable<IGrouping<string, PeakWrapper>> groups = peaks.GroupBy(p => p.Name);
                foreach (IGrouping<string, PeakWrapper> group in groups)
                {
                    Gost31371Method method = GetMethod(data, peaks, group.Key, provider31371.IsCalcMethodAuto);

                    // Every peak of the list with this name gets the same method, rejected peaks
                    // included.
                    foreach (PeakWrapper peak in peaks.Where(p => p.Name == group.Key))
                        CombineHelper.AddOrSet(peak.Extras, Id + Method, method);
                    
                    if (saveMethodA)
                    {
                        // AnalysedToCalibration maps an analysed peak name to the calibration name
                        // it uses; here it is searched by value to find every analysed name
                        // pointing at this calibration.
                        IEnumerable<KeyValuePair<string, string>> peakNames =
                            provider31371.AnalysedPeakIndividualParameters.AnalysedToCalibration
                                .Where(d => d.Value == group.Key);
                        // Without any mapping the analysed peaks are taken to share the
                        // calibration name.
                        IEnumerable<string> analyzedNames = peakNames.Count() >= 1 ? peakNames.Select(d => d.Key) : new List<string> { group.Key };
                        IEnumerable<PeakWrapper> methodAAnalyzed =
                            provider31371.AllPeaks.Where(p => analyzedNames.Contains(p.Name));
                        foreach (PeakWrapper peak in methodAAnalyzed)
                            CombineHelper.AddOrSet(peak.Extras, Id + Method, method);

                        //для контрольных пиков
                        IEnumerable<PeakWrapper> methodAControl = provider31371.AllControlPeaks.Where(p => p.Name == group.Key || p.Standard == group.Key);
                        // Control peaks are matched by name or standard first, and only when none
                        // match, by their group.
                        if (methodAControl.Count() < 1)
                            methodAControl = provider31371.AllControlPeaks.Where(p => p.Group == group.Key);
                        foreach (PeakWrapper peak in methodAControl)
                            CombineHelper.AddOrSet(peak.Extras, Id + Method, method);
                    }
                }
            }

            // In automatic mode nothing is filled in for unmatched peaks; they read as method A
            // through the default of GetExtraValue.
            if (provider31371.IsCalcMethodAuto)
                return;

            // Manual mode: analysed and control peaks that no calibration reached default to
            // method B.
            IEnumerable<PeakWrapper> notMethodPeaks =
                provider31371.AllPeaks.Where(p => !CombineHelper.IsExtraExist(p.Extras, Id + Method));
            foreach (PeakWrapper peak in notMethodPeaks)
                CombineHelper.AddOrSet(peak.Extras, Id + Method, Gost31371Method.B);

            IEnumerable<PeakWrapper> notMethodControl =
                provider31371.AllControlPeaks.Where(p => !CombineHelper.IsExtraExist(p.Extras, Id + Method));
            foreach (PeakWrapper peak in notMethodControl)
                CombineHelper.AddOrSet(peak.Extras, Id + Method, Gost31371Method.B);
        }

        /// <summary>
        /// Returns the method for one component. In manual mode only the name matters: a "C6"
        /// synonym gives B, a synonym of "гексан", "гептан", "октан", "бензол" or "толуол" gives A,
        /// anything else B. In automatic mode it depends on the standards of the component's usable
        /// peaks in allCalibratedPeaks: more than one distinct level gives V, a single level gives
        /// A (B for "c6+"), and no usable peak gives A.
        /// </summary>
        public static Gost31371Method GetMethod(CombineData data, List<PeakWrapper> allCalibratedPeaks, string peakName, bool isCalcMethodAuto = false)
        {
            if (!isCalcMethodAuto)
            {
                // Tested before the other names, so when both the "C6" and the "гексан" tests hold
                // the result is B.
                if (CombineBase.IsRefSynonim(data, Id, "C6", peakName))
                    return Gost31371Method.B;

                return CombineBase.IsRefSynonim(data, Id, peakName, "гексан") ||
                       CombineBase.IsRefSynonim(data, Id, peakName, "гептан") ||
                       CombineBase.IsRefSynonim(data, Id, peakName, "октан") ||
                       CombineBase.IsRefSynonim(data, Id, peakName, "бензол") ||
                       CombineBase.IsRefSynonim(data, Id, peakName, "толуол")
                    ? Gost31371Method.A
                    : Gost31371Method.B;
            }
            
            // Usable peaks carry this exact name, a positive standard and no
            // CommonFakeConcStandard marker.
            IEnumerable<PeakWrapper> peaks = allCalibratedPeaks.Where(p => p.Name == peakName && p.ConcStandard.Value > 0 && !CombineHelper.IsExtraExist(p.Extras, "CommonFakeConcStandard"));
            PeakWrapper peakFirst = peaks.FirstOrDefault();
            if (peakFirst == null)
                return Gost31371Method.A;
            // Calibration runs at 0.5 and 1.0 form two levels, so the component is fitted as a
            // line (V); repeated runs at 0.5 alone remain single-point.
            if (peaks.Any(p => !p.ConcStandard.Value.IsEqual(peakFirst.ConcStandard.Value)))
                return Gost31371Method.V;
            // The "c6+" test compares the lower-cased exact name, not a synonym.
            return peakName.ToLower() == "c6+" ? Gost31371Method.B : Gost31371Method.A;
        }

        /// <summary>
        /// For calibrated peaks not on method V, computes the table uncertainty of the standard
        /// (kept in Conc2.Delta), a single-point response factor conc * volume / area and a
        /// normative range, then averages the factor per component into Id + CalibrationFactor + 2,
        /// which CalcConcentrationMethodAorB reads. Peaks without a method key count as A here, so
        /// GetPeakMethods has to run first for V peaks to be left out.
        /// </summary>
        public static void GetCalibratedPeaksMethodAorB(CombineData data, List<Chromatogram.Model.Chromatogram> chromatograms, Gost31371DataProvider provider31371)
        {
            var peaks = provider31371.AllCalibratedPeaks.Where(p => p.Extras.GetExtraValue(Id + Method, Gost31371Method.A) != Gost31371Method.V);
            if (peaks.Count() < 1)
                return;

            foreach (var peak in peaks)
            {
                // When the main component is computed by difference it gets no factor, and
                // CalcConcentrationMethodAorB skips it under the same test.
                if (provider31371.IsMethaneByDifference && CombineBase.IsRefSynonim(data, Id, peak.Name, provider31371.MainPeakName))
                    continue;

                // A fake standard becomes NaN: CalcPeakUncertainty still runs and can mark
                // OutOfTable1, but the NaN test below skips the factor.
                double conc = CombineHelper.IsExtraExist(peak.Extras, "CommonFakeConcStandard")
                    ? double.NaN
                    : peak.ConcStandard.Value;
                // withTolerance is true, so a standard just outside its range but inside the
                // tolerance table still gets an uncertainty, evaluated at the crossed limit.
                var uncert = CalcPeakUncertainty(data, peak, conc, true);
                peak.Conc2.Delta = uncert;
                // A component with no table row gets no factor, so the analysed peaks mapped to it
                // keep their previous concentration.
                if (CombineHelper.IsExtraExist(peak.Extras, OutOfTable1))
                    continue;
                // Zero area would make the factor infinite, so such peaks, and peaks without a
                // positive standard, store no factor.
                if (conc <= 0 || double.IsNaN(conc) || peak.Area == 0)
                    continue;
                var chrom = chromatograms.FirstOrDefault(c => c.Id == peak.ChromId);
                // A chromatogram that cannot be found gives volume 0 and therefore a factor of 0.
                var volume = chrom?.Sample.Volume.Value ?? 0;
                // Example: standard 1.0, volume 1 and area 1000 give 0.001; an analysis area of
                // 1200 at volume 1 then converts back to 1.2.
                var calibrationFactor = conc * volume / peak.Area;
                peak.Extras.AddOrSet(new Extra
                    {Key = Id + CalibrationFactor, Value = calibrationFactor});
                bool isCH4 = CombineBase.IsRefSynonim(data, Id, peak.Name,"метан");
                // Normative range from the uncertainty U: 2.1 - 109 * U / c for "метан", 80 * U /
                // c otherwise. Example: этан at 1.0 under method A has U = 0.04026 and norm
                // 3.2208; метан at 90 has U = 0.803 and norm 2.1 - 109 * 0.803 / 90, about 1.1275.
                var rangeNorm = isCH4 ? 2.1 - 1.09 * 100 * uncert / conc : 80 * uncert / conc;
                bool rangeNormNaN = double.IsNaN(rangeNorm);
                if(!rangeNormNaN)
                    peak.Extras.AddOrSet(new Extra { Key = Id + RangeNorm, Value = rangeNorm });
                // When the table gave no uncertainty (out of range and out of tolerance), the same
                // formula is applied to the UkRef and UbRef stored for this concentration, so a
                // reference norm can still be shown; it is NaN when those keys are absent.
                var rangeNormRef = rangeNormNaN
                    ? isCH4 ? 2.1 - 1.09 * 100 * (peak.Extras.GetExtraValue(UkRef, double.NaN) * conc + peak.Extras.GetExtraValue(UbRef, double.NaN)) / conc
                            : 80 * (peak.Extras.GetExtraValue(UkRef, double.NaN) * conc + peak.Extras.GetExtraValue(UbRef, double.NaN)) / conc
                    : rangeNorm;
                peak.Extras.AddOrSet(new Extra { Key = RangeNormRef, Value = rangeNormRef });
            }

            // Averaging starts only after every peak has its own factor, and each peak of a
            // component then receives the same averaged value.
            var peaksByNames = peaks.GroupBy(p => p.Name);
            foreach (var group in peaksByNames)
            {
                var peaksByName = peaks.Where(p => p.Name == group.Key);
                if(!peaksByName.Any(p => CombineHelper.IsExtraExist(p.Extras, Id + CalibrationFactor)))
                    continue;
                // The selector yields 0 for peaks that stored no factor; how they enter the mean
                // is decided by AverageBySettings.
                double calFactor = CombineHelper.AverageBySettings(peaksByName, true, p => p.Extras.GetExtraValue(Id + CalibrationFactor, 0d));
                foreach (var peak in peaksByName)
                    peak.Extras.AddOrSet(new Extra {Key = Id + CalibrationFactor + 2, Value = calFactor});
            }
        }

        /// <summary>
        /// Converts the area of each analysed or control peak not on method V into a concentration
        /// with the averaged factor of its calibration component: conc = area * factor / volume,
        /// the inverse of the factor's definition. A peak without area but with a positive standard
        /// reports the standard; a peak whose chromatogram, calibration peak or factor is missing
        /// keeps its previous Conc.
        /// </summary>
        public static void CalcConcentrationMethodAorB(CombineData data, Gost31371DataProvider provider31371, bool isControlPeaks)
        {
            List<PeakWrapper> actualPeaks = isControlPeaks ? provider31371.AllControlPeaks : provider31371.AllPeaks;
            // Peaks without a method key count as A and are converted here.
            var peaks = actualPeaks.Where(p => p.Extras.GetExtraValue(Id + Method, Gost31371Method.A) != Gost31371Method.V);
            if(!peaks.Any())
                return;

            foreach (var peak in peaks)
            {
                if (provider31371.IsMethaneByDifference && CombineBase.IsRefSynonim(data, Id, peak.Name, provider31371.MainPeakName))
                    continue;

                // Zero or negative area cannot be scaled, so a known standard is reported instead.
                if (peak.Area <= 0 && peak.ConcStandard.Value > 0)
                {
                    peak.Conc = peak.ConcStandard;
                    continue;
                }
                
                // The volume comes from the analysis chromatogram while the factor carries the
                // calibration volume, so conc = c * (A / Acal) * (Vcal / V) corrects for differing
                // injection volumes.
                var chrom = data.Package.AllChromatograms.FirstOrDefault(c => c.Id == peak.ChromId);
                if (chrom == null)
                    continue;
                var volume = chrom.Sample.Volume.Value;

                string calibrationName;
                // The calibration name comes from AnalysedToCalibration, then from the peak's
                // Standard, then from its own name.
                if (!provider31371.AnalysedPeakIndividualParameters.AnalysedToCalibration.TryGetValue(peak.Name,
                        out calibrationName))
                    calibrationName = string.IsNullOrEmpty(peak.Standard) ? peak.Name : peak.Standard;
                // The first matching calibrated peak is enough because every peak of a component
                // carries the same averaged factor.
                var cal = provider31371.AllCalibratedPeaks.FirstOrDefault(p =>
                    CombineBase.IsRefSynonim(data, Id, p.Name, calibrationName) && p.ConcStandard.Value > 0 && !CombineHelper.IsExtraExist(p.Extras, "CommonFakeConcStandard"));
                if (cal == null)
                {
                    // Control peaks may also borrow the calibration of their group when their own
                    // name finds none.
                    if (isControlPeaks)
                        cal = provider31371.AllCalibratedPeaks.FirstOrDefault(p =>
                            p.Name == peak.Group && p.ConcStandard.Value > 0);
                    if (cal == null)
                        continue;
                }

                // NaN when the component got no factor, which leaves Conc unchanged.
                double calibrationFactor = cal.Extras.GetExtraValue(Id + CalibrationFactor + 2, double.NaN);
                if (!double.IsNaN(calibrationFactor))
                    peak.Conc.Value = peak.Area * calibrationFactor / volume;
            }
        }

        /// <summary>
        /// Classifies a component as oxygen (including "кислород + аргон"), nitrogen or carbon
        /// dioxide; the tests run in that order so at most one flag is true, and the result says
        /// whether any is.
        /// </summary>
        public static bool IsO2N2CO2(CombineData data, string name, out bool isO2, out bool isN2, out bool isCO2)
        {
            isO2 = CombineBase.IsRefSynonim(data, Id, name, "кислород") ||
                   CombineBase.IsRefSynonim(data, Id, name, "кислород + аргон");
            isN2 = !isO2 && CombineBase.IsRefSynonim(data, Id, name, "азот");
            isCO2 = !isO2 && !isN2 && CombineBase.IsRefSynonim(data, Id, name, "диоксид углерода");
            return isO2 || isN2 || isCO2;
        }

        /// <summary>
        /// Builds the linearity assessment of each component that has linearity peaks and appends
        /// it to provider31371.R2AcceptabilityData, which GetCalibratedPeaksMethodV consults later;
        /// names whose peaks all lack area add nothing.
        /// </summary>
        public static void CheckLinearity(CombineData data, Gost31371DataProvider provider31371)
        {
            IEnumerable<IGrouping<string, PeakWrapper>> peaks = provider31371.AllCheckLinearityPeaks.GroupBy(p => p.Name);
            foreach (IGrouping<string, PeakWrapper> peaksByName in peaks)
            {
                var r = GetR2AcceptabilityData(data, peaksByName);
                if (r != null)
                    provider31371.R2AcceptabilityData.Add(r);
            }
        }

        /// <summary>
        /// For one component, fits area against standard times volume with a first-degree
        /// polynomial and tests the coefficient of determination, then for each standard level
        /// tests repeatability (relative standard deviation of volume-rescaled areas against 25 * U
        /// / c) and accuracy (back-calculated concentration against 2 * CalcSigma). Any failing
        /// test makes TotalAcceptability unacceptable. Returns null when no peak has a positive
        /// area.
        /// </summary>
        private static Gost31371R2AcceptabilityData GetR2AcceptabilityData(CombineData data, IEnumerable<PeakWrapper> peaksByName)
        {
            var peaks = peaksByName.Where(p => p.Area > 0);
            if (peaks.Count() < 1)
                return null;

            var peak = peaks.FirstOrDefault();
            if(peak == null)
                return null;

            // x is the injected amount (standard concentration times volume) and y the area, so
            // runs with different volumes fall on one line.
            var calPoints = peaks.Select(p => new CalPoint(p.ConcStandard.Value * p.Volume, p.Area, p.ConcStandard))
                .ToList();
            // levels is a deferred query over calPoints: it is counted before any zero points are
            // appended but enumerated again in the loop below after they are.
            var levels = calPoints.OrderBy(p => p.Concentration.Value)
                .GroupBy(p => p.Concentration.Value);
            // Counted before the zero points are added, so IsLevelsLess5 reflects only the real
            // levels.
            int levelCount = levels.Count();
            bool isLevel1 = levelCount == 1;
            bool isMethaneResidual = CombineBase.IsRefSynonim(data, Id, "метан", peak.Name);
            // A single level gives no slope by itself, so for components other than "метан" as
            // many (0, 0) points as real points are appended; an unweighted line through those two
            // point clusters passes through the origin.
            if (isLevel1 && !isMethaneResidual)
                calPoints.AddRange(Enumerable.Repeat(new CalPoint(0, 0, new DeltaValue()), calPoints.Count));

            // The last argument is the negation of the "метан" test, the same choice stored as
            // IsFunctionWithB.
            double[] coeffs = Polynomial.CalcCoeffs(calPoints, PeakWeight.None, 1, !isMethaneResidual);
            // coeffs[0] is the intercept B and coeffs[1] the slope b of area = B + b * conc *
            // volume, as the back-calculation below uses them; missing coefficients become 0 and
            // NaN.
            double coeff_B = coeffs.Length >= 1 ? coeffs[0] : 0;
            double coeff_b = coeffs.Length >= 2 ? coeffs[1] : double.NaN;
            // Determination is computed on the same points, including any appended zero points.
            double r = Polynomial.Determination(calPoints, coeffs);
            double rRound = Math.Round(r, 3);
            // R is rounded to three decimals before the 0.999 test: 0.99851 passes as 0.999,
            // 0.9984 fails as 0.998.
            bool r2Acceptability = rRound >= 0.999;

            var data2 = new Gost31371R2AcceptabilityData
            {
                Name = peak.Name,
                IsFunctionWithB = isMethaneResidual,
                IsLevelsLess5 = levelCount < 5,
                IsLevelsNotEnoughForSeparate = false,
                R = r,
                R2Acceptability = r2Acceptability,
                TotalAcceptability = CombineHelper.GetAcceptability(r2Acceptability),
                ValuesAndNormativ = new List<Gost31371R2AcceptabilityValuesAndNormativ>()
            };
            
            // Levels arrive in ascending concentration, so ValuesAndNormativ follows that order. A
            // zero level created by the appended points finds no real peak and is skipped unless a
            // real peak has a zero standard.
            foreach (var level in levels)
            {
                var norm = new Gost31371R2AcceptabilityValuesAndNormativ();
                var leveledPeaks = peaks.Where(p => p.ConcStandard.Value.IsEqual(level.Key));
                int leveledCount = leveledPeaks.Count();
                // Fewer than five peaks on a level is flagged but the level is still evaluated.
                if (leveledCount < 5)
                    norm.isLess5 = true;
                var levelPeak = leveledPeaks.FirstOrDefault();
                if(levelPeak == null)
                    continue;
                // All areas of the level are rescaled to the volume of its first peak.
                double volume1 = levelPeak.Volume;

                norm.ConcStandard = level.Key;
                norm.UncertStandard = levelPeak.ConcStandard.Delta;
                // Inverts the fitted line for each peak and averages the results; a zero slope
                // gives NaN.
                norm.ConcMeasured = coeff_b.IsZero()
                    ? double.NaN
                    : leveledPeaks.Average(p => (p.Area - coeff_B) / (p.Volume * coeff_b));
                // Rescaling to volume1 scales only the concentration-dependent part: from A = B +
                // b * c * V it follows that B + b * c * V1 = A * V1 / V + B * (1 - V1 / V).
                double areaExp = leveledPeaks.Average(p => p.Area * volume1 / p.Volume + coeff_B * (1 - volume1 / p.Volume));
                double sum = leveledPeaks.Sum(p => Math.Pow(p.Area * volume1 / p.Volume + coeff_B * (1 - volume1 / p.Volume) - areaExp, 2));
                // Relative standard deviation of the rescaled areas, in percent. With a single
                // peak the divisor n - 1 is zero, f is NaN, and the comparison below fails unless
                // the level is unnormed.
                double f = 100 * Math.Sqrt(sum / (leveledPeaks.Count() - 1)) / areaExp;
                norm.OskoValue = f;
                double uncert = CalcPeakUncertainty(data, levelPeak, level.Key, true);
                // Repeatability norm 25 * U / c; example: этан at 1.0 with U = 0.04026 allows
                // 1.0065 %. A NaN norm, from a missing table row or a U out of range and
                // tolerance, marks the level unnormed, which counts as acceptable.
                double fOsko = CombineHelper.IsExtraExist(levelPeak.Extras, OutOfTable1)
                    ? double.NaN
                    : 25 * uncert / level.Key;
                norm.OskoNormativ = fOsko;
                norm.isUnnormed = double.IsNaN(fOsko);
                norm.OskoAcceptability = norm.isUnnormed || f <= fOsko;
                // Percent deviation of the back-calculated concentration from the standard.
                norm.AccuracyValue = Math.Abs(norm.ConcStandard - norm.ConcMeasured) / norm.ConcStandard * 100;
                // CalcSigma returns 0 outside its bands, which drops the accuracy norm and accepts
                // the level; at 0.5 the norm is 2 * (6 - 1.5) = 9 %.
                double figSigma = CalcSigma(norm.ConcStandard);
                bool figSigmaZero = figSigma.IsZero();
                norm.AccuracyNormativ = figSigmaZero ? double.NaN : 2 * figSigma;
                norm.AccuracyAcceptability = figSigmaZero || norm.AccuracyValue <= norm.AccuracyNormativ;

                // One failing level makes the whole component unacceptable even when R passed.
                if (!norm.AccuracyAcceptability || !norm.OskoAcceptability)
                    data2.TotalAcceptability = Resources.CommonUnacceptable;

                data2.ValuesAndNormativ.Add(norm);
            }

            return data2;
        }

        /// <summary>
        /// Copies an equation and gives it the limits and label of one table row, so a component
        /// with several rows gets one equation per row with identical coefficients.
        /// </summary>
        private static Gost31371CalibrationMethodV GetCloneCalibrationEquationMethodVByRange(Gost31371CalibrationMethodV source, Gost31371_1_2020_1UncertaintyData uData)
        {
            return new Gost31371CalibrationMethodV
            {
                Name = source.Name,
                ConcStandard = source.ConcStandard,
                Factorb = source.Factorb,
                FactorB = source.FactorB,
                IsAcceptability = source.IsAcceptability,
                Min = uData.Min,
                Max = uData.Max,
                Range = string.Format(uData.RangeViewTemplate, uData.MinView, uData.MaxView),
                IsO2N2Co2 = source.IsO2N2Co2,
                NotEnoughData = source.NotEnoughData
            };
        }

        /// <summary>
        /// Fits one equation over peaks with peakMinConc as the reference peak whose extras receive
        /// the factor values, then attaches table ranges: no row leaves Min and Max NaN with an
        /// empty label, one row is set in place, several rows produce one clone per row. Returns an
        /// empty list when no peak has a positive area.
        /// </summary>
        private static List<Gost31371CalibrationMethodV> GetCalibrationEquationsMethodV(IEnumerable<PeakWrapper> peaks, PeakWrapper peakMinConc, bool isO2N2CO2, bool isNeedB, Gost31371_1_2020_1UncertaintyData[] uData)
        {
            var calibrationV = CalcCalibrationFactorMethodV(peakMinConc, peaks, isNeedB);
            if (calibrationV == null)
                return new List<Gost31371CalibrationMethodV>();
            
            calibrationV.IsO2N2Co2 = isO2N2CO2;

            // Count() on an array gives its length; an empty array keeps the equation without
            // range.
            if(uData.Count() < 1)
                return new List<Gost31371CalibrationMethodV> { calibrationV };
            if (uData.Count() == 1)
            {
                calibrationV.Min = uData[0].Min;
                calibrationV.Max = uData[0].Max;
                calibrationV.Range = string.Format(uData[0].RangeViewTemplate, uData[0].MinView, uData[0].MaxView);
                return new List<Gost31371CalibrationMethodV> { calibrationV };
            }

            var clones = new List<Gost31371CalibrationMethodV>();
            foreach (var data in uData)
                clones.Add(GetCloneCalibrationEquationMethodVByRange(calibrationV, data));

            return clones;
        }

        /// <summary>
        /// Builds the method V calibration equations for all components, using the CheckLinearity
        /// result when linearity chromatograms exist and otherwise the per-component settings when
        /// external linearity is declared. Ordinary components get one line through their levels,
        /// with an intercept only for "метан". Oxygen, nitrogen and carbon dioxide get one equation
        /// through the origin when linearity over the whole span was accepted; otherwise separate
        /// equations for standards up to 0.02875 and from 0.02125, matched to the low and top rows
        /// of UncertaintyMethodV, with NotEnoughData placeholders for a side without peaks.
        /// </summary>
        public static List<Gost31371CalibrationMethodV> GetCalibratedPeaksMethodV(CombineData data, CombineSettings settings, string calcName, Gost31371DataProvider provider31371, bool existLinearityChromatograms, bool isExistExternalLinearity)
        {
            var calibratedCalibrations = new List<Gost31371CalibrationMethodV>();

            var peaks = provider31371.AllCalibratedPeaks.Where(p => p.Extras.GetExtraValue(Id + Method, Gost31371Method.A) == Gost31371Method.V);
            if (peaks.Count() < 1)
                return calibratedCalibrations;

            // Each setting defaults to false when absent.
            bool isUsedUserNormative1Point = CombineBase.GetValue(settings.Calculations, calcName, Gost31371O2Linearity, false);
            bool isUsedUserNormative2Points = CombineBase.GetValue(settings.Calculations, calcName, Gost31371N2Linearity, false);
            bool isUsedUserNormative3Points = CombineBase.GetValue(settings.Calculations, calcName, Gost31371CO2Linearity, false);
            bool isUsedUserNormative4Points = CombineBase.GetValue(settings.Calculations, calcName, Gost31371OtherLinearity, false);

            var peaksByNames = peaks.GroupBy(p => p.Name);
            foreach (var group in peaksByNames)
            {
                if (provider31371.IsMethaneByDifference && CombineBase.IsRefSynonim(data, Id, group.Key, provider31371.MainPeakName))
                    continue;

                // Rejected peaks, peaks without a positive standard and fake standards take no
                // part in the fit.
                IEnumerable<PeakWrapper> peaksByName = group.Where(p => !p.IsReject && p.ConcStandard.Value > 0 && !CombineHelper.IsExtraExist(p.Extras, "CommonFakeConcStandard"));
                if (!peaksByName.Any()) 
                    continue;
                var peaksByLevels = peaksByName.GroupBy(p => p.ConcStandard.Value);

                // One warning per component is enough: the first level with fewer than five
                // positive-area peaks marks every peak of the component and ends the scan.
                foreach (var groupConc in peaksByLevels)
                {
                    var levelPeaks = peaksByName.Where(p => p.ConcStandard.Value.IsEqual(groupConc.Key) && p.Area > 0);
                    if (!levelPeaks.Any())
                        continue;
                    if (levelPeaks.Count() < 5)
                    {
                        foreach (var namedPeak in peaksByName)
                            namedPeak.AddExtra(MsgLevelsLess5, group.Key);
                        break;
                    }
                }


                // peakMinConc is simply the first usable peak; it only serves the table-row test
                // below.
                var peakMinConc = peaksByName.FirstOrDefault();
                if(peakMinConc == null)
                    continue;
                // Called with NaN to learn only whether a V row exists; with NaN it marks
                // OutOfTable1 when no row matches and returns without picking a range.
                GetPeakUncertaintyData(data, peakMinConc, double.NaN, false);
                bool appendOutRange = CombineHelper.IsExtraExist(peakMinConc.Extras, OutOfTable1);
                // A component outside the V table gets no equation, and all its peaks are flagged.
                if (appendOutRange)
                {
                    foreach (var namedPeak in peaksByName)
                        namedPeak.AddExtra(OutOfTable1, true);
                    continue;
                }

                // The peak with the lowest standard becomes the reference that receives the factor
                // extras.
                double minConc = peaksByName.Min(p => p.ConcStandard.Value);
                var peak = peaksByName.FirstOrDefault(p => (p.ConcStandard.Value - minConc).IsZero());
                bool isO2N2Co2 = IsO2N2CO2(data, group.Key, out var isO2, out var isN2, out var isCO2);

                // Collects every V row of the component, which for the split components means the
                // low row followed by the top row.
                var uDatas = UncertaintyMethodV.Where(u => CombineBase.IsRefSynonim(data, Id, u.Name, peak.Name)).ToArray();
                // Hydrocarbons found only by formula (C6H14, C7H16, C8H18) fall back to the group
                // rows; oxygen, nitrogen and carbon dioxide skip this.
                if(uDatas.Count() < 1 && !isO2N2Co2)
                {
                    string groupName = GetGroupSynonym(peak);
                    if(!string.IsNullOrEmpty(groupName))
                        uDatas = UncertaintyMethodV.Where(u => u.Name == groupName).ToArray();
                }

                bool isUsedUserNormative = false;
                bool lessList1 = false;
                bool lessList2 = false;
                bool lessList3 = false;
                // Linearity chromatograms take precedence over the external settings.
                if (existLinearityChromatograms)
                {
                    var r2Acceptability = provider31371.R2AcceptabilityData.FirstOrDefault(d => d.Name == group.Key);
                    if (r2Acceptability != null)
                    {
                        var levels = r2Acceptability.ValuesAndNormativ.Select(v => v.ConcStandard);
                        // For the split components the whole span counts as covered only with at
                        // least three levels, one below 0.02125 and one above 0.02875 (15 % below
                        // and above the 0.025 boundary); for other components the test is true.
                        bool isTopRangeError = isO2N2Co2
                                               ? levels.Count() >= 3 && 
                                                 levels.Any(c => c < 0.02125) && 
                                                 levels.Any(c => c > 0.02875)
                                               : true;
                        lessList3 = isTopRangeError;
                        if (!lessList3)
                        {
                            lessList1 = levels.Count(c => c <= 0.02875) >= 2;
                            lessList2 = levels.Count(c => c >= 0.02125) >= 2;
                        }

                        // The linearity result counts only when its TotalAcceptability equals the
                        // CommonAcceptable resource text.
                        isUsedUserNormative = r2Acceptability.TotalAcceptability == Resources.CommonAcceptable;
                    }
                }
                else if (isExistExternalLinearity)
                {
                    // Without linearity chromatograms the setting for the kind of component
                    // decides, and the same value also serves as the coverage flag.
                    if(isO2)
                        isUsedUserNormative = isUsedUserNormative1Point;
                    else if(isN2)
                        isUsedUserNormative = isUsedUserNormative2Points;
                    else if(isCO2)
                        isUsedUserNormative = isUsedUserNormative3Points;
                    else
                        isUsedUserNormative = isUsedUserNormative4Points;

                    lessList3 = isUsedUserNormative;
                }

                // The split components are handled here and never reach the general fit at the end
                // of the loop.
                if (isO2N2Co2)
                {
                    // Linearity accepted over the whole span: a single equation through the origin
                    // over all peaks, cloned to the low and top ranges.
                    if (lessList3 && isUsedUserNormative)
                    {
                        calibratedCalibrations.AddRange(GetCalibrationEquationsMethodV(peaksByName, peak, true, false, uDatas));
                    }
                    else
                    {
                        // Low side: standards up to 0.02875, so a standard between 0.02125 and
                        // 0.02875 feeds both equations.
                        var peaksLess = peaksByName.Where(p => p.ConcStandard.Value > 0 && p.ConcStandard.Value <= 0.02875);
                        if(peaksLess.Count() > 0)
                        {
                            // An intercept needs at least two distinct levels on this side; with
                            // fewer the line runs through the origin and the peaks get
                            // MsgCalibrationLevels. Only the first V row, the low range, is
                            // attached.
                            var isNeedB = peaksByLevels.Count(c => c.Key <= 0.02875) >= 2;
                            if (!isNeedB)
                            {
                                foreach (var v in peaksByName)
                                    v.AddExtra(MsgCalibrationLevels, group.Key);
                            }
                            calibratedCalibrations.AddRange(GetCalibrationEquationsMethodV(peaksLess, peak, true, isNeedB,
                                uDatas.Count() > 0
                                    ? new Gost31371_1_2020_1UncertaintyData[] { uDatas[0] }
                                    : uDatas));
                        }
                        else if (uDatas.Count() > 0)
                        {
                            // No peak on the low side: a placeholder with NaN coefficients and
                            // NotEnoughData keeps the range listed, and CalcConcentrationMethodV
                            // ignores it.
                            calibratedCalibrations.Add(new Gost31371CalibrationMethodV
                            {
                                Name = group.Key,
                                Factorb = double.NaN, 
                                FactorB = double.NaN,
                                IsAcceptability = false, 
                                ConcStandard = double.NaN,
                                Min = uDatas[0].Min, 
                                Max = uDatas[0].Max,
                                Range = string.Format(uDatas[0].RangeViewTemplate, uDatas[0].MinView, uDatas[0].MaxView),
                                IsO2N2Co2 = true,
                                NotEnoughData = true
                            });
                        }

                        // Top side: standards from 0.02125, ordered so the first is the lowest and
                        // serves as reference peak.
                        var peaksMore = peaksByName.Where(p => p.ConcStandard.Value >= 0.02125).OrderBy(p => p.ConcStandard.Value);
                        if (peaksMore.Count() > 0)
                        {
                            // Here the level count only decides the MsgCalibrationLevels warning;
                            // the top equation is fitted through the origin either way, because
                            // false is passed as isNeedB.
                            var isNeedB = peaksByLevels.Count(c => c.Key >= 0.02125) >= 2;
                            if (!isNeedB)
                            {
                                foreach (var v in peaksByName)
                                    v.AddExtra(MsgCalibrationLevels, group.Key);
                            }
                            // The second V row, the top range, is attached when present; with a
                            // single row the equation keeps NaN limits.
                            var peakMore = peaksMore.FirstOrDefault();
                            Gost31371_1_2020_1UncertaintyData[] data2 = uDatas.Count() > 1
                                ? new Gost31371_1_2020_1UncertaintyData[] { uDatas[1] }
                                : new Gost31371_1_2020_1UncertaintyData[0];
                            calibratedCalibrations.AddRange(GetCalibrationEquationsMethodV(peaksMore, peakMore, true, false,
                                data2));
                        }
                        else if (uDatas.Count() > 1)
                        {
                            // No peak on the top side: a placeholder for the top range, ignored in
                            // concentration calculation like the low one.
                            calibratedCalibrations.Add(new Gost31371CalibrationMethodV
                            {
                                Name = group.Key,
                                Factorb = double.NaN, 
                                FactorB = double.NaN,
                                IsAcceptability = false, 
                                ConcStandard = double.NaN,
                                Min = uDatas[1].Min, 
                                Max = uDatas[1].Max,
                                Range = string.Format(uDatas[1].RangeViewTemplate, uDatas[1].MinView, uDatas[1].MaxView),
                                IsO2N2Co2 = true,
                                NotEnoughData = true
                            });
                        }
                    }

                    continue;
                }
                // Among ordinary components only "метан" gets an intercept.
                bool isNeedFormulaB = CombineBase.IsRefSynonim(data, Id, peak.Name, "метан");
                calibratedCalibrations.AddRange(GetCalibrationEquationsMethodV(peaksByName, peak, false, isNeedFormulaB, uDatas));
            }

            return calibratedCalibrations;
        }

        /// <summary>
        /// Least-squares fit of area against x = standard times volume, summing only peaks named
        /// like the reference that are not rejected and have a positive standard. With isNeedB the
        /// slope is Σ A (x - x̄) / Σ (x - x̄)² and the intercept Ā - b x̄; without it the line
        /// passes through the origin with slope Σ A x / Σ x². Each peak is then back-calculated and
        /// tested against 2 * CalcSigma, and the results are written to the reference peak's extras
        /// and returned as an equation without range.
        /// </summary>
        private static Gost31371CalibrationMethodV CalcCalibrationFactorMethodV(PeakWrapper peak, IEnumerable<PeakWrapper> peaks, bool isNeedB)
        {
            var peaksByName = peaks.Where(p => p.Area > 0);
            if (peaksByName.Count() < 1)
                return null;

            // x̄ is the product of the average volume and the average standard; with equal volumes
            // it equals the mean of x.
            var vConcAvg = peaksByName.Average(p => p.Volume) * peaksByName.Average(p => p.ConcStandard.Value);
            var areaAvg = peaksByName.Average(p => p.Area);

            double sum1 = 0;
            double sum2 = 0;
            // The sums skip peaks of other names, rejected peaks and peaks without a positive
            // standard, while the averages above and the checks below take every positive-area
            // peak passed in.
            foreach (var p in peaksByName)
            {
                if (p.Name != peak.Name || p.IsReject)
                    continue;
                if(!(p.ConcStandard.Value > 0))
                    continue;

                var v = p.Volume;

                if (isNeedB)
                {
                    sum1 += p.Area * (p.ConcStandard.Value * v - vConcAvg);
                    sum2 += Math.Pow(p.ConcStandard.Value * v - vConcAvg, 2);
                }
                else
                {
                    sum1 += p.Area * p.ConcStandard.Value * v;
                    sum2 += Math.Pow(p.ConcStandard.Value * v, 2);
                }
            }

            // A zero sum of squares, such as no summed peak or all x equal to x̄ when fitting an
            // intercept, leaves the slope NaN.
            double calibrationFactor = sum2.IsZero() ? double.NaN : sum1 / sum2;

            // Example through the origin: points (x = 1, A = 100) and (x = 2, A = 210) give 520 /
            // 5 = 104. With an intercept at volume 1, x̄ = 1.5 and Ā = 155, so b = 55 / 0.5 = 110
            // and B = 155 - 165 = -10, which reproduces both points.
            double calibrationFactorB = isNeedB ? areaAvg - calibrationFactor * vConcAvg : 0;

            double rangeInfo = double.NaN, rangeNorm = double.NaN;
            bool acceptability = true;
            // Every positive-area peak is back-calculated, and a single deviation above its norm
            // fails the equation; peaks whose standard gets a zero sigma are not tested.
            foreach (var p in peaksByName)
            {
                double v = p.Volume;
                double conc = ((p.Area - calibrationFactorB) / (calibrationFactor * v));

                // Percent deviation of the back-calculated concentration; rangeInfo and rangeNorm
                // keep the values of the last peak visited, and those are what gets stored.
                rangeInfo = 100 * Math.Abs(p.ConcStandard.Value - conc) / p.ConcStandard.Value;
                double figSigma = CalcSigma(p.ConcStandard.Value);
                if (figSigma.IsZero())
                    continue;
                rangeNorm = 2 * figSigma;
                if (rangeInfo > rangeNorm)
                    acceptability = false;
            }

            // For method V, Id + CalibrationFactor holds the slope of the line rather than the
            // single-point factor written for methods A and B.
            peak.Extras.AddOrSet(new Extra
            {
                Key = Id + CalibrationFactor,
                Value = calibrationFactor
            });
            peak.Extras.AddOrSet(new Extra
            {
                Key = Id + CalibrationFactor + "B",
                Value = calibrationFactorB
            });
            peak.Extras.AddOrSet(new Extra
            {
                Key = Id + Range,
                Value = rangeInfo
            });
            peak.Extras.AddOrSet(new Extra
            {
                Key = Id + RangeNorm,
                Value = rangeNorm
            });
            peak.Extras.AddOrSet(new Extra
            {
                Key = Id + Acceptability,
                Value = acceptability
            });

            // Min, Max and Range stay empty until GetCalibrationEquationsMethodV attaches a table
            // row.
            return new Gost31371CalibrationMethodV
            {
                Name = peak.Name,
                Factorb = calibrationFactor,
                FactorB = calibrationFactorB,
                IsAcceptability = acceptability,
                ConcStandard = peak.ConcStandard,
                Min = double.NaN,
                Max = double.NaN,
                Range = "",
                NotEnoughData = false
            };
        }

        /// <summary>
        /// Converts areas of method V peaks into concentrations with conc = (area - B) / (b *
        /// volume), choosing for each peak the equation of its calibration component and, where
        /// that component has a low and a top equation, the one whose range fits. Peaks without
        /// area report their standard or 0, and peaks with no usable equation keep their previous
        /// Conc.
        /// </summary>
        public static void CalcConcentrationMethodV(CombineData data, bool isMethaneByDifference, string mainPeakName, List<PeakWrapper> allPeaks, List<Gost31371CalibrationMethodV> calibrationsMethodV, bool isControl = false, Dictionary<string, string> analysedToCalibration = null)
        {
            // Peaks without a method key read as A and are skipped here.
            var peaks = allPeaks.Where(p => p.Extras.GetExtraValue(Id + Method, Gost31371Method.A) == Gost31371Method.V);
            if (peaks.Count() < 1)
                return;

            var peaksByName = peaks.GroupBy(p => p.Name);
            foreach (var group in peaksByName)
            {
                if (isMethaneByDifference && CombineBase.IsRefSynonim(data, Id, group.Key, mainPeakName))
                    continue;
                if(group.Count() < 1)
                    continue;

                var peakFirst = group.FirstOrDefault();
                if(peakFirst == null)
                    continue;
                // TryGetValue overwrites calibrationName even when it fails, so the fallback below
                // supplies the name in that case.
                string calibrationName = group.Key;
                bool existCalibrationName = analysedToCalibration != null &&
                    analysedToCalibration.TryGetValue(peakFirst.Name, out calibrationName);

                // Order of choice: the AnalysedToCalibration entry for the first peak's name, then
                // its Standard, then its own name.
                calibrationName = existCalibrationName
                    ? calibrationName
                    : string.IsNullOrEmpty(peakFirst.Standard)
                        ? peakFirst.Name
                        : peakFirst.Standard;
                // Placeholders with NotEnoughData are excluded, so a component may be left with
                // one equation or none.
                var calibrations =calibrationsMethodV.Where(p => CombineBase.IsRefSynonim(data, Id, p.Name, calibrationName) && !p.NotEnoughData).ToArray();
                // Control peaks may use their group's equations when their own name finds none.
                if (isControl && calibrations.Length < 1)
                    calibrations = calibrationsMethodV.Where(p => p.Name == peakFirst.Group && !p.NotEnoughData).ToArray();

                foreach (var peak in group)
                {
                    // A fake standard counts as unknown, so the range choice below falls back to
                    // back-calculation.
                    double concStandard = CombineHelper.IsExtraExist(peak.Extras, "CommonFakeConcStandard") ? 0 : peak.ConcStandard.Value;
                    // With no area nothing can be computed: a positive standard is reported,
                    // otherwise a zero value with zero uncertainty.
                    if (peak.Area <= 0)
                    {
                        peak.Conc = !(concStandard > 0) ? new DeltaValue { Value = 0, Delta = 0 } : peak.ConcStandard;
                        continue;
                    }

                    if(calibrations.Length < 1)
                        continue;
                    var v = peak.Volume;
                    var calibration = calibrations[0];
                    // Only the first two equations are considered, in the order
                    // GetCalibratedPeaksMethodV added them, low before top.
                    if (calibrations.Length > 1)
                    {
                        // A known standard picks the equation whose [Min, Max] holds it; if none
                        // does, calibration is null and the peak keeps its Conc.
                        if (concStandard > 0)
                            calibration = calibrations.FirstOrDefault(c => c.Min <= concStandard && concStandard <= c.Max);
                        else
                        {
                            // Unknown standard: both equations are applied and each result is
                            // checked against its own range, the top range excluding its Min.
                            double concRecalc1 = (peak.Area - calibrations[0].FactorB) / (calibrations[0].Factorb * v);
                            bool isAccept1 = calibrations[0].Min <= concRecalc1 && concRecalc1 <= calibrations[0].Max;
                            double concRecalc2 = (peak.Area - calibrations[1].FactorB) / (calibrations[1].Factorb * v);
                            bool isAccept2 = calibrations[1].Min < concRecalc2 && concRecalc2 <= calibrations[1].Max;
                            // Only the top result in range selects the top equation; both in range
                            // or both out selects whichever gives the smaller result; otherwise
                            // the low one stays. Example: low gives 0.028 (above 0.025) and top
                            // gives 0.030 (in range), so top is used.
                            if (!isAccept1 && isAccept2)
                                calibration = calibrations[1];
                            if(isAccept1 == isAccept2 && concRecalc2 < concRecalc1)
                                calibration = calibrations[1];
                        }
                    }

                    if(calibration == null)
                        continue;

                    // Factorb is the slope and FactorB the intercept, which is 0 for lines through
                    // the origin.
                    peak.Conc.Value = (peak.Area - calibration.FactorB) / (calibration.Factorb * v);
                }
            }
        }

        /// <summary>
        /// With methane by difference, sets the main peak of each chromatogram to 100 minus the sum
        /// of the other peaks' positive concentrations, negative values counting as 0; the other
        /// concentrations must be final before this call. Example: others at 3.2, 1.1 and 0.7 leave
        /// 95.0. If several peaks match the main name in one chromatogram, the last one visited
        /// receives the value.
        /// </summary>
        public static void CalcMethaneByDifferenceIndividualConc(CombineData data, List<PeakWrapper> allPeaks, bool isMethaneByDifference, string mainPeakName)
        {
            if (!isMethaneByDifference)
                return;

            // Grouping by chromatogram keeps each run's balance separate.
            var peaksByChrom = allPeaks.GroupBy(p => p.ChromId);
            foreach (var chrom in peaksByChrom)
            {
                double sum = 0;
                PeakWrapper peakMethane = null;
                foreach (var peak in chrom)
                {
                    if(CombineBase.IsRefSynonim(data, Id, mainPeakName, peak.Name))
                        peakMethane = peak;
                    else
                        sum += peak.Conc.Value > 0 ? peak.Conc.Value : 0;
                }

                if(peakMethane != null)
                    peakMethane.Conc.Value = 100 - sum;
            }
        }

        /// <summary>
        /// Normalises each chromatogram to 100: peaks identified as Normalization1 keep their
        /// concentration and the others are scaled by (100 - their sum) / (sum of the rest).
        /// Example: Normalization1 peaks totalling 2 and the rest totalling 97 scale each of the
        /// rest by 98 / 97. Unlike the by-difference balance, negative values enter the sums, and a
        /// rest summing to 0 gives a non-finite factor.
        /// </summary>
        public static void CalcMethaneByAnalysisIndividualConc(List<PeakWrapper> allPeaks)
        {
            var peaksByChrom = allPeaks.GroupBy(p => p.ChromId);
            foreach (var chrom in peaksByChrom)
            {
                double sum = 0;
                double sum2 = 0;
                foreach (var peak in chrom)
                {
                    if(peak.Identification == PeakIdentification.Normalization1)
                        sum2 += peak.Conc.Value;
                    else
                        sum += peak.Conc.Value;
                }

                var calcFactor = (100 - sum2)/sum;
                foreach (var peak in chrom)
                {
                    if(peak.Identification == PeakIdentification.Normalization1)
                        continue;
                    peak.Conc.Value = calcFactor * peak.Conc.Value;
                }
            }
        }

        /// <summary>
        /// Replaces Conc2 of every peak with the per-name average of Conc and of its uncertainty,
        /// dividing by the number of distinct chromatograms rather than by the number of peaks, so
        /// a component missing from a chromatogram counts as 0 there. Example: three chromatograms
        /// with этан at 1.0 and 1.2 in two of them give 2.2 / 3, about 0.7333.
        /// </summary>
        public static void CalcConc2(IEnumerable<PeakWrapper> allPeaks)
        {
            if (allPeaks.Count() < 1)
                return;
            // Only chromatogram ids present among the given peaks are counted.
            int countChrom = allPeaks.Select(p => p.ChromId).Distinct().Count();
            if (countChrom == 0)
                return;

            var peaksByName = allPeaks.GroupBy(p => p.Name);
            foreach (var peaks in peaksByName)
            {
                double concAvg = peaks.Sum(p => p.Conc.Value)/countChrom;
                var deltaAvg = peaks.Sum(p => p.Conc.Delta)/countChrom;
                foreach (var peak in peaks)
                {
                    peak.Conc2 = new DeltaValue
                        { Value = concAvg, Delta = deltaAvg };
                }
            }
        }

        /// <summary>
        /// Fills Conc2.Delta of each analysed or control peak: the main peak by difference only
        /// gets the MainComponent flag, Normalization1 peaks get a weighted average of their
        /// individual results, and the others get the table uncertainty at their averaged
        /// Conc2.Value with the settings and Annex A as fallbacks. Fewer than five analysis and
        /// calibration chromatograms adds MsgAnalysesLess5 to peaks outside the tables; count is
        /// passed on as n for the Annex A spread.
        /// </summary>
        public static void CalcUncertainty(CombineData data, Gost31371DataProvider provider31371, bool isControlPeaks, double count)
        {
            List<PeakWrapper> actualPeaks = isControlPeaks ? provider31371.AllControlPeaks : provider31371.AllPeaks;
            if (actualPeaks.Count < 1)
                return;
            bool isSumByGroups = DataPreparation.IsSumByGroups;
            // Only analysis and calibration chromatograms count toward the five-run check.
            var chromatograms = data.Package.AllChromatograms.Where(c => c.Purpose == ChromatogramPurpose.Analysis || c.Purpose == ChromatogramPurpose.Calibration).ToArray();
            bool count5less = chromatograms.Length < 5;
            string mainPeakName = provider31371.MainPeakName;
            foreach (var peak in actualPeaks)
            {
                // The main component by difference has no uncertainty of its own; it is only
                // flagged.
                if (provider31371.IsMethaneByDifference && CombineBase.IsRefSynonim(data, Id, mainPeakName, peak.Name))
                {
                    CombineHelper.AddOrSet(peak.Extras, MainComponent, true);
                }
                else if (peak.Identification == PeakIdentification.Normalization1)
                {
                    // Called with NaN only so that OutOfTable1 is set when no row exists; the
                    // value and uncertainty come from the weighted average below.
                    GetPeakUncertaintyData(data, peak, double.NaN, false);
                    peak.Conc2 = CalcConcAndUncertByWeightMethod(provider31371, peak, isControlPeaks);
                }
                else
                {
                    // Conc2.Value must already hold the averaged concentration, as CalcConc2
                    // writes it.
                    var uncert = CalcUncertaintyDetectedPeakInTable1(data, provider31371, actualPeaks, peak, peak.Conc2.Value, isSumByGroups, count);
                    // The warning links the out-of-range fallback to a small number of runs.
                    if (peak.Extras.GetExtraValue(MsgConcOutOfRange, false) && count5less)
                    {
                        peak.AddExtra(MsgAnalysesLess5, peak.Name);
                    }
                    // With no row at all the uncertainty is reported as NaN, whatever the fallback
                    // returned.
                    if (CombineHelper.IsExtraExist(peak.Extras, OutOfTable1))
                    {
                        if (count5less)
                            peak.AddExtra(MsgAnalysesLess5, peak.Name);
                        uncert = double.NaN;
                    }
                    peak.Conc2.Delta = uncert;
                }
            }
        }

        /// <summary>
        /// Returns Uk * conc + Ub for the row chosen by GetPeakUncertaintyData, or NaN when there
        /// is none. With withTolerance and a concentration in the tolerance band, the crossed limit
        /// replaces conc: этан at 15.2 under method A gives 0.04 * 15 + 0.00026 = 0.60026.
        /// </summary>
        public static double CalcPeakUncertainty(CombineData data, PeakWrapper peak, double conc, bool withTolerance)
        {
            if(peak == null)
                return double.NaN;
            UncertaintyData uData = GetPeakUncertaintyData(data, peak, conc, withTolerance);
            if(uData == null)
                return double.NaN;

            // The tolerance and limit flags are those GetPeakUncertaintyData sets in the call
            // above.
            if (withTolerance && peak.Extras.GetExtraValue(Id + InToleranceRange, false))
            {
                if (peak.Extras.GetExtraValue(Id + RangeInfoMin, false))
                    return uData.Uk*uData.Min + uData.Ub;
                if (peak.Extras.GetExtraValue(Id + RangeInfoMax, false))
                    return uData.Uk*uData.Max + uData.Ub;
            }

            return uData.Uk * conc + uData.Ub;
        }

        /// <summary>
        /// Finds the table row for a peak under its method, records range information in its
        /// extras, and returns the row when conc is inside it, or when it is outside but inside the
        /// tolerance limits and withTolerance is set; otherwise null. It also marks OutOfTable1
        /// when no row exists and stores UkRef, UbRef and the range text for any real
        /// concentration. With NaN conc it only performs the row lookup.
        /// </summary>
        private static UncertaintyData GetPeakUncertaintyData(CombineData data, PeakWrapper peak, double conc, bool withTolerance)
        {
            if(peak == null)
                return null;

            UncertaintyData[] uDatas = null;
            Gost31371_7_2020_1ComponentRange[] toleranceDatas = null;
            // The switch leaves both tables null for any other method value, which returns null
            // below.
            var m = peak.Extras.GetExtraValue(Id + Method, Gost31371Method.A);
            switch (m)
            {
                case Gost31371Method.A:
                    uDatas = UncertaintyMethodA;
                    toleranceDatas = ToleranceMethodA;
                    break;
                case Gost31371Method.B:
                    uDatas = UncertaintyMethodB;
                    toleranceDatas = ToleranceMethodB;
                    break;
                case Gost31371Method.V:
                    uDatas = UncertaintyMethodV;
                    toleranceDatas = ToleranceMethodV;
                    break;
            }

            if (uDatas == null || uDatas.Length < 1)
                return null;

            // A component may match several rows, as the split V components do; all of them are
            // kept for the walk below.
            UncertaintyData[] uData = uDatas.Where(u => CombineBase.IsRefSynonim(data, Id, peak.Name, u.Name)).ToArray();
            var toleranceData = toleranceDatas.FirstOrDefault(t => CombineBase.IsRefSynonim(data, Id, peak.Name, t.Name));

            // Under method B a "C6" synonym is always priced with the "C6+" row, and the fallback
            // to method A further down is skipped for it.
            bool isC6MethodB = m == Gost31371Method.B && CombineBase.IsRefSynonim(data, Id, "C6", peak.Name);
            if (isC6MethodB)
            {
                uData = UncertaintyMethodB.Where(u => "C6+" == u.Name).ToArray();
                toleranceData = ToleranceMethodB.FirstOrDefault(t => "C6+" == t.Name);
            }
            // Hydrocarbons with six or more carbons that match no row by name are tried as the
            // гексаны, гептаны or октаны group chosen by GetGroupSynonym from the formula; a
            // missing formula makes the carbon test false.
            if (uData.Length < 1)
            {
                var c6 = peak?.ChemFormula?.AtomCount("C");
                if (c6 >= 6 && (peak?.ChemFormula?.IsHydrocarbon ?? false))
                {
                    string groupName = GetGroupSynonym(peak);
                    if (!string.IsNullOrEmpty(groupName))
                    {
                        uData = uDatas.Where(u => u.Name == groupName).ToArray();
                        toleranceData = toleranceDatas.FirstOrDefault(t => t.Name == groupName);
                    }
                }
            }

            // OutOfTable1 is set before the NaN test, so a call with NaN conc still records it.
            if(uData.Length < 1)
                peak.AddExtra(OutOfTable1, true);

            if(double.IsNaN(conc) || uData.Length < 1)
                return null;

            // UkRef and UbRef come from the first matching row, even when the walk below settles
            // on a later row.
            double Uk = uData.FirstOrDefault().Uk;
            double Ub = uData.FirstOrDefault().Ub;
            UncertaintyData uDataFirst = null;
            string rangeInfo = "";
            bool rangeInfoMin = false, rangeInfoMax = false;
            // Walks rows in table order: below a row's Min it stops with a "&lt;" text, above its
            // Max it records a "&gt;" text and tries the next row, inside it clears the text and
            // stops. Example with the two азот V rows: 0.03 is above the low Max 0.025 and inside
            // the top row, so the top row is used; 20 is above both and ends with "&gt;" and the
            // top Max.
            foreach (var u in uData)
            {
                uDataFirst = u;
                if (conc < u.Min)
                {
                    string round = ReportExt.Round(u.Min, "F3");
                    rangeInfo = "&lt;" + round;
                    rangeInfoMin = true;
                    rangeInfoMax = false;
                    break;
                }
                if (conc > u.Max)
                {
                    string round = ReportExt.Round(u.Max, "F3");
                    rangeInfo = "&gt;" + round;
                    rangeInfoMin = false;
                    rangeInfoMax = true;
                    continue;
                }
                rangeInfo = "";
                rangeInfoMin = false;
                rangeInfoMax = false;
                break;
            }

            // A method B concentration outside its range falls back to method A: between the A Min
            // and the B Min the A row is used and InRangeMethodA is set; below the A Min the text
            // names the A Min; above the B Max it names the B Max. The A row and ToleranceMethodA
            // replace the B ones for the rest of the call. Example: этан at 0.003 is under B Min
            // 0.005 but over A Min 0.001, so U = 0.04 * 0.003 + 0.00026 = 0.00038.
            if (m == Gost31371Method.B && !string.IsNullOrEmpty(rangeInfo) && !isC6MethodB)
            {
                var uDataA = UncertaintyMethodA.FirstOrDefault(u => CombineBase.IsRefSynonim(data, Id, peak.Name, u.Name));
                var uDataB = UncertaintyMethodB.FirstOrDefault(u => CombineBase.IsRefSynonim(data, Id, peak.Name, u.Name));
                uDataFirst = uDataA;
                toleranceData = ToleranceMethodA.FirstOrDefault(t => CombineBase.IsRefSynonim(data, Id, peak.Name, t.Name));
                if (conc >= uDataA?.Min && conc < uDataB?.Min)
                {
                    rangeInfo = "";
                    CombineHelper.AddOrSet(peak.Extras, Id + InRangeMethodA, true);
                    Uk = uDataFirst.Uk;
                    Ub = uDataFirst.Ub;
                    rangeInfoMin = false;
                    rangeInfoMax = false;
                }
                if (conc < uDataA?.Min)
                {
                    rangeInfo = "&lt;" + (uDataA != null ? ReportExt.Round(uDataA.Min, "F3") : null);
                    rangeInfoMin = true;
                    rangeInfoMax = false;
                }
                if (conc > uDataB?.Max)
                {
                    rangeInfo = "&gt;" + (uDataB != null ? ReportExt.Round(uDataB.Max, "F3") : null);
                    rangeInfoMin = false;
                    rangeInfoMax = true;
                }
            }

            // Stored even when null is returned, which lets GetCalibratedPeaksMethodAorB compute a
            // reference norm outside the range.
            peak.Extras.AddOrSet(new Extra {Key = UkRef, Value = Uk});
            peak.Extras.AddOrSet(new Extra { Key = UbRef, Value = Ub });
            CombineHelper.AddOrSet(peak.Extras, Id + RangeInfo, rangeInfo);
            if(rangeInfoMin)
                CombineHelper.AddOrSet(peak.Extras, Id + RangeInfoMin, true);
            if(rangeInfoMax)
                CombineHelper.AddOrSet(peak.Extras, Id + RangeInfoMax, true);
            if(string.IsNullOrEmpty(rangeInfo))
                return uDataFirst;
            // Outside the range the row is still returned when the tolerance limits hold the
            // concentration and withTolerance is set; CalcPeakUncertainty then evaluates at the
            // crossed limit.
            if (withTolerance && toleranceData != null && conc >= toleranceData.Min && conc <= toleranceData.Max)
            {
                CombineHelper.AddOrSet(peak.Extras, Id + InToleranceRange, true);
                return uDataFirst;
            }

            return null;
        }

        /// <summary>
        /// Uncertainty of an analysed peak at conc: first the table value without tolerance; if
        /// that is NaN for a peak that has a row, the value chosen by UncertOutOfRange, marked
        /// MsgConcOutOfRange + 2; if that is NaN too, the Annex A formula, marked
        /// MsgConcOutOfRange. A peak without any row returns NaN at once.
        /// </summary>
        public static double CalcUncertaintyDetectedPeakInTable1(CombineData data, Gost31371DataProvider provider31371, IEnumerable<PeakWrapper> allPeaks, PeakWrapper peak, double conc, bool isSumByGroups, double count)
        {
            // No tolerance here, so an analysed value just outside its range goes to the fallbacks
            // instead of being clamped.
            double uncert = CalcPeakUncertainty(data, peak, conc, false);
            if (!double.IsNaN(uncert) || CombineHelper.IsExtraExist(peak.Extras, OutOfTable1))
                return uncert;
            uncert = CalcPeakUncertaintyBySettings(data, peak, conc);
            if (!double.IsNaN(uncert))
            {
                peak.AddExtra(MsgConcOutOfRange + 2, true);
                return uncert;
            }
            
            peak.AddExtra(MsgConcOutOfRange, true);

            uncert = CalcPeakUncertaintyByAppA(allPeaks, provider31371.AnalysedPeakIndividualParameters.IndividualParametersInGroups, isSumByGroups, peak.Name,
                conc, count);
            return uncert;
        }

        /// <summary>
        /// Annex A estimate for a concentration outside the tables: twice the square root of the
        /// spread of the individual results around conc2 plus a term from the relative uncertainty
        /// of the standard. Example: count 3 with results 1.0, 1.1 and 0.9 around 1.0 gives s =
        /// 0.02 / 2 = 0.01; with a standard of 2.0 ± 0.02 the second term is 0.005² * 0.01² / 3,
        /// about 8.3e-10, so the result is about 2 * 0.1 = 0.2.
        /// </summary>
        public static double CalcPeakUncertaintyByAppA(IEnumerable<PeakWrapper> allPeaks, List<Gost31371IndividualParametersInGroup> groupsParameters, bool isSumByGroups, string name, double conc2, double count)
        {
            IEnumerable<PeakWrapper> groups = allPeaks.Where(p => p.Name == name);
            var group = groups.FirstOrDefault();
            if (!groups.Any() || group == null)
                return double.NaN;
            
            // NaN individual results count as 0.
            double concDiff2Sum = groups.Sum(p => Math.Pow((double.IsNaN(p.Conc.Value) ? 0 : p.Conc.Value) - conc2, 2));
            int peakCount = groups.Count();
            // Runs in which the component was not found count as a zero result, each adding conc2²
            // to the sum.
            if (peakCount < count) 
                concDiff2Sum += (count - peakCount) * Math.Pow(conc2, 2);
            double n1 = count - 1;
            // s is the variance with n - 1 in the divisor; when count is at most 1 it is 0 and
            // only the standard term remains.
            double s = n1 > 0 ? concDiff2Sum / n1 : 0;

            var st = Gost31371IndividualParametersInGroup.GetIndividualOrGroupStandard(groupsParameters, isSumByGroups, name, conc2);
            // Relative uncertainty of the standard, 0 when its value lies within 1e-15 of zero.
            var ust = NumericExtension.IsZero(st.Value, 1E-15) ? 0 : st.Delta / st.Value;

            return 2 * Math.Sqrt(s + (Math.Pow(0.5 * ust, 2) + Math.Pow(0, 2)) *
                                       Math.Pow(conc2 / 100, 2) / 3);
        }

        /// <summary>
        /// Uncertainty outside the table ranges as chosen by UncertOutOfRange: "AnnexA" gives NaN,
        /// "Approximation" applies the first row's formula at conc2 itself, and "ClosestLimit"
        /// clamps conc2 into the row ranges. Under methods B and V a conc2 below 0.005 is priced
        /// with the method A table.
        /// </summary>
        private static double CalcPeakUncertaintyBySettings(CombineData data, PeakWrapper peak, double conc2)
        {
            if (UncertOutOfRange == UncertOutOfRangeAnnexA)
                return double.NaN;

            UncertaintyData[] uDatas = null;
            var m = peak.Extras.GetExtraValue(Id + Method, Gost31371Method.A);
            switch (m)
            {
                case Gost31371Method.A:
                    uDatas = UncertaintyMethodA;
                    break;
                case Gost31371Method.B:
                    uDatas = conc2 < 0.005 ? UncertaintyMethodA : UncertaintyMethodB;
                    break;
                case Gost31371Method.V:
                    uDatas = conc2 < 0.005 ? UncertaintyMethodA : UncertaintyMethodV;
                    break;
            }

            if (uDatas == null)
                return double.NaN;

            var uData = uDatas.Where(u => CombineBase.IsRefSynonim(data, Id, peak.Name, u.Name)).ToArray();
            // As in GetPeakUncertaintyData, the formula group is tried when no row matches by
            // name.
            if (uData.Length < 1)
            {
                string groupName = GetGroupSynonym(peak);
                if(!string.IsNullOrEmpty(groupName))
                    uData = uDatas.Where(u => u.Name == groupName).ToArray();
            }
            if (uData.Length < 1)
                return double.NaN;
            
            double Uk = double.NaN, 
                   Ub = double.NaN, 
                   concx = double.NaN;
            if (UncertOutOfRange == UncertOutOfRangeApproximation)
            {
                Uk = uData[0].Uk;
                Ub = uData[0].Ub;
                concx = conc2;
            }

            // The tests run in order and later ones overwrite earlier ones: at or above the first
            // Max the last row at its own Max, inside the first or second row that row at conc2,
            // below the first Min the first row at its Min. Example: этан under method A at 20
            // gives 0.04 * 15 + 0.00026 = 0.60026; азот under method V at 20 gives the top row at
            // 15, 0.04 * 15 + 0.0025 = 0.6025.
            if (UncertOutOfRange == UncertOutOfRangeClosestLimit)
            {
                if (conc2 >= uData[0].Max)
                {
                    int first = uData.Length - 1;
                    Uk = uData[first].Uk;
                    Ub = uData[first].Ub;
                    concx = uData[first].Max;
                }
                if (conc2 >= uData[0].Min && conc2 < uData[0].Max)
                {
                    Uk = uData[0].Uk;
                    Ub = uData[0].Ub;
                    concx = conc2;
                }
                if (uData.Length > 1 && conc2 >= uData[1].Min && conc2 < uData[1].Max)
                {
                    Uk = uData[1].Uk;
                    Ub = uData[1].Ub;
                    concx = conc2;
                }
                if (conc2 < uData[0].Min)
                {
                    Uk = uData[0].Uk;
                    Ub = uData[0].Ub;
                    concx = uData[0].Min;
                }
            }
            
            // Stays NaN when UncertOutOfRange names neither mode, because Uk and concx keep their
            // NaN start.
            return Uk * concx + Ub;
        }

        /// <summary>
        /// Combines the individual results of a component across its peaks: when no uncertainty is
        /// zero or NaN, an inverse-variance weighted mean with uncertainty sqrt(n / Σ 1/u²);
        /// otherwise the plain mean with uncertainty 0. Example: 1.0 ± 0.1 and 1.2 ± 0.2 give
        /// weights 100 and 25, mean 130 / 125 = 1.04 and uncertainty sqrt(2 / 125), about 0.126.
        /// </summary>
        private static DeltaValue CalcConcAndUncertByWeightMethod(Gost31371DataProvider provider31371, PeakWrapper peak, bool isControlPeaks)
        {
            List<PeakWrapper> allPeaks = isControlPeaks ? provider31371.AllControlPeaks : provider31371.AllPeaks;
            var byName = allPeaks.Where(p => p.Name == peak.Name);
            bool zeroNaN = byName.Any(p => p.Conc.Delta.IsZero() || double.IsNaN(p.Conc.Delta));
            if (zeroNaN)
            {
                double avg = byName.Average(p => p.Conc.Value);
                return new DeltaValue { Value = avg, Delta =  0};
            }

            double sumFirst = 0;
            double sumSecond = 0;
            foreach (var p in byName)
            {
                sumFirst += (p.Conc.Value / Math.Pow(p.Conc.Delta, 2));
                sumSecond += (1 / Math.Pow(p.Conc.Delta, 2));
            }

            double avgVal = sumFirst / sumSecond;
            double avgDelta = Math.Sqrt(byName.Count() / sumSecond);
            return new DeltaValue { Value = avgVal, Delta = avgDelta };
        }

        /// <summary>
        /// Maps a hydrocarbon formula to a group row name: C6H14, C7H16 and C8H18 give "гексаны",
        /// "гептаны" and "октаны"; any other formula, a non-hydrocarbon or a missing formula gives
        /// an empty string, which callers treat as no group.
        /// </summary>
        public static string GetGroupSynonym(PeakWrapper peak)
        {
            if (peak.ChemFormula == null || !peak.ChemFormula.IsHydrocarbon)
                return "";

            int c = peak.ChemFormula.AtomCount("C");
            int h = peak.ChemFormula.AtomCount("H");

            if (c == 6 && h == 14)
                return "гексаны";
            if (c == 7 && h == 16)
                return "гептаны";
            if (c == 8 && h == 18)
                return "октаны";

            return "";
        }

        /// <summary>
        /// Piecewise limit used by the accuracy tests, doubled where it is called. It returns 0
        /// below 0.0035, from 15 up to 40 and above 99.495, and callers read 0 as no norm.
        /// Examples: 0.008 gives 20 - 8 = 12, 0.05 gives 10 - 2 = 8, 5 gives 3 - 0.6 = 2.4, 90
        /// gives 0.68 - 0.567 = 0.113.
        /// </summary>
        public static double CalcSigma(double concStandard)
        {
            if (concStandard >= 0.0035 && concStandard < 0.005)
                return 15;
            if (concStandard >= 0.005 && concStandard <= 0.01)
                return 20 - 1000*concStandard;
            if (concStandard > 0.01 && concStandard <= 0.1)
                return 10 - 40*concStandard;
            if (concStandard > 0.1 && concStandard <= 1)
                return 6 - 3*concStandard;
            if (concStandard > 1 && concStandard <= 15)
                return 3 - 0.12*concStandard;
            if (concStandard > 40 && concStandard <= 99)
                return 0.68 - 0.0063*concStandard;
            if (concStandard > 99 && concStandard <= 99.495)
                return 0.0563;
            return 0;
        }

        /// <summary>
        /// Norm for a peak's standard concentration. Components with an UncertaintyStandard row, by
        /// name or formula group, use Uk * c + Ub inside the row range. Otherwise "метан" takes the
        /// largest of several linear norms, and hexane and "C6+" use formulas chosen by the peak's
        /// method, method V deciding by the peak's Group rather than its name. NaN means no norm
        /// applies; dangerousRange marks the method V "C6+" band above 1.
        /// </summary>
        public static double GetStandardAcceptabilityNorm(CombineData data, PeakWrapper peak, out bool dangerousRange)
        {
            dangerousRange = false;
            double concStandard = peak.ConcStandard.Value;
            var uDatas = UncertaintyStandard.Where(u => CombineBase.IsRefSynonim(data, Id, peak.Name, u.Name));
            if (uDatas.Count() < 1)
            {
                string groupName = GetGroupSynonym(peak);
                if (!string.IsNullOrEmpty(groupName))
                    uDatas = UncertaintyStandard.Where(u => u.Name == groupName);
            }
            if (uDatas.Count() > 0)
            {
                // Only the first row whose range holds the standard counts; outside all of them
                // the result is NaN.
                var uData = uDatas.FirstOrDefault(u => concStandard >= u.Min && concStandard <= u.Max);
                return uData != null ? uData.Uk*concStandard + uData.Ub : double.NaN;
            }

            if (CombineBase.IsRefSynonim(data, Id, "метан", peak.Name))
            {
                var norms = new List<double>();
                // Example at 90: 0.116 and 0.102 from this band and 0.126 from the 70–97 band, so
                // the norm is 0.126. At 98: 0.1064, 0.0276 and 0.1 give 0.1064.
                if (concStandard >= 39.2 && concStandard <= 100)
                {
                    norms.Add(-0.0012*concStandard + 0.224);
                    norms.Add(-0.0093*concStandard + 0.939);
                }
                if (concStandard >= 39.2 && concStandard <= 70)
                    norms.Add(-0.008 * concStandard + 0.76);
                else if (concStandard > 70 && concStandard <= 97)
                    norms.Add(-0.0037 * concStandard + 0.459);
                else if (concStandard > 97 && concStandard <= 100) 
                    norms.Add(0.1);

                return norms.Count() > 0 ? norms.Max() : double.NaN;
            }
            // Hexanes reach this point because UncertaintyStandard has no гексаны row; "C6+" is
            // tested first, so a "C6+" peak is never treated as hexane.
            bool isC6Plus = CombineBase.IsRefSynonim(data, Id, "C6+", peak.Name);
            bool isC6 = !isC6Plus && (CombineBase.IsRefSynonim(data, Id, "н-гексан", peak.Name) || GetGroupSynonym(peak) == "гексаны");
            var methodUsed = peak.Extras.GetExtraValue(Id + Method, Gost31371Method.A);

            // Method A has a norm only for hexane between 0.0007 and 1.07.
            if (methodUsed == Gost31371Method.A)
            {
                return isC6 && 0.0007 <= concStandard && concStandard <= 1.07 ? 0.03 * concStandard + 0.00008 : double.NaN;
            }
            if (methodUsed == Gost31371Method.B)
            {
                if (isC6)
                    return 0.0007 <= concStandard && concStandard <= 1.07
                        ? 0.03*concStandard + 0.00008
                        : double.NaN;
                return isC6Plus && 0.005 <= concStandard && concStandard <= 1.5
                    ? 0.05*concStandard + 0.0005
                    : double.NaN;
            }
            // Method V decides by the peak's Group, so peaks belonging to a "C6+" or "н-гексан"
            // group take that group's norm.
            bool isC6PlusMethodV = CombineBase.IsRefSynonim(data, Id, "C6+", peak.Group);
            bool isC6MethodV = !isC6PlusMethodV && CombineBase.IsRefSynonim(data, Id, "н-гексан", peak.Group);
            if (isC6MethodV)
                return 0.0007 <= concStandard && concStandard <= 1.07 ? 0.03 * concStandard + 0.00008 : double.NaN;
            if (!isC6PlusMethodV)
                return double.NaN;
            if (concStandard < 0.0007)
                return double.NaN;
            if (0.0007 <= concStandard && concStandard <= 1)
                return 0.03*concStandard + 0.00008;
            // Above 1 and up to 1.575 the norm drops its absolute term and dangerousRange is
            // raised: at 1.2 it is 0.036.
            if (1 < concStandard && concStandard <= 1.575)
            {
                dangerousRange = true;
                return 0.03*concStandard;
            }
            return double.NaN;
        }

    }
}
