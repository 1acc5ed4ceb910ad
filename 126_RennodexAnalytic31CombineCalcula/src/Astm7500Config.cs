/*
 * Holds the configuration that the Astm7500_15 calculation builds on each run. The base
 * DistillationConfigBase reads the calculation's stored settings, and this class adds the
 * normalization detector id, falling back to a resource default when the parameter is missing.
 * DefaultParameters supplies the starting parameter list that Astm7500_15.DefaultSettings wraps in
 * an ObservableCollection. NormPercent, CustomTemperatureFractions and RoundFormat, read in
 * Astm7500_15, come from the base class.
 */
using System;
using System.Collections.Generic;
using Rennodex.Analytic31.Combine.Base;
using Rennodex.Analytic31.Combine.Properties;

namespace Rennodex.Analytic31.Combine.Calculations
{
    /// <summary>
    /// One instance is created per calculation run inside Astm7500_15.CalculationRoutine, and that
    /// routine and its report builder read it.
    /// </summary>
    public class Astm7500Config : DistillationConfigBase
    {
        /// <summary>
        /// Fallback channel for normalization. Astm7500_15 uses it for analysis packages, and for
        /// standard chromatograms when their own channel name is not usable.
        /// </summary>
        public string NormDetectorId { get; }

        /// <summary>
        /// Parameters are available only after the base constructor has run, which is why the
        /// lookup sits in the body.
        /// </summary>
        public Astm7500Config(CombineSettings combineSettings, string id, string calcName) : base(combineSettings, id, calcName)
        {
            // The key must match ParamNormalizationDetectorId("DistillationNormDetector") below;
            // if the key were renamed in only one place, saved values would be ignored and the
            // default used.
            NormDetectorId = CalculationSettings.Parameters.GetValueOrDefault<string>("DistillationNormDetector", Resources.DistillationNormDetectorDefault);
        }

        /// <summary>
        /// Returns a new array each time; Astm7500_15.DefaultSettings copies it into an
        /// ObservableCollection for a fresh CalculationSettings with Version 12.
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
        /// Section picker whose Values are the keys Astm7500_15 checks through IsIncludeSubSection.
        /// CommonReportShowAll is the starting Value, and IsLock is set to true.
        /// </summary>
        private static Parameter ParamReportSectionsSelector()
        {
            // Values must contain a key for a section to be selectable, so adding a new report
            // section needs an entry here as well as the matching check in the report code.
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
