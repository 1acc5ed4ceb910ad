/*
 * Loads the settings of a distillation calculation. The constructor lets DistillationConfigBase
 * load the calculation's settings, then reads the normalization detector id from the parameters.
 * If that parameter is absent it falls back to a resource default. DefaultParameters builds the
 * ordered parameter list for new settings, mostly from shared DistillationDefaultParameters
 * factories plus a local report-section selector. The detector key "DistillationNormDetector" must
 * be spelled the same in the constructor and in DefaultParameters, or a stored choice is not found
 * and the default is used instead.
 */
using System;
using System.Collections.Generic;
using Rennodex.Analytic31.Combine.Base;
using Rennodex.Analytic31.Combine.Properties;

namespace Rennodex.Analytic31.Combine.Calculations
{
    /// <summary>
    /// Adds only the normalization detector id to what DistillationConfigBase already exposes.
    /// </summary>
    public class Astm7213Config : DistillationConfigBase
    {
        /// <summary>
        /// Name or id of the channel used for normalization. It is set once in the constructor and
        /// cannot change afterwards.
        /// </summary>
        public string NormDetectorId { get; }

        /// <summary>
        /// The base constructor runs first and fills CalculationSettings, which the body then
        /// reads.
        /// </summary>
        public Astm7213Config(CombineSettings combineSettings, string id, string calcName) : base(combineSettings, id, calcName)
        {
            // GetValueOrDefault falls back to Resources.DistillationNormDetectorDefault, so the
            // property gets a value from the resources even in settings saved without this key.
            NormDetectorId = CalculationSettings.Parameters.GetValueOrDefault<string>("DistillationNormDetector", Resources.DistillationNormDetectorDefault);
        }

        /// <summary>
        /// Builds a new array on each call. Entries keep the order written here, and the detector
        /// parameter is created under the same key the constructor reads.
        /// </summary>
        internal static IEnumerable<Parameter> DefaultParameters()
        {
            return new[]
            {
                DistillationDefaultParameters.ParamCommonReference(),
                DistillationDefaultParameters.ParamNormalizationDetectorId("DistillationNormDetector"),
                DistillationDefaultParameters.ParamNormPercent(),
                DistillationDefaultParameters.ParamQfWindowBegin(),
                DistillationDefaultParameters.ParamQfWindowEnd(),
                DistillationDefaultParameters.ParamQfCoefficient(),
                DistillationDefaultParameters.ParamStandardChromatograms(),
                DistillationDefaultParameters.ParamVolatilityByAstm(),
                DistillationDefaultParameters.ParamVolatilityByTemperature(),
                DistillationDefaultParameters.ParamFlashPointMode(),
                DistillationDefaultParameters.ParamBoilingTemperatureStep(),
                DistillationDefaultParameters.ParamFractionsFromXlsx(),
                DistillationDefaultParameters.ParamDistillationStepOffPercent(),
                DistillationDefaultParameters.ParamTemperatureStep(),
                DistillationDefaultParameters.ParamPointsFromXlsx(),
                DistillationDefaultParameters.ParamCorrelationMode(),
                DistillationDefaultParameters.ParamInterpolationMode(),
                DistillationDefaultParameters.ParamCorrelationStep(),
                DistillationDefaultParameters.ParamComponentFractionSortingMode(),
                DistillationDefaultParameters.ParamCtfFirstFractionBeginTemperature(),
                DistillationDefaultParameters.ParamCtfFirstFractionEndTemperature(),
                DistillationDefaultParameters.ParamGroupIntoCPlus(),
                DistillationDefaultParameters.ParamCPlusGroupStartingFrom(),
                DistillationDefaultParameters.ParamDistillationByComponentBegin(),
                DistillationDefaultParameters.ParamDistillationByComponentEnd(),
                DistillationDefaultParameters.ParamRoundFormat(),
                DistillationDefaultParameters.ParamChartHeight(),
                ParamReportSectionsSelector(),
                DistillationDefaultParameters.ParamCommonNewPdfPage()
            };
        }

        /// <summary>
        /// Builds the section selector. Value starts at CommonReportShowAll, and Values lists the
        /// section keys a report builder can test with IsIncludeSubSection, such as CommonSettings,
        /// DistillationReportSections_StandardControl, CommonRepeatability and
        /// DistillationChartRepeatability. IsLock is true and Action is ShowSectionSelector.
        /// </summary>
        private static Parameter ParamReportSectionsSelector()
        {
            // A new Parameter is created on every call, so each default list gets its own selector
            // object.
            return new Parameter
            {
                Name = "CommonReportSections",
                Value = "CommonReportShowAll",
                Values = new List<string>
                {
                    "CommonSettings",
                    "CommonChromatograms",
                    "DistillationReportSections_StandardControl",
                    "DistillationVolatility",
                    "DistillationFlashPoint",
                    "DistillationChartDistOffPercent2Temperature",
                    "DistillationChartTemperatureFromTime",
                    "DistillationFractionalCompositionByDistillatePercentage",
                    "DistillationFractionalCompositionByDistillationTemperature",
                    "DistillationCustomCompositionFractionsByTemperatureShort",
                    "DistillationCorrelationShortTitle",
                    "DistillationCompositionFractions",
                    "DistillationCustomCompositionFractions",
                    "DistillationCompositionComponentsFractions",
                    "DistillationCompositionGroup",
                    "DistillationCompositionComponents",
                    "DistillationGroupProfiles",
                    "DistillationDistillateByComponent",
                    "CommonRepeatability",
                    "DistillationChartRepeatability",
                    "DistillationPeaks",
                    "DistillationReportSlices"
                },
                Action = ActionId.ShowSectionSelector,
                IsLock = true
            };
        }
    }
}
