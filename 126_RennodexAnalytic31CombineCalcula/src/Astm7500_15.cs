/*
 * Produces the report section for the Astm7500_15 distillation calculation. GetReportSection
 * stores the calculation name in the static _calcName, then picks analysis chromatograms and
 * standard chromatograms. It hands CalculationRoutine and its arguments to
 * DistillationCommonFunctions.DistillationHandleError. CalculationRoutine computes the standard
 * chromatograms at 100 percent for standard control, then the analysis chromatograms at the
 * configured percentage, adding subsections to the section it receives. ReportOffsRepeatability
 * compares the spread across runs at fixed percent points with limits. CalculationRoutine reads
 * _calcName, so GetReportSection must set it first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Rennodex.Analytic31.Combine.Base;
using Rennodex.Analytic31.Combine.Properties;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;
using Rennodex.ReportHelper;

namespace Rennodex.Analytic31.Combine.Calculations
{
    public class Astm7500_15
    {
        /// <summary>
        /// Identifies the calculation in settings and reference lookups, and becomes the report
        /// section Id.
        /// </summary>
        public const string Id = "Astm7500_15";
        /// <summary>
        /// Written into DefaultSettings, so new settings carry this version number.
        /// </summary>
        public const int Version = 12;

        /// <summary>
        /// Shared by every call. GetReportSection overwrites it on each call, and
        /// CalculationRoutine reads it for component lookup, config and notes.
        /// </summary>
        private static string _calcName;

        /// <summary>
        /// Returns a new active, enabled CalculationSettings whose Parameters are built from
        /// Astm7500Config.DefaultParameters.
        /// </summary>
        public static CalculationSettings DefaultSettings()
        {
            return new CalculationSettings
            {
                Id = Id,
                Version = Version,
                IsActive = true,
                IsEnabled = true,
                Parameters = new ObservableCollection<Parameter>(Astm7500Config.DefaultParameters())
            };
        }

        /// <summary>
        /// Returns an empty section with a "not selected" message when there are neither analysis
        /// nor standard chromatograms. Otherwise the section is filled by CalculationRoutine
        /// through DistillationHandleError, and then recorded errors for this calculation name are
        /// added.
        /// </summary>
        public static ReportSection GetReportSection(CombineData data, CombineSettings settings, string calcName)
        {
            _calcName = calcName;

            var reportSection = new ReportSection
            {
                Id = Id,
                Name = CombineHelper.GetName(_calcName),
                IsNewPdfPage = CombineBase.IsNewPage(settings.Calculations, _calcName),
                SubSections = new List<ReportSubSection>()
            };

            // Analysis chromatograms are those with a non-zero Number whose CalcType.Id is not
            // "SimDisStandard"; the null check lets chromatograms without a type id through. The
            // query is deferred, so each Count() or foreach runs it again.
            var distChromatograms = data.Package.AllChromatograms.Where(ch => ch.Number != 0 && (ch.CalcType.Id == null || ch.CalcType.Id != "SimDisStandard"));
            var hasDistChromatograms = distChromatograms.Count() > 0;
            // Standard chromatograms come from the chromatograms listed under the
            // DistillationStandardChromatograms parameter, not from the filter above.
            var stChromatograms = CombineBase.GetAdditionalChromatograms(settings.Calculations, data, _calcName, "DistillationStandardChromatograms");

            var hasStChromatograms = stChromatograms.Count() > 0;
            if (!hasDistChromatograms && !hasStChromatograms)
            {
                return reportSection.ReturnEmptySection(Resources.NotSelectedChromatograms);
            }

            // The arguments after the routine must stay in this order, because CalculationRoutine
            // casts args[0] to args[4] in exactly this order.
            DistillationCommonFunctions.DistillationHandleError(reportSection, CalculationRoutine,
                data,
                settings,
                distChromatograms,
                stChromatograms,
                reportSection
            );

            CombineHelper.AddErrors2ReportSection(data, _calcName, reportSection, false);
            return reportSection;
        }

        /// <summary>
        /// Argument layout: data, settings, analysis chromatograms, standard chromatograms, and the
        /// section to fill. It returns only the analysis results; standard results go to the report
        /// alone.
        /// </summary>
        private static List<DistillationPackageResult> CalculationRoutine(object[] args)
        {
            var data = (CombineData) args[0];
            var settings = (CombineSettings) args[1];
            var distChromatograms = (IEnumerable<Chromatogram.Model.Chromatogram>) args[2];
            var hasDistChromatograms = distChromatograms.Count() > 0;
            var stChromatograms = (IEnumerable<Chromatogram.Model.Chromatogram>) args[3];
            var reportSection = (ReportSection) args[4];
            // 20 and 25 are passed as given to GetDistillationComponents. Each returned component
            // is then switched to AbsoluteType.AbsDC before the calculator is built from them.
            var distillationComponents = DistillationCommonFunctions.GetDistillationComponents(settings, Id,
                _calcName, 20, 25);
            distillationComponents.ForEach(c => { c.ChangeIsAbsoluteToCheck(AbsoluteType.AbsDC); });

            var config = new Astm7500Config(settings, Id, _calcName);

            // One calculator, built from these components and this config, serves both the
            // standard and the analysis runs below.
            var distillationCalculator = new DistillationBaseCalculator(distillationComponents, config);

            var normChromatograms = new List<DistillationPackageResult>();
            var noPropNormErrors = new List<string>();
            // Normalization errors of the standard chromatograms are kept apart in
            // noPropNormErrors. Later they go only to the standard control subsection and do not
            // stop the analysis results.
            foreach (var ch in stChromatograms)
            {
                var chNumber = ch.Number;
                var normDetectorId = config.NormDetectorId;
                // A Fractions process carrying a non-empty ChannelName extra overrides the
                // configured detector for this chromatogram.
                var process = ch.Processes.FirstOrDefault(p => p.Id == "Rennodex.Chromatogram.Fractions.Id");
                if (process != null)
                {
                    var extra = process.Extras.FirstOrDefault(e => e.Key == "ChannelName");
                    var s = extra?.Value?.ToString() ?? "";
                    if (!string.IsNullOrEmpty(s))
                    {
                        normDetectorId = s;
                    }
                }

                // Lookup order: the chosen name first. If that fails, a chromatogram without a
                // Fractions process takes its first integrable channel. One with the process
                // retries the configured detector, so a ChannelName "X" that the chromatogram
                // lacks falls back to config.NormDetectorId.
                var chanles = CombineBase.FindChannel(ch.Channels, normDetectorId);
                if (chanles == null)
                {
                    if (process == null)
                    {
                        chanles = ch.Channels.FirstOrDefault(x => x.IsIntegrable);
                    }
                    else
                    {
                        chanles = CombineBase.FindChannel(ch.Channels, config.NormDetectorId);
                    }
                }

                var normalisationChannel = chanles;

                // A chromatogram with no usable channel adds a numbered message such as "#3 …" and
                // is left out of standard control.
                if (normalisationChannel == null)
                {
                    var errorMessage =
                        $"#{chNumber} {Resources.DistillationErrorNormalizationChannelNotFoundWithoutName}";
                    noPropNormErrors.Add(errorMessage);
                    continue;
                }

                // Each standard is wrapped in a one-channel package labelled by its number. It is
                // computed with normalization fixed at 100 instead of config.NormPercent, and with
                // the custom-fraction flag off.
                var distillationChannel = new DistillationChannel(normalisationChannel, chNumber, true, true);
                var package = new DistillationPackage($"#{chNumber}", distillationChannel);
                var normChromatogram =
                    distillationCalculator.CalculateDistillation(package, false, 100, false, out var err);

                noPropNormErrors.AddRange(err);
                if (normChromatogram != null)
                {
                    normChromatograms.Add(normChromatogram);
                }
            }

            var results = new List<DistillationPackageResult>();
            var errors = new List<string>();

            foreach (var ch in distChromatograms)
            {
                // Analysis packages always use the configured detector, unlike the standards
                // above. Errors from every chromatogram collect in the shared errors list.
                var package = DistillationCommonFunctions.MakePackage(ch, config.NormDetectorId, out var pkgErr);
                errors.AddRange(pkgErr);
                // Because errors accumulates across the loop, a chromatogram is skipped once any
                // earlier one has recorded an error.
                if (package == null || errors.Count() >= 1)
                {
                    continue;
                }

                // Custom temperature fractions are requested only when the config defines at least
                // one, and normalization uses config.NormPercent.
                var result = distillationCalculator.CalculateDistillation(package,
                    config.CustomTemperatureFractions.Count() > 0,
                    config.NormPercent,
                    false, out var dstErr);

                errors.AddRange(dstErr);
                if (result == null || dstErr.Count() >= 1)
                {
                    continue;
                }

                results.Add(result);
            }

            // The builder reads the section selector from config. IsIncludeSubSection decides each
            // optional block below, using the same keys as ParamReportSectionsSelector.
            var reportBuilder = new DistillationBaseReportBuilder(config);

            if (reportBuilder.IsIncludeSubSection("CommonSettings"))
            {
                reportSection.AddSubSection(CombineHelper.GetCalculationSettingsForReport(settings, _calcName));
            }

            // The chromatogram list is always added, whatever the selector says, and it also shows
            // the collected analysis errors.
            reportSection.AddSubSection(
                reportBuilder.GetAnalysisAndStandardChromatogramsInfo(distChromatograms, stChromatograms, errors));

            // Standard control runs before any early return, so it appears even when there are no
            // analysis chromatograms or when they failed.
            if (reportBuilder.IsIncludeSubSection("DistillationReportSections_StandardControl"))
            {
                var distCommonResult = new DistillationCommonResult(normChromatograms);
                var refPackage = CombineHelper.GetReference(settings.Calculations, Id, _calcName);
                reportBuilder
                    .StandardControl(distCommonResult, refPackage, config, noPropNormErrors, false)
                    .ForEach(s =>
                    {
                        reportSection.AddSubSection(s);
                    });
            }

            // The exits below are checked in this order: no analysis chromatograms, then any
            // error, then no results; only the first and third add a note.
            if (!hasDistChromatograms)
            {
                CombineBase.AddNote(data, NoteType.Error, $"{_calcName}HasNotAnalysisChromatograms",
                    Resources.Gost32918NoChromatogramsToCalculation);
                return results;
            }

            if (errors.Count() > 0)
            {
                return results;
            }

            if (results.Count() < 1)
            {
                CombineBase.AddNote(data, NoteType.Error, $"{_calcName}HasNotAnalysisData",
                    Resources.DistillationErrorDataEmpty);
                return results;
            }

            // The result subsections, the two repeatability blocks and the peak information are
            // reached only when every analysis chromatogram produced a result without errors.
            var commonResult = new DistillationCommonResult(results);
            foreach (var subSection in reportBuilder.MakeReportSubSections(commonResult, config,
                CombineHelper.GetReference(settings.Calculations, Id, _calcName)))
            {
                reportSection.AddSubSection(subSection);
            }

            if (reportBuilder.IsIncludeSubSection("CommonRepeatability"))
            {
                reportSection.AddSubSection(ReportOffsRepeatability(commonResult, config));
            }

            if (reportBuilder.IsIncludeSubSection("DistillationChartRepeatability"))
            {
                reportSection.AddSubSection(reportBuilder.ReportOffsDiagram(commonResult, config));
            }

            foreach (var subSection in reportBuilder.PeaksInfo(commonResult, config))
            {
                reportSection.AddSubSection(subSection);
            }

            return results;
        }



        /// <summary>
        /// Builds one table row per fixed percent point. Each row holds one value per run, the
        /// average, the max−min difference, the allowed difference and a pass mark. It returns null
        /// when there are no results, so count below is never zero.
        /// </summary>
        public static ReportSubSection ReportOffsRepeatability(DistillationCommonResult distCommonResult, Astm7500Config config)
        {
            if (distCommonResult.DistillationBaseResults.Count < 1) return null;
            var retSubSec = new ReportSubSection
            {
                Id = "Rep",
                Name = Resources.CommonRepeatability,
                Style = TableStyle.Ungrouped,
                SimpleHeaders = new List<string>(),
                Table = new ReportTable()
            };

            // Header order must match the cell order added per row: percent label, one column per
            // PackageIds entry, average, difference, allowed, acceptability.
            retSubSec.SimpleHeaders.Add(Resources.DistillationMassPercentSep);

            foreach (var chName in distCommonResult.PackageIds)
            {
                retSubSec.SimpleHeaders.Add(chName);
            }

            retSubSec.SimpleHeaders.Add(Resources.Distillation_Repeatability_Average_Shortcut);
            retSubSec.SimpleHeaders.Add(Resources.Distillation_Repeatability_Difference_Shortcut);
            retSubSec.SimpleHeaders.Add(Resources.Distillation_Repeatability_AllowableDifference_Shortcut);
            retSubSec.SimpleHeaders.Add(Resources.CommonAcceptability);

            var format = config.RoundFormat;
            // The first and last entries are labelled IBP and FBP; the others are shown rounded to
            // whole numbers.
            var values = new[] {0.5, 5, 10, 20, 30, 40, 50, 60, 70, 80, 90, 95, 99.5};

            foreach (var val in values)
            {
                var percentStr = ReportExt.Round(val, "F0");
                // Values 0.5 and 99.5 get one decimal with their label, so they read "(IBP) 0.5"
                // and "(FBP) 99.5" and are not rounded by F0.
                if (val.IsEqual(values[0]))
                {
                    percentStr = string.Format("(IBP) {0:F1}", val);
                }

                if (val.IsEqual(values[values.Length - 1]))
                {
                    percentStr = string.Format("(FBP) {0:F1}", val);
                }

                var cells = new Cells(new[] {new Cell(percentStr, CellStyle.TableStyleBoldLined, "R")});
                var sum = 0d;
                var count = 0;
                var min = double.PositiveInfinity;
                var max = double.NegativeInfinity;
                // For each run, t is what Time2Value of its LinearChangeTemperature2Percent
                // returns at val. Running sum, count, min and max give the row's average and
                // range.
                foreach (var lc in distCommonResult.DistillationBaseResults.Select(r => r.LinearChangeTemperature2Percent))
                {
                    var t = lc.Time2Value(val);

                    sum += t;
                    count++;
                    if (t < min)
                    {
                        min = t;
                    }

                    if (t > max)
                    {
                        max = t;
                    }

                    cells.AddCell(t, format);
                }

                var avg = sum / count;
                var diff = Math.Abs(max - min);
                
                // Acceptance stays NaN when the average is negative; those rows show "-" in the
                // allowed and acceptability cells.
                var acceptance = double.NaN;
                if (avg >= 0)
                {
                    // Example: at 5 with an average of 100, the limit is 0.09·√100 = 0.9. At 0.5
                    // the limit is fixed at 3.0, from 30 to 95 it is 1, and above 95 (99.5) it is
                    // 5.
                    if (val.IsEqual(0.5))
                    {
                        acceptance = 3.0;
                    }

                    if (val.IsEqual(5))
                    {
                        acceptance = 0.09 * Math.Sqrt(avg);
                    }

                    if (val.IsEqual(10))
                    {
                        acceptance = 0.08 * Math.Sqrt(avg);
                    }

                    if (val.IsEqual(20))
                    {
                        acceptance = 0.07 * Math.Sqrt(avg);
                    }

                    if (val >= 30 && val <= 95)
                    {
                        acceptance = 1;
                    }

                    if (val > 95)
                    {
                        acceptance = 5;
                    }
                }

                // Computed before the NaN check; the comparison with NaN is false, but that result
                // is replaced by "-" in the cell below.
                var res = CombineHelper.GetAcceptability(diff <= acceptance);

                cells.AddCell(avg, format);
                cells.AddCell(diff, format);
                // Both the allowed-difference and acceptability cells switch to "-" together, so a
                // row never shows a pass mark without its limit.
                cells.AddCell(double.IsNaN(acceptance)
                    ? new Cell("-", CellStyle.TableStyleBoldLined, "R")
                    : new Cell(acceptance, format));
                cells.AddCell(double.IsNaN(acceptance)
                    ? new Cell("-", CellStyle.TableStyleBoldLined, "R")
                    : new Cell(res, "R"));
                retSubSec.Table.Add(cells);
            }

            return retSubSec;
        }

        
    }
}
