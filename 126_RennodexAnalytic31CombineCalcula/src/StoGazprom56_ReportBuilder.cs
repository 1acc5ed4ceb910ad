/*
 * Turns a finished STO Gazprom 56 calculation result into a list of report subsections, each a
 * titled table or message block. MakeReportSubSections hands off to GetReportSubsections. That
 * method reads the newline-separated section list from the stored config and builds only the
 * requested subsections whose source component lists are non-empty. It files them in a dictionary
 * under their section key, then orders them by the configured list or, when everything is shown,
 * by dictionary enumeration. The table builders mostly share one pattern: sort components, emit
 * one row per component name from its first entry, accumulate totals while writing rows, then
 * append total and characteristic rows. Numbers use the config's RoundFormat unless
 * ReportExt.IsNotRound switches the computed formats to the round-trip "R" format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Analytic31.Combine.Base;
using Rennodex.Chromatogram.Model;
using Rennodex.ReportHelper;

namespace Rennodex.Analytic31.Combine.Calculations
{
    /// <summary>
    /// Построитель отчета для СТО Газпром 56.
    /// </summary>
    public class StoGazprom56_ReportBuilder
    {
        /// <summary>
        /// Computed exactly as RoundValueFormat: "R" when ReportExt.IsNotRound is set, otherwise
        /// config.RoundFormat.
        /// </summary>
        private readonly string RoundMolarMass;
        /// <summary>
        /// Instance-level number format used by the non-static builders for derived values: molar
        /// mass, density, sulfur totals, every cell of the detailed UGC table and the gas-factor
        /// rows. The static builders make the same choice locally from their config argument,
        /// because they cannot read this field.
        /// </summary>
        private readonly string RoundValueFormat;
        /// <summary>
        /// Composite format for "value ± delta" cells, built from RoundValueFormat; for example a
        /// RoundFormat of "F3" yields "{0:F3} ± {1:F3}", which renders 1.23456 and 0.01 as "1.235 ±
        /// 0.010".
        /// </summary>
        private readonly string DeltaFormat;

        /// <summary>
        /// Создает экземпляр класса.
        /// </summary>
        public StoGazprom56_ReportBuilder(StoGazprom56_Config config)
        {
            // Keeps the constructor's config. GetReportSubsections reads CommonReportSections from
            // it, and the total-sulfur row of the hydrocarbon table reads ShowAbsoluteErrors from
            // it, while the per-section builders otherwise use the config passed to
            // MakeReportSubSections.
            ReportConfig = config;

            // IsNotRound is read once here, so the instance format fields keep the choice made at
            // construction, whereas builders that read ReportExt at call time follow its current
            // value.
            RoundMolarMass = ReportExt.IsNotRound
                ? "R"
                : config.RoundFormat;

            RoundValueFormat = ReportExt.IsNotRound
                ? "R"
                : config.RoundFormat;

            DeltaFormat = "{0:" + RoundValueFormat + "} ± {1:" + RoundValueFormat + "}";
        }

        /// <summary>
        /// Конфиг для расчета.
        /// </summary>
        private StoGazprom56_Config ReportConfig { get; }

        /// <summary>
        /// Формирует подсекции отчета.
        /// </summary>
        public IEnumerable<ReportSubSection> MakeReportSubSections(CombineData data, StoGazprom56_Result distillationResult,
            StoGazprom56_Config config)
        {
            // Thin public entry point; the result is a materialized list, so callers can enumerate
            // it more than once without rebuilding any section.
            var result = GetReportSubsections(data, distillationResult, config);
            return result;
        }

        /// <summary>
        /// Формирует список подсекций.
        /// </summary>
        private List<ReportSubSection> GetReportSubsections(CombineData data, StoGazprom56_Result result, StoGazprom56_Config config)
        {
            // The config holds the wanted section keys one per line, matched by exact string
            // equality with no trimming, so a key carrying a trailing carriage return or space
            // will not match. The special entry CommonReportShowAll turns on every section
            // regardless of the other lines.
            var usedSections = ReportConfig.CommonReportSections.Split('\n');
            var showAll = usedSections.Contains("CommonReportShowAll");

            // Each built section is stored under its section key so the final step can reorder the
            // sections by the configured list; every key is added at most once per call, so Add
            // never meets a duplicate key.
            Dictionary<string, List<ReportSubSection>> groupedSubSections = new Dictionary<string, List<ReportSubSection>>();
            List<ReportSubSection> listAnalysisResults = new List<ReportSubSection>();

            #region Хроматограммы

            if (showAll || usedSections.Contains("CommonChromatograms"))
            {
                // The chromatogram info subsection comes from the shared distillation report
                // builder and is given the result's warning messages.
                var commonChromatogramsSubSection = DistillationBaseReportBuilder.GetCommonChromatogramInfo(data, result.WarningMessages);
                groupedSubSections.Add(
                    "CommonChromatograms",
                    new List<ReportSubSection>() { commonChromatogramsSubSection });
            }

            #endregion

            #region Добавочный расчет

            // The DgH and DgS component lists decide whether any DG section is possible; isDg is
            // true when at least one of them has elements.
            var dgHComponents = result.DgHComponents;
            var dgSComponents = result.DgSComponents;

            var hasDgH = dgHComponents.Count() > 0;
            var hasDgS = dgSComponents.Count() > 0;
            var isDg = dgHComponents != null & hasDgH || dgSComponents != null & hasDgS;

            // isDc is true when the DcS list has at least one element; it gates the DC
            // repeatability and DC sulfur sections.
            var dcSComponents = result.DcSComponents;
            var hasDcS = dcSComponents.Count() > 0;
            var isDc = dcSComponents != null & hasDcS;

            // The gas-factor block needs the section key and at least one non-empty DG or DC list;
            // it reads only GasFactorCharacteristics, so a non-empty UGC list alone does not bring
            // it in.
            if ((showAll || usedSections.Contains("DistillationReportSections_GasFactorCalculation"))
                && (isDg || isDc))
            {
                var subSection = GasFactorCalculation(result);
                groupedSubSections.Add(
                    "DistillationReportSections_GasFactorCalculation",
                    new List<ReportSubSection>() { subSection });
            }

            #endregion

            // All DG-derived sections are skipped together when both DG lists are empty.
            if (isDg)
            {
                #region Сходимость компонентов ГД

                // This builder returns a list of two subsections (a message block and the table)
                // or an empty list; an empty list is still stored and simply contributes nothing
                // when the dictionary is flattened.
                if (showAll || usedSections.Contains("DistillationReportSections_DegassingGasRepeatability"))
                {
                    var dgRepeatabilitySubSections = GetRepeatabilityDgSubSection(dgHComponents, dgSComponents,
                        config, result.GasFactorCharacteristics);

                    groupedSubSections.Add(
                        "DistillationReportSections_DegassingGasRepeatability",
                        dgRepeatabilitySubSections);
                }

                #endregion

                #region Компонентный состав

                // Requires DgH elements in addition to isDg, because isDg may be true from the DgS
                // list alone; the builder returns null when no row survives the calibration check,
                // and a null is not stored.
                if ((showAll || usedSections.Contains("DistillationReportSections_DGHydrocarbonComposition")) && hasDgH)
                {
                    // DG density comes from the gas-factor characteristics, while DG molar mass
                    // and the total-sulfur molar fraction come straight from the result.
                    var subSection = GetHydrocarbonCompositionSubSection(dgHComponents, result.GasFactorCharacteristics.DgDensity, result.DgMolarMass, result.DgMolSulfur, config);
                    if (subSection != null)
                    {
                        groupedSubSections.Add(
                            "DistillationReportSections_DGHydrocarbonComposition",
                            new List<ReportSubSection>() { subSection });
                    }
                }

                // No hasDgH check here: the sulfur builder filters both DG lists down to
                // sulfur-bearing components itself and returns null when none remain.
                if (showAll || usedSections.Contains("DistillationReportSections_DGSulfurComposition"))
                {
                    var subSection = GetDgSulfurCompositionSubSection(dgHComponents, dgSComponents, result.GasFactorCharacteristics.DgDensity, result.DgMolarMass, config);
                    if (subSection != null)
                    {
                        groupedSubSections.Add(
                            "DistillationReportSections_DGSulfurComposition",
                            new List<ReportSubSection>() { subSection });
                    }
                }

                #endregion
            }

            if (isDc)
            {
                #region Сходимость компонентов ДК

                // The DC repeatability builder returns null when no component name yields a row,
                // and the section is then skipped.
                if (showAll || usedSections.Contains("DistillationReportSections_DegassedCondensateRepeatability"))
                {
                    var dcRepeatabilitySubSection = GetRepeatabilityDcSubSection(dcSComponents, config);

                    if (dcRepeatabilitySubSection != null)
                    {
                        groupedSubSections.Add(
                            "DistillationReportSections_DegassedCondensateRepeatability",
                            new List<ReportSubSection>() { dcRepeatabilitySubSection });
                    }
                }

                #endregion

                #region Состав ДК

                if (showAll || usedSections.Contains("DistillationReportSections_DCSulfurComposition"))
                {
                    // Passes the result's DC density; the builder prints a dash when it is NaN or
                    // zero.
                    var subSection = GetDcSulfurCompositionSubSection(dcSComponents, result.DcDensity, config);
                    if (subSection != null)
                    {
                        var subsections = new List<ReportSubSection>() { subSection };
                        groupedSubSections.Add(
                            "DistillationReportSections_DCSulfurComposition",
                            subsections);
                    }
                }

                #endregion
            }

            #region Состав УГК

            // UGC sections depend only on the UGC component list, independently of isDg and isDc.
            var ugcComponents = result.UgcComponents;
            var hasUgc = ugcComponents.Count() > 0;
            var isUgc = ugcComponents != null & hasUgc;

            if (isUgc)
            {
                if (showAll || usedSections.Contains("DistillationReportSections_UGCSulfurComposition"))
                {
                    var subSection = GetUgcSulfurCompositionSubSection(ugcComponents, config);
                    if (subSection != null)
                    {
                        var subsections = new List<ReportSubSection>() { subSection };
                        groupedSubSections.Add(
                            "DistillationReportSections_UGCSulfurComposition",
                            subsections);
                    }
                }

                // The detailed UGC table uses the same component list as the summary above but is
                // switched on by its own key.
                if (showAll || usedSections.Contains("DistillationReportSections_UGCDetailedSulfurComposition"))
                {
                    var subSection = GetDetailedUgcSulfurCompositionSubSection(ugcComponents, config);
                    if (subSection != null)
                    {
                        var subsections = new List<ReportSubSection>() { subSection };
                        groupedSubSections.Add(
                            "DistillationReportSections_UGCDetailedSulfurComposition",
                            subsections);
                    }
                }
            }

            #endregion

            #region Формирование списка для вывода секций в отчет

            // Selective mode: GroupJoin keeps the order of usedSections, so sections appear in the
            // order their keys are listed in the config, not the order they were built. For a key
            // with no built section the group is empty, FirstOrDefault returns a default
            // KeyValuePair whose Value is null, and the Where drops it, so unknown or skipped keys
            // vanish. A key listed twice would emit its subsections twice.
            if (!showAll)
            {
                listAnalysisResults.AddRange(usedSections
                           .GroupJoin(groupedSubSections, DistillationCommonFunctions.IdentityFunction, kvp => kvp.Key, (sectionKey, kvps) =>
                           {
                               var subSection = kvps.FirstOrDefault();
                               return subSection.Value;
                           })
                           .Where(v => v != null)
                           .SelectMany(DistillationCommonFunctions.IdentityFunction));

            }
            else
            {
                // Show-all mode ignores the configured order and emits the sections in the
                // dictionary's enumeration order.
                listAnalysisResults.AddRange(groupedSubSections
                    .Values
                    .SelectMany(DistillationCommonFunctions.IdentityFunction));
            }

            #endregion

            return listAnalysisResults;
        }
                
        /// <summary>
        /// Builds a message-only subsection listing calibration and control chromatogram numbers,
        /// each as a bold label followed by a comma-joined list of Number values or by an error
        /// cell. For example, calibration chromatograms numbered 2 and 4 produce "2, 4", while an
        /// empty list produces the NotSelectedChromatograms error. Both lists must be non-null,
        /// since Count() is called on them.
        /// </summary>
        public static ReportSubSection GetCalibrationInformationSubSection(CombineData data, string subSectionId, string subSectionName,
            List<Chromatogram.Model.Chromatogram> calibrationChromatograms, List<Chromatogram.Model.Chromatogram> controlChromatograms)
        {
            var subSection = new ReportSubSection
            {
                Id = subSectionId,
                Name = subSectionName,
                IsNumerableMessages = false,
                Messages = new Cells()
            };

            subSection.Messages.AddCell(Properties.Resources.CommonCalibrationChromatograms + ":", CellStyle.CommonBold, "R");

            if (calibrationChromatograms.Count() > 0)
            {
                subSection.Messages.AddCell(string.Join(", ", calibrationChromatograms.Select(ch => ch.Number)), CellStyle.CommonBold, "R");
            }
            else
            {
                subSection.Messages.AddCellError(Properties.Resources.NotSelectedChromatograms);
            }

            subSection.Messages.AddCell(Properties.Resources.Gost32918ControlSample + ":", CellStyle.CommonBold, "R");
            if (controlChromatograms.Count() > 0)
            {
                subSection.Messages.AddCell(string.Join(", ", controlChromatograms.Select(ch => ch.Number)), CellStyle.CommonBold, "R");
            }
            else
            {
                subSection.Messages.AddCellError(Properties.Resources.NotSelectedChromatograms);
            }

            return subSection;
        }

        /// <summary>
        /// Builds the DG repeatability view from the DgH and DgS lists combined: one column per
        /// distinct chromatogram number and one row per component name, followed by average,
        /// acceptability, repeatability limit and verdict. It returns an empty list, never null,
        /// when there are no components or when no component name yields a row. Otherwise it
        /// returns a message subsection with the concentration balance, then the table subsection,
        /// both with Id RepDg.
        /// </summary>
        public static List<ReportSubSection> GetRepeatabilityDgSubSection(IEnumerable<StoGazprom56_Component> dgHComponents, IEnumerable<StoGazprom56_Component> dgSComponents, StoGazprom56_Config config, StoGazprom56_GasFactorCharacteristics characteristics)
        {
            var subSections = new List<ReportSubSection>();
            var components = new List<StoGazprom56_Component>();
            components.AddRange(dgHComponents);
            components.AddRange(dgSComponents);

            if (components.Count() < 1)
            {
                return subSections;
            }

            // Column set: distinct chromatogram numbers in order of first appearance in the
            // unsorted combined list. The query is lazy and is re-evaluated on every enumeration,
            // but components is not modified afterwards, so headers and data columns stay aligned.
            var chromatogramNumbersMap = components
                .Select(c => c.ChromatogramNumber)
                .Distinct();

            var table = new ReportTable();

            var reportFormat = Rennodex.ReportHelper.ReportExt.IsNotRound ? "R" : config.RoundFormat;

            // Sums Conc2 of hydrocarbon-channel components for the closing balance check; helium
            // is added after the loop.
            double totalHComponentsConcentrationByMass = 0d;
            // Components are sorted by their CTF data using the configured sorting mode; GroupBy
            // keeps the order of first occurrence, so each row's position follows the earliest
            // component of that name in the sorted sequence.
            var sortCTFComparer = new SortCTFComparer(config.ComponentFractionSortingMode);
            var orderedComponents = components.OrderBy(c => c.CTFData, sortCTFComparer);

            foreach (var componentName in orderedComponents.GroupBy(c => c.Name))
            {
                // The analytes query keeps sorted order, so firstAnalyte is the earliest entry of
                // the name; being lazy, it is rescanned for each chromatogram column below.
                var analytes = orderedComponents.Where(c => c.Name == componentName.Key);
                if (analytes.Count() >= 1)
                {
                    var firstAnalyte = analytes.FirstOrDefault();
                    // A name whose first analyte is flagged IsNotEnoughCalibrationData is left out
                    // of both the table and the balance sum; later analytes of that name are not
                    // checked.
                    if (firstAnalyte != null && !firstAnalyte.IsNotEnoughCalibrationData)
                    {
                        var includeSulfur = firstAnalyte.CTFData.HasSulfur;
                        var isFromHydrocarbonCompositionChannel = firstAnalyte.IsFromHydrocarbonCompositionChannel;
                        // Sulfur-bearing components measured outside the hydrocarbon channel are
                        // reported in mass concentration, everything else in molar Conc. For
                        // instance, a sulfur compound from another channel shows ConcMass per
                        // chromatogram and ConcMass2 as its average, while the same compound from
                        // the hydrocarbon channel shows Conc and Conc2.
                        var usesMassConcentration = includeSulfur && !isFromHydrocarbonCompositionChannel;

                        if (isFromHydrocarbonCompositionChannel)
                        {
                            // Only hydrocarbon-channel components count towards the balance, and
                            // each name only once, through its first analyte's averaged Conc2.
                            totalHComponentsConcentrationByMass += firstAnalyte.Conc2;
                        }

                        Cells componentRow = new Cells();

                        componentRow.AddCell(componentName.Key, "R");

                        foreach (int chromatogramNumber in chromatogramNumbersMap)
                        {
                            // A chromatogram in which this component was not found contributes a 0
                            // cell, keeping every row as wide as the header.
                            var analytesFromChromatogram = analytes.FirstOrDefault(c => c.ChromatogramNumber == chromatogramNumber);
                            var concentration = analytesFromChromatogram == null ? 0d :
                                (usesMassConcentration ? analytesFromChromatogram.ConcMass : analytesFromChromatogram.Conc);

                            componentRow.AddCell(concentration, reportFormat);
                        }

                        // The average comes from the first analyte's averaged field, not from the
                        // per-chromatogram cells shown to its left.
                        var averageConcentration = usesMassConcentration ? firstAnalyte.ConcMass2.Value : firstAnalyte.Conc2;
                        componentRow.AddCell(averageConcentration, reportFormat);
                        Cell acceptabilityCell, repeatabilityLimitCell;
                        string resultText;

                        // With a valid repeatability limit, acceptability strictly greater than
                        // the limit marks the cell red and the verdict unacceptable; equal or
                        // smaller is acceptable. Example: 0.12 against a limit of 0.10 is red,
                        // 0.10 against 0.10 is acceptable. Without a valid limit both cells show a
                        // dash and the verdict reads unnormed.
                        if (firstAnalyte.IsValidRepeatabilityLimit)
                        {
                            if (firstAnalyte.Acceptability > firstAnalyte.RepeatabilityLimit)
                            {
                                acceptabilityCell = new Cell(firstAnalyte.Acceptability, CellStyle.CommonRedBold, reportFormat);
                                resultText = Properties.Resources.Distillation_Repeatability_Unacceptable;
                            }
                            else
                            {
                                acceptabilityCell = new Cell(firstAnalyte.Acceptability, CellStyle.Common, reportFormat);
                                resultText = Properties.Resources.Distillation_Repeatability_Acceptable;
                            }

                            repeatabilityLimitCell = new Cell(firstAnalyte.RepeatabilityLimit, reportFormat);
                        }
                        else
                        {
                            acceptabilityCell = new Cell("- ", CellStyle.CommonItalic, "R");
                            repeatabilityLimitCell = new Cell("- ", CellStyle.CommonItalic, "R");
                            resultText = Properties.Resources.Distillation_Repeatability_Unnormed;
                        }

                        componentRow.AddCell(acceptabilityCell);
                        componentRow.AddCell(repeatabilityLimitCell);
                        componentRow.AddCell(resultText, "R");

                        table.Add(componentRow);
                    }
                }
            }

            // If every name was skipped, neither the table nor the balance message is emitted.
            if (!table.Any())
            {
                return new List<ReportSubSection>();
            }

            var simpleHeaders = new List<string>();
            // The header layout must match each row: name, one "#N" column per chromatogram in the
            // same order as the data loop, then average, acceptability, limit and verdict.
            simpleHeaders.Add(Properties.Resources.CommonComponent + "\\" + Properties.Resources.CommonGroup);
            simpleHeaders.AddRange(chromatogramNumbersMap.Select(num => string.Format("#{0}", num)));
            simpleHeaders.Add(Properties.Resources.CommonAverage);
            simpleHeaders.Add(Properties.Resources.Distillation_Repeatability_Acceptability);
            simpleHeaders.Add(Properties.Resources.Distillation_Repeatability_RepeatabilityLimit);
            simpleHeaders.Add(Properties.Resources.Distillation_Repeatability_AccepatbleRating);

            var channelNames = components
                .Select(c => c.ChannelName)
                .Distinct();

            // The second header row repeats one string, the distinct channel names joined with " /
            // ", across every column; channels A and B would put "A / B" over each column.
            var additionalHeaders = Enumerable
                .Repeat(string.Join(" / ", channelNames), simpleHeaders.Count)
                .ToList();

            // добавляем гелий
            var tedlarMolDelta = double.NaN;
            // Helium from the Tedlar package is added to the balance as the percentage of UGC
            // volume in the combined volume. Example: UgcVolume 5 and TedlarPackageVolume 95 give
            // 100 × 5 / 100 = 5. With a UgcVolume of zero or less the delta stays NaN, nothing is
            // added and the helium message shows a dash.
            if (characteristics.UgcVolume > 0d)
            {
                tedlarMolDelta = 100d * characteristics.UgcVolume /
                                 (characteristics.UgcVolume + characteristics.TedlarPackageVolume);

                totalHComponentsConcentrationByMass += tedlarMolDelta;
            }

            // The message is formatted with the balance total in the report format, a molar-unit
            // label and the constant 5.
            var massFractionFromDgResultMessage = string.Format(Properties.Resources.Distillation_Repeatability_HydrocarbonAverageMassSumCheckMessage,
              totalHComponentsConcentrationByMass.ToString(reportFormat),
               Properties.Resources.Distillation_Repeatability_Molar,
               5);

            // The balance counts as correct for totals from 95 to 105 inclusive; for example 93
            // from hydrocarbons plus 5 of helium gives 98 in the normal style, while 94.5 would be
            // shown red bold.
            var messageCellStyle = totalHComponentsConcentrationByMass < 95d || totalHComponentsConcentrationByMass > 105d
                ? CellStyle.CommonRedBold
                : CellStyle.Common;

            var genericInfoMessages = new ReportSubSection
            {
                Id = "RepDg",
                Name = Properties.Resources.DistillationReportSections_DegassingGasRepeatability,
                Messages = new Cells()
            };

            // The balance line is added only when DgH components exist, since without them the sum
            // would hold helium alone; the message subsection itself is added either way.
            if (dgHComponents.Count() > 0)
            {
                genericInfoMessages.Messages.AddCell(massFractionFromDgResultMessage, messageCellStyle, "R");
            }

            subSections.Add(genericInfoMessages);
            // The table subsection has no Name set; the message subsection before it, under the
            // same Id, carries the title, and this one's own message states the helium delta or a
            // dash.
            subSections.Add(new ReportSubSection
            {
                Id = "RepDg",
                Style = TableStyle.ContentWithHeaders,
                SimpleHeaders = simpleHeaders,
                AdditionalHeaders = additionalHeaders,
                Table = table,
                Messages = new Cells(new Cell(string.Format(Properties.Resources.DistillationHelium, double.IsNaN(tedlarMolDelta) ? "-" : tedlarMolDelta.ToString(reportFormat)), "R")),
            });

            return subSections;
        }

        /// <summary>
        /// Builds the DG hydrocarbon composition table from the DgH list: for each component name
        /// its molar mass, molar fraction and mass fraction, then a total row and rows for DG molar
        /// mass, total-sulfur molar fraction and density. Returns null when the list is empty or
        /// every name lacks calibration data, which makes the caller skip the section.
        /// </summary>
        private ReportSubSection GetHydrocarbonCompositionSubSection(IEnumerable<StoGazprom56_Component> dgHComponents, double density,
            double molarMassDg, DeltaValue molSumSulfurFraction, StoGazprom56_Config config)
        {
            if (dgHComponents.Count() < 1)
            {
                return null;
            }

            var table = new ReportTable();
            var roundFormat = ReportExt.IsNotRound ? "R" : config.RoundFormat;
            // Local copy of the delta format, built from the config argument rather than from the
            // instance DeltaFormat field.
            var roundDelta = "{0:" + roundFormat + "} ± {1:" + roundFormat + "}";

            // DeltaValue totals accumulate through its + operator across rows; only their Value is
            // shown in the total row.
            DeltaValue totalMolFraction = new DeltaValue();
            DeltaValue totalMassFraction = new DeltaValue();

            Cell totalMolFractionCell, totalMassFractionCell;

            var sortCTFComparer = new SortCTFComparer(config.ComponentFractionSortingMode);
            var orderedComponents = dgHComponents.OrderBy(c => c.CTFData, sortCTFComparer);
            foreach (var componentName in orderedComponents.GroupBy(c => c.Name))
            {
                // The first component of each name in sorted order stands for the whole group;
                // later entries with the same name are not shown.
                var component = orderedComponents.FirstOrDefault(c => c.Name == componentName.Key);
                if (component != null && !component.IsNotEnoughCalibrationData)
                {
                    string rowName;
                    int gotComp;
                    bool gotKper;

                    // Names accepted by TryParseCnName get the group label as a prefix; anything
                    // else, including an empty name, is shown as it is, with null turned into an
                    // empty string.
                    if (
                        string.IsNullOrEmpty(componentName.Key)
                        || !DistillationCommonFunctions.TryParseCnName(componentName.Key, out gotComp, out gotKper))
                    {
                        rowName = componentName.Key ?? "";
                    }
                    else
                    {
                        rowName = Properties.Resources.CommonGroup + " " + componentName.Key;
                    }  
                    // The totals take the component's DeltaValue even when the cell below shows a
                    // range string instead of the number.
                    totalMolFraction += component.ConcMolar2;
                    totalMassFraction += component.ConcMass2;

                    // A non-empty range-info string replaces the number entirely; otherwise the
                    // cell shows "value ± delta" when absolute errors are on, or the rounded value
                    // alone.
                    if (config.ShowAbsoluteErrors)
                    {
                        totalMolFractionCell = new Cell(string.IsNullOrEmpty(component.RangeInfoConcMolar2)
                            ? string.Format(roundDelta, component.ConcMolar2.Value, component.ConcMolar2.Delta)
                            : component.RangeInfoConcMolar2, CellStyle.CommonRight, "R");

                        totalMassFractionCell = new Cell(string.IsNullOrEmpty(component.RangeInfoConcMass2)
                            ? string.Format(roundDelta, component.ConcMass2.Value, component.ConcMass2.Delta)
                            : component.RangeInfoConcMass2, CellStyle.CommonRight, "R");
                    }
                    else
                    {
                        totalMolFractionCell = new Cell(string.IsNullOrEmpty(component.RangeInfoConcMolar2)
                            ? component.ConcMolar2.Value.ToString(roundFormat) : component.RangeInfoConcMolar2, CellStyle.CommonRight, "R");

                        totalMassFractionCell = new Cell(string.IsNullOrEmpty(component.RangeInfoConcMass2)
                            ? component.ConcMass2.Value.ToString(roundFormat) : component.RangeInfoConcMass2, CellStyle.CommonRight, "R");
                    }

                    // A NaN molar mass is printed as 0.
                    table.Add(new Cells(
                        rowName,
                        new Cell((double.IsNaN(component.MolarMass2) ? 0d : component.MolarMass2).ToString(roundFormat), CellStyle.CommonRight, "R"),
                        totalMolFractionCell,
                        totalMassFractionCell));
                }
            }

            // Total cells are prepared here but appended only after the empty-table check, so a
            // total row never appears without component rows.
            totalMolFractionCell = new Cell(totalMolFraction.Value, CellStyle.CommonRight, roundFormat);
            totalMassFractionCell = new Cell(totalMassFraction.Value, CellStyle.CommonRight, roundFormat);

            if (!table.Any())
            {
                return null;
            }

            table.Add(new Cells(
                new Cell(Properties.Resources.CommonTotal, CellStyle.TotalBold, "R"),
                string.Empty,
                totalMolFractionCell,
                totalMassFractionCell));

            // DG molar mass uses the instance RoundValueFormat, fixed at construction, rather than
            // the local roundFormat.
            table.Add(new Cells(
                Properties.Resources.Distillation_Composition_MolarMass_gmol,
                new Cell(molarMassDg, CellStyle.CommonRight, RoundValueFormat),
                string.Empty,
                string.Empty));

            // This cell reads ShowAbsoluteErrors from the constructor's config and formats with
            // DeltaFormat, whereas the component rows above read the method's config argument and
            // use roundDelta.
            var molSumSulfurFractionCell = ReportConfig.ShowAbsoluteErrors
            ? new Cell(string.Format(DeltaFormat, molSumSulfurFraction.Value, molSumSulfurFraction.Delta), CellStyle.CommonRight, "R")
            : new Cell(molSumSulfurFraction.Value, CellStyle.CommonRight, RoundValueFormat);

            table.Add(new Cells(
                Properties.Resources.Distillation_Composition_MoleFractionOfTotalSulfur,
                molSumSulfurFractionCell,
                string.Empty,
                string.Empty));

            // Density shows a dash when NaN or exactly zero, so an unset density is never printed
            // as a number.
            var densityCell = double.IsNaN(density) || (density == 0.0d)
                ? new Cell("-", CellStyle.CommonRight, "R")
                : new Cell(density, CellStyle.CommonRight, RoundValueFormat);

            table.Add(new Cells(
                Properties.Resources.Distillation_Composition_Density,
                densityCell,
                string.Empty,
                string.Empty));

            var firstColumnName = Properties.Resources.CommonComponent + "\\" + Properties.Resources.CommonGroup;

            // The first header row names each value column; the second repeats the first two and
            // puts both fraction columns under one content-of-groups heading.
            var subSection = new ReportSubSection
            {
                Id = "GrCompHydr",
                Name = Properties.Resources.DistillationReportSections_DGHydrocarbonComposition,
                Style = TableStyle.ContentWithHeaders,
                SimpleHeaders = new List<string>() {
                    firstColumnName,
                    Properties.Resources.Distillation_Composition_MolecularMass,
                    Properties.Resources.Distillation_Composition_Molar,
                    Properties.Resources.Distillation_Composition_Mass
                },
                AdditionalHeaders = new List<string>() {
                    firstColumnName,
                    Properties.Resources.Distillation_Composition_MolecularMass,
                    Properties.Resources.Distillation_Composition_ContentOfGroups,
                    Properties.Resources.Distillation_Composition_ContentOfGroups
                },
                Table = table,
            };

            return subSection;
        }

        /// <summary>
        /// Builds the DG sulfur composition table from the sulfur-bearing components of both DG
        /// lists, one row per name ordered by reference molar mass, showing corrected mass
        /// fractions. Unlike the hydrocarbon table, an uncalibrated component still gets a row,
        /// with the calibration-function-not-found text, and is left out of both totals. Ends with
        /// rows for total sulfur, DG molar mass and density; returns null when no component has
        /// sulfur.
        /// </summary>
        private ReportSubSection GetDgSulfurCompositionSubSection(IEnumerable<StoGazprom56_Component> dgHComponents,
            IEnumerable<StoGazprom56_Component> dgSComponents,
            double density, double molarMassDg, StoGazprom56_Config config)
        {
            var components = new List<StoGazprom56_Component>();
            components.AddRange(dgHComponents.Where(c => c.CTFData.HasSulfur));
            components.AddRange(dgSComponents.Where(c => c.CTFData.HasSulfur));

            if (components.Count() < 1)
            {
                return null;
            }

            var table = new ReportTable();
            var roundFormat = ReportExt.IsNotRound ? "R" : config.RoundFormat;
            var roundDelta = "{0:" + roundFormat + "} ± {1:" + roundFormat + "}";

            DeltaValue totalMassFraction = new DeltaValue();
            Cell totalMassFractionCell;
            double totalSulfurFraction = 0d;

            // Sorted by RefMolarMass ascending rather than by the CTF comparer, and rows are
            // labelled with RefName.
            var orderedComponents = components.OrderBy(c => c.RefMolarMass);
            foreach (var componentName in orderedComponents.GroupBy(c => c.Name))
            {
                var component = orderedComponents.FirstOrDefault(c => c.Name == componentName.Key);
                if (component != null)
                {
                    string totalMassFractionString;
                    if (component.IsNotEnoughCalibrationData)
                    {
                        totalMassFractionString = Properties.Resources.StoGazprom56CalibrationFunctionNotFound;
                        totalMassFractionCell = new Cell(totalMassFractionString, CellStyle.CommonRight, "R");
                    }
                    else
                    {
                        // Calibrated components add their corrected mass fraction, a DeltaValue,
                        // to one total and their SulfurFraction to another; the display text uses
                        // RangeInfoConcMass2 when it is non-empty.
                        totalMassFraction += component.CorrectedConcMass2;

                        if (string.IsNullOrEmpty(component.RangeInfoConcMass2))
                        {
                            totalMassFractionString = config.ShowAbsoluteErrors
                                ? string.Format(roundDelta, component.CorrectedConcMass2.Value, component.CorrectedConcMass2.Delta)
                                : component.CorrectedConcMass2.Value.ToString(roundFormat);
                        }
                        else
                            totalMassFractionString = component.RangeInfoConcMass2;

                        totalMassFractionCell = new Cell(totalMassFractionString, CellStyle.CommonRight, "R");
                        totalSulfurFraction += component.SulfurFraction;
                    }

                    table.Add(new Cells(
                        component.RefName,
                        new Cell((double.IsNaN(component.RefMolarMass) ? 0d : component.RefMolarMass).ToString(roundFormat), CellStyle.CommonRight, "R"),
                        totalMassFractionCell));
                }
            }

            if (!table.Any())
            {
                return null;
            }

            totalMassFractionCell = new Cell(totalMassFraction.Value, CellStyle.CommonRight, roundFormat);
            table.Add(new Cells(
                new Cell(Properties.Resources.CommonTotal, CellStyle.TotalBold, "R"),
                string.Empty,
                totalMassFractionCell));

            // The sulfur total is the plain sum of each calibrated component's SulfurFraction;
            // components with 0.010 and 0.025 give 0.035, formatted with RoundValueFormat.
            var totalSulfurFractionCell = new Cell(totalSulfurFraction, CellStyle.CommonRight, RoundValueFormat);
            table.Add(new Cells(
                Properties.Resources.Distillation_Composition_MassFractionOfTotalSulfur,
                totalSulfurFractionCell,
                string.Empty));

            // DG molar mass is printed only when composition and density calculation is enabled
            // and DgH components exist; otherwise the row shows a dash.
            var molarMassDgCell = ((config.CalculateCompositionAndDensity) && (dgHComponents.Count() > 0))
                ? new Cell(molarMassDg, CellStyle.CommonRight, RoundValueFormat)
                : new Cell("-", CellStyle.CommonRight, "R");

            table.Add(new Cells(
                Properties.Resources.Distillation_Composition_DgMolarMass,
                molarMassDgCell,
                string.Empty));

            var densityCell = double.IsNaN(density) || (density == 0)
                ? new Cell("-", CellStyle.CommonRight, "R")
                : new Cell(density, CellStyle.CommonRight, RoundValueFormat);

            table.Add(new Cells(
                Properties.Resources.Distillation_Composition_Density,
                densityCell,
                string.Empty));

            var firstColumnName = Properties.Resources.CommonComponent + "\\" + Properties.Resources.CommonGroup;

            var subSection = new ReportSubSection
            {
                Id = "GrCompDg",
                Name = Properties.Resources.DistillationReportSections_DGSulfurComposition,
                Style = TableStyle.ContentWithHeaders,
                SimpleHeaders = new List<string>() {
                    firstColumnName,
                    Properties.Resources.Distillation_Composition_MolecularMass,
                    Properties.Resources.Distillation_Composition_Mass
                },
                AdditionalHeaders = new List<string>() {
                    firstColumnName,
                    Properties.Resources.Distillation_Composition_MolecularMass,
                    Properties.Resources.Distillation_Composition_ContentOfGroups
                },
                Table = table,
            };

            return subSection;
        }

        /// <summary>
        /// Builds the DC repeatability table, always in mass concentration: one column per distinct
        /// chromatogram number, one row per calibrated component name labelled with RefName, then
        /// average, acceptability, limit, verdict and a closing total row. Returns null when no row
        /// is produced, including for an empty input, where listSize is 0 and the loop never runs.
        /// </summary>
        public static ReportSubSection GetRepeatabilityDcSubSection(IEnumerable<StoGazprom56_Component> components, StoGazprom56_Config config)
        {
            var chromatogramNumbersMap = components
                .Select(c => c.ChromatogramNumber)
                .Distinct();

            int listSize = chromatogramNumbersMap.Count();

            var table = new ReportTable();

            var reportFormat = Rennodex.ReportHelper.ReportExt.IsNotRound ? "R" : config.RoundFormat;

            // Column totals indexed by position in chromatogramNumbersMap; the counter i in the
            // row loop walks the same Distinct sequence in the same order, so index i lines up
            // with the i-th chromatogram header.
            var averageConcentrationByComponentNumber = new double[listSize];
            double totalAverageConcentration = 0d;

            var sortCTFComparer = new SortCTFComparer(config.ComponentFractionSortingMode);
            var orderedComponents = components.OrderBy(c => c.CTFData, sortCTFComparer);

            foreach (var componentName in orderedComponents.GroupBy(c => c.Name))
            {
                var analytes = orderedComponents.Where(c => c.Name == componentName.Key);
                if (analytes.Count() >= 1)
                {
                    var firstAnalyte = analytes.FirstOrDefault();
                    // As in the DG table, a name is dropped when its first analyte lacks
                    // calibration, and it then adds nothing to any column total.
                    if (firstAnalyte != null && !firstAnalyte.IsNotEnoughCalibrationData)
                    {
                        Cells componentRow = new Cells();

                        componentRow.AddCell(firstAnalyte.RefName, "R");

                        int i = 0;
                        foreach (int chromatogramNumber in chromatogramNumbersMap)
                        {
                            var analytesFromChromatogram = analytes.FirstOrDefault(c => c.ChromatogramNumber == chromatogramNumber);
                            var concentration = analytesFromChromatogram == null ? 0d : analytesFromChromatogram.ConcMass;

                            componentRow.AddCell(concentration, reportFormat);

                            // A missing chromatogram adds 0. Example: chromatograms #3 and #5 with
                            // rows 1.0/1.2 and 0.5/0.4 leave the array as {1.5, 1.6}.
                            averageConcentrationByComponentNumber[i] += concentration;
                            i++;
                        }

                        var averageConcentration = firstAnalyte.ConcMass2.Value;
                        componentRow.AddCell(averageConcentration, reportFormat);

                        // The grand total sums the per-component averages, not the column totals.
                        totalAverageConcentration += averageConcentration;
                        Cell acceptabilityCell, repeatabilityLimitCell;
                        string resultText;

                        if (firstAnalyte.IsValidRepeatabilityLimit)
                        {
                            if (firstAnalyte.Acceptability > firstAnalyte.RepeatabilityLimit)
                            {
                                acceptabilityCell = new Cell(firstAnalyte.Acceptability, CellStyle.CommonRedBold, reportFormat);
                                resultText = Properties.Resources.Distillation_Repeatability_Unacceptable;
                            }
                            else
                            {
                                acceptabilityCell = new Cell(firstAnalyte.Acceptability, CellStyle.Common, reportFormat);
                                resultText = Properties.Resources.Distillation_Repeatability_Acceptable;
                            }

                            repeatabilityLimitCell = new Cell(firstAnalyte.RepeatabilityLimit, reportFormat);
                        }
                        else
                        {
                            acceptabilityCell = new Cell("- ", CellStyle.CommonItalic, "R");
                            repeatabilityLimitCell = new Cell("- ", CellStyle.CommonItalic, "R");
                            resultText = Properties.Resources.Distillation_Repeatability_Unnormed;
                        }

                        componentRow.AddCell(acceptabilityCell);
                        componentRow.AddCell(repeatabilityLimitCell);
                        componentRow.AddCell(resultText, "R");

                        table.Add(componentRow);
                    }
                }
            }


            if (!table.Any())
            {
                return null;
            }

            // The total row holds column sums, the summed averages and three empty cells, so it
            // spans the same N + 5 columns as the header for N chromatograms.
            var totalRow = new Cells();
            totalRow.AddCell(Properties.Resources.CommonTotal, CellStyle.TotalBold, "R");

            foreach (var averageConcentration in averageConcentrationByComponentNumber)
            {
                totalRow.AddCell(averageConcentration, reportFormat);
            }

            totalRow.AddCell(totalAverageConcentration, reportFormat);
            totalRow.AddCell(string.Empty, "R");
            totalRow.AddCell(string.Empty, "R");
            totalRow.AddCell(string.Empty, "R");

            table.Add(totalRow);

            var simpleHeaders = new List<string>();
            simpleHeaders.Add(Properties.Resources.CommonComponent + "\\" + Properties.Resources.CommonGroup);
            simpleHeaders.AddRange(chromatogramNumbersMap.Select(num => string.Format("#{0}", num)));
            simpleHeaders.Add(Properties.Resources.CommonAverage);
            simpleHeaders.Add(Properties.Resources.Distillation_Repeatability_Acceptability);
            simpleHeaders.Add(Properties.Resources.Distillation_Repeatability_RepeatabilityLimit);
            simpleHeaders.Add(Properties.Resources.Distillation_Repeatability_AccepatbleRating);

            var channelNames = components
                .Select(c => c.ChannelName)
                .Distinct();

            // Channel names are joined with "/ " here, unlike the " / " separator used in the DG
            // repeatability header.
            var additionalHeaders = Enumerable
                .Repeat(string.Join("/ ", channelNames), simpleHeaders.Count)
                .ToList();

            var subSection = new ReportSubSection
            {
                Id = "RepDc",
                Name = Properties.Resources.DistillationReportSections_DegassedCondensateRepeatability,
                Style = TableStyle.ContentWithHeaders,
                SimpleHeaders = simpleHeaders,
                AdditionalHeaders = additionalHeaders,
                Table = table,
            };

            return subSection;
        }
        /// <summary>
        /// Builds the DC sulfur composition table from sulfur-bearing DcS components, with the same
        /// row rules and totals as the DG sulfur table but no molar-mass row. Range text comes from
        /// RangeInfoCorrectedConcMass2. Returns null when no component has sulfur.
        /// </summary>
        private ReportSubSection GetDcSulfurCompositionSubSection(IEnumerable<StoGazprom56_Component> dcSComponents, double density,
            StoGazprom56_Config config)
        {
            var components = new List<StoGazprom56_Component>();
            components.AddRange(dcSComponents.Where(c => c.CTFData.HasSulfur));

            if (components.Count() < 1)
            {
                return null;
            }

            var table = new ReportTable();
            var roundFormat = ReportExt.IsNotRound ? "R" : config.RoundFormat;
            var roundDelta = "{0:" + roundFormat + "} ± {1:" + roundFormat + "}";

            DeltaValue totalMassFraction = new DeltaValue();
            Cell totalMassFractionCell;
            double totalSulfurFraction = 0d;

            var orderedComponents = components.OrderBy(c => c.RefMolarMass);
            foreach (var componentName in orderedComponents.GroupBy(c => c.Name))
            {
                var component = orderedComponents.FirstOrDefault(c => c.Name == componentName.Key);
                if (component != null)
                {
                    string totalMassFractionString;
                    // Uncalibrated components keep a row with the not-found text and add nothing
                    // to either total.
                    if (component.IsNotEnoughCalibrationData)
                    {
                        totalMassFractionString = Properties.Resources.StoGazprom56CalibrationFunctionNotFound;
                        totalMassFractionCell = new Cell(totalMassFractionString, CellStyle.CommonRight, "R");
                    }
                    else
                    {
                        totalMassFraction += component.CorrectedConcMass2;

                        if (string.IsNullOrEmpty(component.RangeInfoCorrectedConcMass2))
                        {
                            totalMassFractionString = config.ShowAbsoluteErrors
                                ? string.Format(roundDelta, component.CorrectedConcMass2.Value, component.CorrectedConcMass2.Delta)
                                : component.CorrectedConcMass2.Value.ToString(roundFormat);
                        }
                        else
                            totalMassFractionString = component.RangeInfoCorrectedConcMass2;

                        totalMassFractionCell = new Cell(totalMassFractionString, CellStyle.CommonRight, "R");
                        totalSulfurFraction += component.SulfurFraction;
                    }

                    table.Add(new Cells(
                        component.RefName,
                        new Cell((double.IsNaN(component.RefMolarMass) ? 0d : component.RefMolarMass).ToString(roundFormat), CellStyle.CommonRight, "R"),
                        totalMassFractionCell));
                }
            }

            if (!table.Any())
            {
                return null;
            }

            totalMassFractionCell = new Cell(totalMassFraction.Value, CellStyle.CommonRight, roundFormat);
            table.Add(new Cells(
                new Cell(Properties.Resources.CommonTotal, CellStyle.TotalBold, "R"),
                string.Empty,
                totalMassFractionCell));

            var totalSulfurFractionCell = new Cell(totalSulfurFraction, CellStyle.CommonRight, RoundValueFormat);
            table.Add(new Cells(
                Properties.Resources.Distillation_Composition_MassFractionOfTotalSulfur,
                totalSulfurFractionCell,
                string.Empty));

            // Density shows a dash when NaN or exactly zero.
            var densityCell = double.IsNaN(density) || (density == 0)
                ? new Cell("-", CellStyle.CommonRight, "R")
                : new Cell(density, CellStyle.CommonRight, RoundValueFormat);

            table.Add(new Cells(
                Properties.Resources.Distillation_Composition_Density,
                densityCell,
                string.Empty));

            var firstColumnName = Properties.Resources.CommonComponent + "\\" + Properties.Resources.CommonGroup;

            var subSection = new ReportSubSection
            {
                Id = "GrCompDc",
                Name = Properties.Resources.DistillationReportSections_DCSulfurComposition,
                Style = TableStyle.ContentWithHeaders,
                SimpleHeaders = new List<string>() {
                    firstColumnName,
                    Properties.Resources.Distillation_Composition_MolecularMass,
                    Properties.Resources.Distillation_Composition_Mass
                },
                AdditionalHeaders = new List<string>() {
                    firstColumnName,
                    Properties.Resources.Distillation_Composition_MolecularMass,
                    Properties.Resources.Distillation_Composition_ContentOfGroups
                },
                Table = table,
            };

            return subSection;
        }

        /// <summary>
        /// Builds the UGC sulfur summary: one row per UGC component, with no grouping by name and
        /// no calibration check, ordered by reference molar mass and showing its mass fraction.
        /// Then come totals of mass fraction and sulfur fraction and a density row that is always a
        /// dash. Returns null for an empty list.
        /// </summary>
        private ReportSubSection GetUgcSulfurCompositionSubSection(IEnumerable<StoGazprom56_UgcComponent> ugcComponents,
            StoGazprom56_Config config)
        {
            if (ugcComponents.Count() < 1)
            {
                return null;
            }

            var table = new ReportTable();
            var roundFormat = ReportExt.IsNotRound ? "R" : config.RoundFormat;
            var roundDelta = "{0:" + roundFormat + "} ± {1:" + roundFormat + "}";

            DeltaValue totalMassFraction = new DeltaValue();
            Cell totalMassFractionCell;
            double totalSulfurFraction = 0d;

            foreach (var component in ugcComponents.OrderBy(c => c.RefMolarMass))
            {
                {
                    totalMassFraction += component.UgcConcMass2;

                    // Range info, when present, replaces the number; otherwise absolute-error mode
                    // shows "value ± delta" and the default shows the rounded value.
                    var totalMassFractionString = string.IsNullOrEmpty(component.RangeInfo)
                        ? config.ShowAbsoluteErrors
                            ? string.Format(roundDelta, component.UgcConcMass2.Value, component.UgcConcMass2.Delta)
                            : component.UgcConcMass2.Value.ToString(roundFormat)
                        : component.RangeInfo;

                    totalMassFractionCell = new Cell(totalMassFractionString, CellStyle.CommonRight, "R");
                    totalSulfurFraction += component.UgcSulfurFraction;

                    table.Add(new Cells(
                        component.RefName,
                        new Cell((double.IsNaN(component.RefMolarMass) ? 0d : component.RefMolarMass).ToString(roundFormat), CellStyle.CommonRight, "R"),
                        totalMassFractionCell));
                }
            }

            if (!table.Any())
            {
                return null;
            }

            totalMassFractionCell = new Cell(totalMassFraction.Value, CellStyle.CommonRight, roundFormat);
            table.Add(new Cells(
                new Cell(Properties.Resources.CommonTotal, CellStyle.TotalBold, "R"),
                string.Empty,
                totalMassFractionCell));

            var totalSulfurFractionCell = new Cell(totalSulfurFraction, CellStyle.CommonRight, RoundValueFormat);
            table.Add(new Cells(
                Properties.Resources.Distillation_Composition_MassFractionOfTotalSulfur,
                totalSulfurFractionCell,
                string.Empty));

            // No UGC density is passed in, so this row always shows a dash.
            var densityCell = new Cell("-", CellStyle.CommonRight, "R");
            table.Add(new Cells(
                Properties.Resources.Distillation_Composition_Density,
                densityCell,
                string.Empty));

            var firstColumnName = Properties.Resources.CommonComponent + "\\" + Properties.Resources.CommonGroup;

            var subSection = new ReportSubSection
            {
                Id = "GrCompUgc",
                Name = Properties.Resources.DistillationReportSections_UGCSulfurComposition,
                Style = TableStyle.ContentWithHeaders,
                SimpleHeaders = new List<string>() {
                    firstColumnName,
                    Properties.Resources.Distillation_Composition_MolecularMass,
                    Properties.Resources.Distillation_Composition_Mass
                },
                AdditionalHeaders = new List<string>() {
                    firstColumnName,
                    Properties.Resources.Distillation_Composition_MolecularMass,
                    Properties.Resources.Distillation_Composition_ContentOfGroups
                },
                Table = table,
            };

            return subSection;
        }

        /// <summary>
        /// Builds the detailed UGC sulfur balance. For each component it shows sulfur mass,
        /// component mass, sulfur fraction and mass fraction in the degassing gas, the degassed
        /// condensate and the unstable condensate: twelve numeric columns in three blocks of four.
        /// A total row sums every column. All values use the instance RoundValueFormat, and the
        /// result is null for an empty list.
        /// </summary>
        private ReportSubSection GetDetailedUgcSulfurCompositionSubSection(IEnumerable<StoGazprom56_UgcComponent> ugcComponents,
            StoGazprom56_Config config)
        {
            if (ugcComponents.Count() < 1)
            {
                return null;
            }

            var table = new ReportTable();

            // Twelve running sums, one per numeric column, kept in the same order as each row's
            // cells and the headers.
            double degassingGasSulfurMass = 0d, degassingGasMass = 0d, degassingGasSulfurFraction = 0d, degassingGasMassFraction = 0d;
            double degassedCondensateSulfurMass = 0d, degassedCondensateMass = 0d, degassedCondensateSulfurFraction = 0d, degassedCondensateMassFraction = 0d;
            double unstableGasCondensateSulfurMass = 0d, unstableGasCondensateMass = 0d, unstableGasCondensateSulfurFraction = 0d, unstableGasCondensateMassFraction = 0d;

            // Rows follow ascending RefMolarMass, and every component gets a row.
            foreach (var component in ugcComponents.OrderBy(c => c.RefMolarMass))
            {
                {
                    degassingGasSulfurMass += component.DgSulfurMass;
                    degassingGasMass += component.DgMass;
                    degassingGasSulfurFraction += component.DgSulfurFraction;
                    degassingGasMassFraction += component.DgConcMass2.Value;

                    degassedCondensateSulfurMass += component.DcSulfurMass;
                    degassedCondensateMass += component.DcMass;
                    degassedCondensateSulfurFraction += component.DcSulfurFraction;
                    degassedCondensateMassFraction += component.DcConcMass2.Value;

                    unstableGasCondensateSulfurMass += component.UgcSulfurMass;
                    unstableGasCondensateMass += component.UgcMass;
                    unstableGasCondensateSulfurFraction += component.UgcSulfurFraction;
                    unstableGasCondensateMassFraction += component.UgcConcMass2.Value;

                    table.Add(new Cells(
                        component.RefName,
                        component.DgSulfurMass.ToString(RoundValueFormat),
                        component.DgMass.ToString(RoundValueFormat),
                        component.DgSulfurFraction.ToString(RoundValueFormat),
                        component.DgConcMass2.Value.ToString(RoundValueFormat),
                        component.DcSulfurMass.ToString(RoundValueFormat),
                        component.DcMass.ToString(RoundValueFormat),
                        component.DcSulfurFraction.ToString(RoundValueFormat),
                        component.DcConcMass2.Value.ToString(RoundValueFormat),
                        component.UgcSulfurMass.ToString(RoundValueFormat),
                        component.UgcMass.ToString(RoundValueFormat),
                        component.UgcSulfurFraction.ToString(RoundValueFormat),
                        component.UgcConcMass2.Value.ToString(RoundValueFormat)));
                }
            }

            if (!table.Any())
            {
                return null;
            }

            // Totals are plain column sums; two components with DG sulfur masses 0.2 and 0.3 give
            // 0.5 in the first numeric column.
            table.Add(new Cells(
                new Cell(Properties.Resources.CommonTotal, CellStyle.TotalBold, "R"),
                degassingGasSulfurMass.ToString(RoundValueFormat),
                degassingGasMass.ToString(RoundValueFormat),
                degassingGasSulfurFraction.ToString(RoundValueFormat),
                degassingGasMassFraction.ToString(RoundValueFormat),
                degassedCondensateSulfurMass.ToString(RoundValueFormat),
                degassedCondensateMass.ToString(RoundValueFormat),
                degassedCondensateSulfurFraction.ToString(RoundValueFormat),
                degassedCondensateMassFraction.ToString(RoundValueFormat),
                unstableGasCondensateSulfurMass.ToString(RoundValueFormat),
                unstableGasCondensateMass.ToString(RoundValueFormat),
                unstableGasCondensateSulfurFraction.ToString(RoundValueFormat),
                unstableGasCondensateMassFraction.ToString(RoundValueFormat)));

            // The second header row labels each four-column block with its phase, so the thirteen
            // columns read: component, then the DG, DC and UGC blocks.
            var subSection = new ReportSubSection
            {
                Id = "GrCompDetail",
                Name = Properties.Resources.DistillationReportSections_UGCDetailedSulfurComposition,
                Table = table,
                Style = TableStyle.ContentWithHeaders,
                SimpleHeaders = new List<string>() {
                    Properties.Resources.CommonComponent,
                    Properties.Resources.Distillation_Composition_MassOfSulfur,
                    Properties.Resources.Distillation_Composition_MassOfComponent,
                    Properties.Resources.Distillation_Composition_MassFractionOfSulfur,
                    Properties.Resources.Distillation_Composition_MassFractionOfComponent,
                    Properties.Resources.Distillation_Composition_MassOfSulfur,
                    Properties.Resources.Distillation_Composition_MassOfComponent,
                    Properties.Resources.Distillation_Composition_MassFractionOfSulfur,
                    Properties.Resources.Distillation_Composition_MassFractionOfComponent,
                    Properties.Resources.Distillation_Composition_MassOfSulfur,
                    Properties.Resources.Distillation_Composition_MassOfComponent,
                    Properties.Resources.Distillation_Composition_MassFractionOfSulfur,
                    Properties.Resources.Distillation_Composition_MassFractionOfComponent
                },
                AdditionalHeaders = new List<string>() {
                    Properties.Resources.CommonComponent,
                    Properties.Resources.Distillation_Composition_DegassingGas,
                    Properties.Resources.Distillation_Composition_DegassingGas,
                    Properties.Resources.Distillation_Composition_DegassingGas,
                    Properties.Resources.Distillation_Composition_DegassingGas,
                    Properties.Resources.Distillation_Composition_DegassedCondensate,
                    Properties.Resources.Distillation_Composition_DegassedCondensate,
                    Properties.Resources.Distillation_Composition_DegassedCondensate,
                    Properties.Resources.Distillation_Composition_DegassedCondensate,
                    Properties.Resources.Distillation_Composition_UnstableGasCondensate,
                    Properties.Resources.Distillation_Composition_UnstableGasCondensate,
                    Properties.Resources.Distillation_Composition_UnstableGasCondensate,
                    Properties.Resources.Distillation_Composition_UnstableGasCondensate,
                }
            };

            return subSection;
        }

        /// <summary>
        /// Builds a two-column label/value table of gas factor, DC mass, DG volume and DG density,
        /// all read from GasFactorCharacteristics and formatted with RoundValueFormat.
        /// </summary>
        private ReportSubSection GasFactorCalculation(StoGazprom56_Result result)
        {
            var subSection = new ReportSubSection
            {
                Id = "AddCalc",
                Name = Properties.Resources.DistillationReportSections_GasFactorCalculation,
                Style = TableStyle.Content,
                Table = new ReportTable(),
            };

            var reportFormat = RoundValueFormat;
            var characteristics = result.GasFactorCharacteristics;

            var gasFactor = characteristics.GasFactor;
            subSection.Table.Add(new Cells(new[] {
                    new Cell(Properties.Resources.DistillationGasFactor, "R"),
                    new Cell(gasFactor, reportFormat),
                }));

            var massDc = characteristics.DcMass;
            subSection.Table.Add(new Cells(new[] {
                    new Cell(Properties.Resources.DistillationMassDc, "R"),
                    new Cell(massDc, reportFormat),
                }));

            var volumeDg = characteristics.DgVolume;
            subSection.Table.Add(new Cells(new[] {
                    new Cell(Properties.Resources.DistillationVolumeDg, "R"),
                    new Cell(volumeDg, reportFormat),
                }));

            // A NaN DG density is printed as 0 here, whereas the composition tables show a dash
            // for the same value.
            var densityDg = double.IsNaN(characteristics.DgDensity) ? 0d : characteristics.DgDensity;
            subSection.Table.Add(new Cells(new[] {
                    new Cell(Properties.Resources.DistillationDensityDg, "R"),
                    new Cell(densityDg, reportFormat),
                }));

            return subSection;
        }
    }
}
