/*
 * Builds a report for a natural gas calculation by filling named tables one after another. Each
 * table is opened with SelectTable, its columns are declared with AddColumn, and each AddRow
 * passes values in the same order the columns were added. BuildReportBody fixes the order of the
 * steps: common parameters and sample chromatograms, then the optimal graduation tables, then the
 * GSO, probe and gas composition tables, then one row of summary remarks, and last the gas
 * property tables from the inherited Calc31369 results. The public properties are not set in this
 * class and must be assigned before building. Private string fields carry texts from earlier steps
 * to WriteVariousResults, so that step must run after the steps that fill them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Rennodex.Auxiliary;
using Rennodex.Auxiliary.Collections;
using Rennodex.Auxiliary.Mathematic;
using Rennodex.Auxiliary.Text;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using static Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.PartsCalc;
using Rennodex.NaturalGas.Calculations.GOST31371P1_2.IO.Reporting;
using Rennodex.NaturalGas.Calculations.GOST31371P1_2.UI.Design;
using Rennodex.NaturalGas.Calculations.GOST31371P7.IO.Reporting;
using Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Design;
using Rennodex.NaturalGas.UI.Design;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2.IO.Reporting
{
    /// <summary>
    /// Extends the 31369 report builder with graduation, GSO and probe tables, and reuses the base
    /// class's Options, SetupData, Reference and Calc31369.
    /// </summary>
    public class XmlReportBuilderCalc31371P1_2 : XmlReportBuilderCalc31369
    {
        /// <summary>
        /// Typed view of Options for the preset fields that only this report reads; assigned at the
        /// start of BuildReportBody.
        /// </summary>
        private CalculationPreset71P1_2 _options;
        /// <summary>
        /// Text form of the GSO outlier criterion, set in __AddCommonParameters and written again
        /// by WriteVariousResults.
        /// </summary>
        private string sEjectCheckAnalyzeGSO;
        /// <summary>
        /// Text form of the probe outlier criterion; set and reused in the same way as the GSO
        /// text.
        /// </summary>
        private string sEjectCheckAnalyzeProbe;
        /// <summary>
        /// Starts empty, so the summary row gets an empty cell when every component has uncertainty
        /// in all chromatograms.
        /// </summary>
        private string _remark = string.Empty;
        /// <summary>
        /// Per-component notes on the optimal graduation input; built at the end of
        /// WriteOptimalGraduation.
        /// </summary>
        private string _compFullString = string.Empty;
        /// <summary>
        /// GSO warnings, left empty unless there are remarks, out-of-range concentrations or
        /// out-of-range levels.
        /// </summary>
        private string _gsoWarnings = string.Empty;
        /// <summary>
        /// Gas composition warnings; every part appended to it ends with a newline.
        /// </summary>
        private string _gasCompositionWarnings = string.Empty;

        public EjectCheck EjectCheckAnalyzeGSO { get; internal set; }
        public EjectCheck EjectCheckAnalyzeProbe { get; internal set; }
        /// <summary>
        /// Chromatograms listed as the source of the optimal dependence.
        /// </summary>
        public InjectionList GradEsListR { get; internal set; }
        /// <summary>
        /// Graduated components of the optimal equation; they are matched by name against
        /// InjComponentsFull when the coefficients table is written.
        /// </summary>
        public GraduatedComponentList GradComps { get; internal set; }
        /// <summary>
        /// Graduated components from the GSO analysis; only the first graduation level of each one
        /// is reported.
        /// </summary>
        public GraduatedComponentList GradCompsGSO { get; internal set; }
        /// <summary>
        /// Graduated components from the probe analysis; only the first graduation level of each
        /// one is reported.
        /// </summary>
        public GraduatedComponentList GradCompsProbe { get; internal set; }
        public Injection OptimalIjection { get; internal set; }
        /// <summary>
        /// Full component list of the injection; each entry gets exactly one row in the
        /// coefficients table.
        /// </summary>
        public Injection.ComponentList InjComponentsFull { get; internal set; }
        public bool EquallyR { get; internal set; }
        public bool EquallyRGSO { get; internal set; }
        public bool EquallyRProbe { get; internal set; }
        public InjectionList GSOList { get; internal set; }
        public InjectionList GradEsList { get; internal set; }
        /// <summary>
        /// Ungrouped calculated components, used for GSO range checks, for composition warnings
        /// and, when group summation is off, for the gas composition rows.
        /// </summary>
        public CalcCalibrComponents ComponentList { get; internal set; }
        /// <summary>
        /// Grouped components, written instead of ComponentList when group summation is on.
        /// </summary>
        public CalcCalibrComponents GrouppedList { get; internal set; }
        /// <summary>
        /// Indirect convergence values; they are read without a null check, so this property must
        /// be set before building.
        /// </summary>
        public GasConvergenceKosv Calc31369Kosv { get; internal set; }
        
        protected override string GetReportToken()
        {
            // Fixed token that the base builder uses for this report kind.
            return "NaturalGas2.Calc31371.1-2";
        }

        protected override void BuildReportBody()
        {
            // The remaining steps read _options, so the cast has to come first.
            _options = (CalculationPreset71P1_2)(object)Options;
            // Must run before WriteVariousResults, because it fills sEjectCheckAnalyzeGSO and
            // sEjectCheckAnalyzeProbe.
            __AddCommonParameters();
            // Fills _remark and _compFullString.
            WriteOptimalGraduation();
            // Fills _gsoWarnings and _gasCompositionWarnings.
            __WriteComponentAnalyzeResult();
            // Writes every carried text in a single row, so it comes after the steps that build
            // those texts.
            WriteVariousResults();
            __WriteCalc31369Data();
        }

        protected void __AddCommonParameters()
        {
            // Columns are declared in the same order as the 26 values passed to AddRow below;
            // adding or removing a column means changing both lists at the same position.
            SelectTable("Параметры");
            AddColumn("Лаборатория", typeof(string), true, false);
            AddColumn("Номер протокола", typeof(string), true, false);
            AddColumn("Дата отбора пробы", typeof(DateTime), false, false);
            AddColumn("Точка отбора пробы", typeof(string), false, false);
            AddColumn("Идентификация баллона", typeof(string), false, false);
            AddColumn("Справочные данные", typeof(string), true, false);
            AddColumn("Тип коррекции", typeof(string), true, false);
            AddColumn("Доверительная вероятность", typeof(string), true, false);
            AddColumn("Критерий проверки на выбросы градуировки", typeof(string), true, false);
            AddColumn("Критерий проверки на выбросы анализа", typeof(string), true, false);
            AddColumn("Суммировать по группам", typeof(string), true, false);
            AddColumn("Исправлять уравнения регрессии", typeof(string), true , false);
            AddColumn("Тип измерений", typeof(string), true, false);
            AddColumn("Единицы измерений", typeof(string), true, false);
            AddColumn("Версия программы", typeof(string), true, false);
            AddColumn("Проект", typeof(string), true, false);
            AddColumn("Дата выполнения расчета", typeof(string), true, false);
            AddColumn("Комментарии", typeof(string), true, false);
            AddColumn("Округление", typeof(int), true, false);
            AddColumn("Оператор", typeof(string), true, false);
            AddColumn("Выводить исходные данные", typeof(bool), true, false);
            AddColumn("Выводить расчёт ИСО 6976", typeof(bool), true, false);
            AddColumn("Отчет контроля стабильности", typeof(string), false, false);
            AddColumn("Отчет прослеживаемости ЭС", typeof(string), false, false);
            AddColumn("Отчет периодичности градуировки", typeof(string), false, false);
            AddColumn("Карты градуировочных зависимостей", typeof(string), false, false);

            // A single criterion converter is reused for the training criterion and for both
            // analysis criteria.
            var ejectCheckConverter = new EjectCheckTypeConverter();
            var booleanConverter = new TypeConverterBoolean();
            // The converted texts are kept in fields because they go both into this row and into
            // the summary row.
            sEjectCheckAnalyzeGSO = (string) ejectCheckConverter.ConvertTo(EjectCheckAnalyzeGSO, typeof (string));
            sEjectCheckAnalyzeProbe = (string)ejectCheckConverter.ConvertTo(EjectCheckAnalyzeProbe, typeof(string));
            // The cylinder identification joins the Sample names of all used injections with "; ".
            // The reference data cell holds a fixed word when no set path is given and otherwise
            // only the file name. The analyst comes from the first used injection, and the cell is
            // empty if that entry is null. Checklist paths get a space after each separator, so
            // "a;b" becomes "a; b".
            AddRow(Options.LaboratoryName, 
                Options.ProtocolNumber,
                Options.SamplingDate,
                Options.SamplingPlace,
                Formatter.Format(SetupData.SetupResult.InjectionsUsed, "; ", injection => injection.Sample, true),
                string.IsNullOrEmpty(Options.ReferenceSetPath) ? "Стандартный" : Path.GetFileName(Options.ReferenceSetPath),
                (new AirCorrectModeTypeConverter()).ConvertTo(Options.AirCorrectionMode, typeof(string)),
                (new AlphaTypeConverter()).ConvertTo(_options.AlphaSize, typeof(string)), 
                ejectCheckConverter.ConvertTo(_options.EjectCheckGrad, typeof(string)),
                EjectCheckAnalyzeGSO == EjectCheckAnalyzeProbe ? sEjectCheckAnalyzeGSO :
                string.Format("{0} / {1}", sEjectCheckAnalyzeGSO, sEjectCheckAnalyzeProbe),
                booleanConverter.ConvertTo(
                    _options.DoGroupSummation, typeof(string)),
                booleanConverter.ConvertTo(_options.CorrectInAnalytic, typeof(string)),
                CalcCalibrComponent.EquallyPredef ? 
                "Измерения равноточные" : "Измерения неравноточные",
                (new PartUnitsTypeConverter()).ConvertTo(_options.AmountPartUnits, typeof(string)),
                SetupData.ProgramVersion, Options.RecentProjectPath, DateTime.Now.ToString(), Options.Comments,
                Options.ReportRoundLength, SetupData.SetupResult.InjectionsUsed[0] != null ? SetupData.SetupResult.InjectionsUsed[0].Analyst : string.Empty, Options.ReportShowSource,
                Options.ReportShowComposite, Options.StabilityReportPath, Options.TraceabilityReportPath, 
                Options.GraduationReportPath, Options.CalibrationChecklistsPaths.Replace(";", "; "));

            // One row per used injection, in the layout from FillChromTable.
            SelectTable("Хроматограммы пробы");
            FillChromTable();
            foreach (var chrom in SetupData.SetupResult.InjectionsUsed)
                AddRow(chrom.Identifier, chrom.Sample, chrom.SamplingPlace, chrom.Analyst, chrom.InjectionTime, chrom.AnalysisNumber,
                       chrom.ProbeNumber);
         }

            /// <summary>
            /// Declares the seven-column chromatogram layout shared by four tables. The row writers
            /// pass Identifier, Sample, SamplingPlace, Analyst, InjectionTime, AnalysisNumber and
            /// ProbeNumber in exactly this order.
            /// </summary>
            private void FillChromTable()
            {
                AddColumn("ID", typeof(string), true, true);
                AddColumn("Название", typeof(string), true, false);
                AddColumn("Место отбора", typeof(string), true, false);
                AddColumn("Оператор", typeof(string), true, false);
                AddColumn("Время", typeof(DateTime), true, false);
                AddColumn("Номер анализа", typeof(int), true, false);
                AddColumn("Номер", typeof(int), true, false);
            }

            /// <summary>
            /// Writes the optimal graduation tables: source chromatograms, components, level data,
            /// raw responses, the optimal chromatogram and the coefficient comparison. It also
            /// leaves the uncertainty remark in _remark and the per-component notes in
            /// _compFullString.
            /// </summary>
            private void WriteOptimalGraduation()
            {
                SelectTable("Хроматограммы для построения оптимальной зависимости");
                    FillChromTable();
                    foreach (var chrom in GradEsListR)
                        AddRow(chrom.Identifier, chrom.Sample, chrom.SamplingPlace, chrom.Analyst, chrom.InjectionTime,
                               chrom.AnalysisNumber, chrom.ProbeNumber);

                SelectTable("Компоненты оптимального уравнения");
                    AddColumn("Название", typeof(string), true, true);
                    AddColumn("Единицы", typeof(string), false, false);
                    AddColumn("Замечание", typeof(string), false, false);

                // A null remark becomes an empty cell, and "<BR>" markers become line breaks.
                foreach (var gc in GradComps)
                    AddRow(gc.Name, gc.Unit, gc.Remark == null ? string.Empty : gc.Remark.Replace("<BR>", "\n"));

                SelectTable("Исходные данные компонентов оптимального уравнения");
                    AddColumn("Название", typeof(string), true, false);
                    AddColumn("Концентрация", typeof(double), false, false);
                    AddColumn("Неопределенность", typeof(string), false, false);
                    AddColumn("Фактическое значение", typeof(double), false, false);
                    AddColumn("Критическое значение", typeof(double), false, false);
                    AddColumn("Примечание", typeof(string), false, false);
                    AddColumn("Округление значений статистики", typeof(int), true, false);
                    AddColumn("Слишком мало отсчетов", typeof(bool), true, false);
                    AddColumn("Не принадлежит участку монотонности", typeof(bool), true, false);

                string uncertStr;
                StringBuilder uncertBuilder;

                // One row per graduation level of each component, so a component with three levels
                // gives three rows.
                foreach (var gc in GradComps)
                    foreach (var gl in gc.GradLevels)
                    {
                        // A single uncertainty is shown as its value, or "-" if it is NaN. Several
                        // values are shown one per line, so [0.1, NaN, 0.2] becomes "0.1\n-\n0.2".
                        // An empty list falls into the loop branch and gives an empty string.
                        if (gl.Uncertainty.Count == 1)
                        {
                            uncertStr = double.IsNaN(gl.Uncertainty[0]) ? "-" : gl.Uncertainty[0].ToString();
                        }
                        else
                        {
                            uncertBuilder = new StringBuilder();
                            for (int i = 0; i < gl.Uncertainty.Count; i++)
                            {
                                double unc = gl.Uncertainty[i];
                                uncertBuilder.Append(double.IsNaN(unc) ? "-" : unc.ToString());
                                // The newline goes between values and not after the last one.
                                if (i != gl.Uncertainty.Count - 1)
                                    uncertBuilder.Append("\n");    
                            }

                            uncertStr = uncertBuilder.ToString();
                        }

                        // IsMonotChecked is an integer, and any non-zero value sets the
                        // monotonic-region flag.
                        AddRow(gc.Name, gl.Concentration, uncertStr, 
                            gl.Fact, gl.Krit, gl.Prim, gl.KritRound, gl.LevelTooSmall, gl.IsMonotChecked != 0);
                    }

                SelectTable("Отклики в исходных данных компонентов оптимального уравнения");
                    AddColumn("Название", typeof(string), true, false);
                    AddColumn("Концентрация", typeof(double), false, false);
                    AddColumn("Количество", typeof(double), true, false);
                    AddColumn("Отклик", typeof(double), true, false);

                // One row per reading. Volumes and ResponcesAsIs are read at the same index up to
                // LevelLen, so both need at least LevelLen entries.
                foreach (var gc in GradComps)
                    foreach (var gl in gc.GradLevels)
                        for (int i = 0; i < gl.LevelLen; i++)
                            AddRow(gc.Name, gl.Concentration, gl.Volumes[i], gl.ResponcesAsIs[i]);

                SelectTable("Хроматограмма оптимальной зависимости");
                
                FillChromTable();

                // OptimalIjection is read without a null check and gives a single row.
                AddRow(OptimalIjection.Identifier, OptimalIjection.Sample, OptimalIjection.SamplingPlace, OptimalIjection.Analyst, 
                    OptimalIjection.InjectionTime, OptimalIjection.AnalysisNumber, OptimalIjection.ProbeNumber);

                // Each row puts the injection's own FunctionFactors (Source) next to the factors
                // found for the matching graduated component (Calced), with one equality flag for
                // each of the four coefficients.
                SelectTable("Коэффициенты уравнения оптимальной зависимости");
                AddColumn("Компонент", typeof (string), true, true);
                AddColumn("K0_Source", typeof (double), false, false);
                AddColumn("K1_Source", typeof (double), false, false);
                AddColumn("K2_Source", typeof (double), false, false);
                AddColumn("K3_Source", typeof (double), false, false);
                AddColumn("K0_Calced", typeof (double), false, false);
                AddColumn("K1_Calced", typeof (double), false, false);
                AddColumn("K2_Calced", typeof (double), false, false);
                AddColumn("K3_Calced", typeof (double), false, false);
                AddColumn("K0_Одинаковы", typeof (bool), true, false);
                AddColumn("K1_Одинаковы", typeof (bool), true, false);
                AddColumn("K2_Одинаковы", typeof (bool), true, false);
                AddColumn("K3_Одинаковы", typeof (bool), true, false);
                AddColumn("Примечания", typeof (string), false, false);

                // factors and eqFactors are declared outside the loop and both are reset each
                // pass, so a component with no matching graduation reports NaN coefficients.
                var factors = new double[] {double.NaN, double.NaN, double.NaN, double.NaN};
                var eqFactors = new bool[] {true, true, true, true};
                var concComps = new List<GraduatedComponent>();
                // There are four cases. A component with a Standart is determined indirectly and
                // keeps NaN factors. Without graduation it gets the "graduation absent" remark.
                // With graduation but no graduated component matching by name, it keeps NaN
                // factors and an empty remark. With a match, it copies the factors and builds the
                // remark from flags.
                for (int i = 0; i < InjComponentsFull.Count; i++)
                {
                    eqFactors[0] = true;
                    eqFactors[1] = true;
                    eqFactors[2] = true;
                    eqFactors[3] = true;
                    factors[0] = factors[1] = factors[2] = factors[3] = double.NaN;
                    var injComp = InjComponentsFull[i];
                    var sRemark = string.Empty;
                    if (injComp.Standart == null)
                    {
                        if (injComp.Graduation.Length > 0)
                        {
                            var gradComp = GradComps.Find(gc => Reference.NamesEquals(gc.Name, injComp.Name));
                            if (gradComp != null)
                            {
	                            // Each flag that is set adds a line. The length check puts "\n"
	                            // only between lines, so IsMonot being false plus TooLittleSource
	                            // being true gives two lines with no leading or trailing newline.
	                            var sBuilder = new StringBuilder();
	                            if (gradComp.FindPower == 0)
	                            {
	                                if (sBuilder.Length > 0)
	                                    sBuilder.Append("\n");
	                                sBuilder.Append("Зависимость отсутствует");
	                            }
	                            if (!gradComp.IsMonot)
	                            {
	                                if (sBuilder.Length > 0)
	                                    sBuilder.Append("\n");
	                                sBuilder.Append(
	                                    "Градуировочная функция не монотонная в диапазоне градуировки. Измерительная система непригодна для использования");
	                            }
	                            if (gradComp.CoefsUnEqual)
	                            {
	                                if (sBuilder.Length > 0)
	                                    sBuilder.Append("\n");
	                                sBuilder.Append(
	                                    "Оптимальное уравнение регрессии не соответствует программе Хроматэк Аналитик");
	                            }
	                            if (gradComp.TooLittleSource)
	                            {
	                                if (sBuilder.Length > 0)
	                                    sBuilder.Append("\n");
	                                sBuilder.Append("Недостаточно данных для расчёта");
	                            }

	                            sRemark = sBuilder.ToString();
	                            
                                // All four found factors are copied. Each index listed in
                                // UnEqNumbers clears its equality flag, so UnEqNumbers {2} marks
                                // only K2 as different.
                                for (int iFf = 0; iFf < 4; iFf++)
                                {
                                    factors[iFf] = gradComp.FindFactors[iFf];
                                    if (gradComp.UnEqNumbers.Contains(iFf))
                                        eqFactors[iFf] = false;
                                }
                                // Components with incomplete uncertainty are collected for the
                                // single remark built after the loop.
                                if (gradComp.NotFullUncert)
                                    concComps.Add(gradComp);
                            }
                        }
                        else sRemark = "Градуировка отсутствует";
                    }
                    else sRemark = string.Format("Определяется косвенно по компоненту {0}", injComp.Standart.Name);
                    AddRow(injComp.Name, injComp.FunctionFactors[0], injComp.FunctionFactors[1], injComp.FunctionFactors[2], injComp.FunctionFactors[3], 
                        factors[0], factors[1], factors[2], factors[3], eqFactors[0], eqFactors[1], eqFactors[2], eqFactors[3], sRemark);
                }

                // The remark has a fixed prefix, a singular or plural noun chosen by the count,
                // and then the names joined by ", ".
                if (concComps.Count > 0)
                {
                    var sBuilder = new StringBuilder();
                    sBuilder.AppendFormat("Неопределённость задана не во всех хроматограммах для ");
                    sBuilder.Append(concComps.Count == 1 ? "компонента " : "компонентов ");
                    foreach (var gc in concComps)
                        sBuilder.AppendFormat("{0}, ", gc.Name);
                    // Only the last two characters are replaced, so for components A and B the
                    // trailing "A, B, " becomes "A, B\n".
                    sBuilder.Replace(", ", "\n", sBuilder.Length - 2, 2);
                    _remark = sBuilder.ToString();
                }
                // A block is added only for a component that has a remark or at least one level
                // with a Prim note. The block header names the component, and the notes follow one
                // per line.
                var allMassive = new StringBuilder();
                foreach (var gc in GradComps)
                {
                    var sBuilder = new StringBuilder();
                    // Line-break markers in the remark are turned into real newlines, the same way
                    // as in the components table.
                    if(!string.IsNullOrEmpty(gc.Remark))
                        sBuilder.AppendFormat("{0}", gc.Remark.Replace("<BR>", "\n"));
                    if (gc.GradLevels.Exists(gl => !string.IsNullOrEmpty(gl.Prim)))
                    {
                        sBuilder.Append("Хроматограммы, не удовлетворяющие критерию проверки на выбросы:\n");
                        foreach (var gl in gc.GradLevels)
                        {
                            if (!string.IsNullOrEmpty(gl.Prim))
                                sBuilder.AppendFormat("{0}\n", gl.Prim);
                        }
                    }
                    if(sBuilder.Length != 0)
                        allMassive.AppendFormat("По входным данным компонента {0}:\n{1}\n", gc.Name, sBuilder);
                }
                _compFullString = allMassive.ToString();
            
        }

        /// <summary>
        /// Writes the GSO tables and the probe tables, then the final gas composition with the
        /// method letter and range flag for each component. Along the way it builds the GSO
        /// warnings and the composition warnings.
        /// </summary>
        private void __WriteComponentAnalyzeResult()
        {
            SelectTable("Хроматограммы ГСО");
                FillChromTable();
                foreach (var chrom in GSOList)
                    AddRow(chrom.Identifier, chrom.Sample, chrom.SamplingPlace, chrom.Analyst,
                        chrom.InjectionTime, chrom.AnalysisNumber, chrom.ProbeNumber);

            SelectTable("Состав ГСО");
                AddColumn("Компонент", typeof (string), true, true);
                AddColumn("Концентрация", typeof (double), false, false);
                AddColumn("Неопределенность", typeof(string), false, false);
                AddColumn("Фактическое значение", typeof(double), true, false);
                AddColumn("Критическое значение", typeof(double), true, false);
                AddColumn("Примечание", typeof (string), false, false);
                AddColumn("Округление значений статистики", typeof(int), true, false);
                AddColumn("Слишком мало отсчетов", typeof(bool), true, false);
                AddColumn("Не принадлежит участку монотонности", typeof(bool), true, false);
                AddColumn("За пределами диапазона измерений", typeof(bool), true, false);

            // concComps gathers GSO components outside the ES concentration range. allThere
            // becomes true if any GSO level lies outside its measurement range.
            var concComps = new List<GraduatedComponent>();
            var allThere = false;
            foreach (var gradComp in GradCompsGSO)
            {
                // Only the first graduation level is used, so every GSO component needs at least
                // one level.
                var gl = gradComp.GradLevels[0];
                string uncertStr;
                if (gl.Uncertainty.Count == 1)
                {
                    uncertStr = double.IsNaN(gl.Uncertainty[0]) ? "-" : gl.Uncertainty[0].ToString();
                }
                else
                {
                    var builder = new StringBuilder();
                    for (int i = 0; i < gl.Uncertainty.Count; i++)
                    {
                        double unc = gl.Uncertainty[i];
                        builder.Append(double.IsNaN(unc) ? "-" : unc.ToString());
                        if (i != gl.Uncertainty.Count - 1)
                            builder.Append("\n");    
                    }

                    uncertStr = builder.ToString();
                }
                // Flag for this row only; allThere keeps the overall result for the warning text.
                var yeah = false;
                // Without a base component matched by name, neither range check runs and the row
                // is not flagged.
                var baseComp = ComponentList.Find(c => Reference.NamesEquals(c.Name, gradComp.Name));
                
                if (baseComp != null)
                {
                    // The ES range check is skipped for components calculated from a single level.
                    // For an indirectly determined component, the range comes from its standard's
                    // concentrations.
                    if (!baseComp.IsSingleLevelCalced)
                    {
                        var concs = baseComp.ComponentStandart == null
                                        ? baseComp.OwnConcentrationsES
                                        : baseComp.ComponentStandart.OwnConcentrationsES;
                        // Example: ES concentrations {1.0, 5.0} and a predefined GSO concentration
                        // of 6.0 put the component into concComps.
                        var min = AuxCont.Minimum(concs);
                        var max = AuxCont.Maximum(concs);
                        if (gradComp.BaseComponent.ConcentrationPredefined < min ||
                            gradComp.BaseComponent.ConcentrationPredefined > max)
                            concComps.Add(gradComp);
                    }

                    // The level concentration is checked against the measurement range bounds,
                    // which are also used for the gas composition rows.
                    if (gl.Concentration < baseComp.ExtraMinConc || gl.Concentration > baseComp.ExtraMaxConc)
                    {
                        allThere = true;
                        yeah = true;
                    }
                }
                AddRow(gradComp.Name, gl.Concentration, uncertStr, gl.Fact, 
                    gl.Krit, gl.Prim, gl.KritRound, gl.LevelTooSmall, gl.IsMonotChecked != 0, yeah);
            }

            // The warning text is made of up to three parts: differing uncertainties,
            // concentrations outside the graduation range, and the measurement range note. It is
            // built only if at least one of them applies.
            var withRemark = GradCompsGSO.FindAll(gc => !string.IsNullOrEmpty(gc.Remark));
            if (withRemark.Count > 0 || concComps.Count > 0 || allThere)
            {
                var builder = new StringBuilder();
                if (withRemark.Count > 0)
                {
                    builder.AppendFormat("В хроматограммах заданы различные неопределённости для ");
                    builder.Append(withRemark.Count == 1 ? "компонента " : "компонентов ");
                    foreach (var gc in withRemark)
                        builder.AppendFormat("{0}, ", gc.Name);
                    // The last ", " becomes a newline, so every part ends on its own line.
                    builder.Replace(", ", "\n", builder.Length - 2, 2);
                }
                if (concComps.Count > 0)
                {
                    builder.Append("Не соответствует диапазону градуировки концентрация ");
                    builder.Append(concComps.Count == 1 ? "компонента " : "компонентов: ");
                    foreach (var gc in concComps)
                        builder.AppendFormat("{0}, ", gc.Name);
                    builder.Replace(", ", "\n", builder.Length - 2, 2);
                }
                if (allThere)
                {
                    builder.Append("Выделенные концентрации не соответствуют диапазону измерений.\n");
                }
                
                _gsoWarnings = builder.ToString();
            }

            SelectTable("Отклики ГСО");
                // One row per reading of the first level, in the shared three-column layout.
                FillGSOOrProbeResponces();
                foreach (var gc in GradCompsGSO)
                {
                    var gl = gc.GradLevels[0];
                    for (int i = 0; i < gl.LevelLen; i++)
                        AddRow(gc.Name, gl.Volumes[i], gl.ResponcesAsIs[i]);
                }

            SelectTable("Состав пробы");
                AddColumn("Компонент", typeof (string), true, true);
                AddColumn("Фактическое значение", typeof (double), true, false);
                AddColumn("Критическое значение", typeof (double), true, false);
                AddColumn("Примечание", typeof (string), false, false);
                AddColumn("Округление значений статистики", typeof(int), true, false);
                AddColumn("Слишком мало отсчетов", typeof(bool), true, false);
                AddColumn("Не принадлежит участку монотонности", typeof(bool), true, false);

            // Probe rows show only the outlier statistics of the first level, without
            // concentration or uncertainty.
            foreach (var gradComp in GradCompsProbe)
            {
                var gradLevel = gradComp.GradLevels[0];
                AddRow(gradComp.Name, gradLevel.Fact, gradLevel.Krit, gradLevel.Prim, gradLevel.KritRound,
                       gradLevel.LevelTooSmall, gradLevel.IsMonotChecked != 0);    
            }

            SelectTable("Отклики пробы");
                FillGSOOrProbeResponces();

              foreach (var gc in GradCompsProbe)
                {
                    var gl = gc.GradLevels[0];
                    for (int i = 0; i < gl.LevelLen; i++)
                        AddRow(gc.Name, gl.Volumes[i], gl.ResponcesAsIs[i]);
                }

            SelectTable("Состав газа");
            
            AddColumn("Компонент", typeof (string), true, true);
            AddColumn("Концентрация", typeof (double), false, false);
            AddColumn("Неопределенность абсолютная", typeof (double), false, false);
            AddColumn("Неопределенность относительная", typeof(double), false, false);
            AddColumn("Округление неопределенности", typeof(int), false, false);
            AddColumn("Сходимость", typeof(double), false, false);
            AddColumn("Минимальная концентрация", typeof(double), false, false);
            AddColumn("Максимальная концентрация", typeof(double), false, false);
            AddColumn("Округленная концентрация за пределами диапазона", typeof(bool), false, false);
            AddColumn("Метод", typeof(string), false, false);
            AddColumn("Примечания", typeof(string), false, false);
            

            // Group summation decides which list is written. When the chosen list is null, the
            // table keeps its columns but gets no rows, and no composition warnings are built.
            var comps = Options.DoGroupSummation ? GrouppedList : ComponentList;
            if (comps != null)
            {
                for (int i = 0; i < comps.Count; i++)
                {
                    var comp = comps[i];
                    // The rounding length is derived from the absolute uncertainty, or from X
                    // itself when Uabs is NaN. X is rounded to that length before the range check,
                    // so a value just outside a bound can round back inside it.
                    int roundLength = AuxMath.Gost71RoundLenFint(double.IsNaN(comp.Uabs) ? comp.X : comp.Uabs);
                    var roundedX = AuxMath.Round(comp.X, roundLength);
                    bool isNotWithin = false;
                    if (roundedX < comp.ExtraMinConc || roundedX > comp.ExtraMaxConc)
                    {
                        isNotWithin = true;
                    }
                    // The method column is empty for GroupDiffM entries, "B" for single-level ones
                    // and "A" for the rest. The notes column gets "1" exactly when the rounded
                    // value is outside the range.
                    AddRow(comp.Name, comp.X, comp.Uabs, comp.Uotn, roundLength, comp.DeltaXStar, comp.ExtraMinConc, comp.ExtraMaxConc, isNotWithin, 
                        comp.GroupDiffM ? "" : comp.IsSingleLevelCalced ? "B" : "A", isNotWithin ? "1" : string.Empty);
                }
                var concsBuilder = new StringBuilder();
                var calCalibBuilder = new StringBuilder();
                var zeroDivision = false;
                // Warnings are gathered from the ungrouped list even when grouped rows were
                // written. Any component with ZeroDivision adds the same one-line note once.
                foreach (var comp in ComponentList)
                {
                    if (comp.BeyondW)
                        concsBuilder.AppendFormat("{0}, ", comp.Name);
                    if (comp.TooLittleCalibr)
                        calCalibBuilder.AppendFormat("{0}, ", comp.Name);
                    zeroDivision |= comp.ZeroDivision;
                }
                if (concsBuilder.Length > 0 || calCalibBuilder.Length > 0 || zeroDivision)
                {
                    if (concsBuilder.Length > 0)
                    {
                        // The trailing ", " is removed before the prefix and the suffix are added,
                        // so "N2, CO2, " becomes "N2, CO2".
                        concsBuilder.Remove(concsBuilder.Length - 2, 2);
                        concsBuilder.Insert(0, "Для компонентов: ");
                        concsBuilder.Append(
                            " относительное отклонение значения молярной доли компонента в градуировочном газе от его значения в пробе за пределами допустимых по ГОСТ значений.");
                        // Each warning is appended as a new line after any text already present.
                        _gasCompositionWarnings = string.Format("{0}{1}\n", _gasCompositionWarnings, concsBuilder);
                    }
                    if (calCalibBuilder.Length > 0)
                    {
                        calCalibBuilder.Remove(calCalibBuilder.Length - 2, 2);
                        calCalibBuilder.Insert(0,
                                          "Количество точек оптимальной градуировочной характеристики недостаточно для расчёта неопределённостей (");
                        calCalibBuilder.Append(")");
                        _gasCompositionWarnings = string.Format("{0}{1}\n", _gasCompositionWarnings, calCalibBuilder);
                    }
                    if (zeroDivision)
                    {
                        _gasCompositionWarnings = string.Format("{0}Для одной хроматограммы неопределённость не может быть рассчитана\n", _gasCompositionWarnings);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one row that holds the three equal-precision flags, both criterion texts and the
        /// four remark strings gathered earlier.
        /// </summary>
        private void WriteVariousResults()
        {
            SelectTable("Другие результаты");
            AddColumn("Равноточные", typeof(bool), true, false);
            AddColumn("РавноточныеГСО", typeof(bool), true, false);
            AddColumn("РавноточныеПроба", typeof(bool), true, false);
            AddColumn("Критерий проверки на выбросы ГСО", typeof(string), false, false);
            AddColumn("Критерий проверки на выбросы Проба", typeof(string), false, false);
            AddColumn("Замечания по расчету оптимального уравнения", typeof(string), false, false);
            AddColumn("Сводка замечаний по компонентам для расчета оптимального уравнения", typeof(string), false, false);
            AddColumn("Замечания по ГСО", typeof(string), false, false);
            AddColumn("Замечания по компонентному составу", typeof(string), false, false);

            AddRow(EquallyR, EquallyRGSO, EquallyRProbe, sEjectCheckAnalyzeGSO, sEjectCheckAnalyzeProbe, 
                _remark, _compFullString, _gsoWarnings, _gasCompositionWarnings);

        }

            /// <summary>
            /// Three-column layout for the GSO and probe response tables; rows pass name, amount
            /// and response.
            /// </summary>
            private void FillGSOOrProbeResponces()
            {
                AddColumn("Компонент", typeof(string), true, false);
                AddColumn("Количество", typeof(double), true, false);
                AddColumn("Отклик", typeof(double), true, false);
            }

        /// <summary>
        /// Writes the combustion and measurement conditions, the component fractions and the gas
        /// property table from the inherited Calc31369 results.
        /// </summary>
        protected void __WriteCalc31369Data()
        {

            SelectTable("Параметры 31369");
                AddColumn("Температура сгорания", typeof(int), true, false);
                AddColumn("Температура измерения", typeof(double), true, false);
                AddColumn("Давление измерения", typeof(double), true, false);
                AddRow(Reference.TemperatureBurn, Reference.TemperatureMeasure, Reference.PressureMeasure);


            SelectTable("Концентрации");
                AddColumn("Название", typeof (string), true, true);
                AddColumn("Группа", typeof (string), true, false);
                AddColumn("Молярная доля", typeof (double), true, false);
                AddColumn("Объемная доля", typeof (double), true, false);
                AddColumn("Массовая доля", typeof (double), true, false);

            // With Unity units, every stored amount is divided by 100, so 95.5 is written as
            // 0.955. Other units are written unchanged.
            if (_options.AmountPartUnits == PartUnits.Unity)
            {
                foreach (Component component in Calc31369.GasParts.Components)
                    AddRow(
                        component.Name,
                        component.Group,
                        component.AmountMolar / 100,
                        component.AmountVolume / 100,
                        component.AmountMass / 100
                        );
            }
            else
            {
                foreach (Component component in Calc31369.GasParts.Components)
                    AddRow(
                        component.Name,
                        component.Group,
                        component.AmountMolar,
                        component.AmountVolume,
                        component.AmountMass
                        );
            }

            SelectTable("Свойства газа");
                AddColumn("Название", typeof (string), true, true);
                AddColumn("Значение идеального", typeof(double), true, false);
                AddColumn("Значение реального", typeof(double), false, false);
                AddColumn("Округление", typeof(int), true, false);
                AddColumn("Сходимость идеального", typeof (double), false, false);
                AddColumn("Сходимость реального", typeof (double), false, false);
                AddColumn("Сходимость косвенная идеального", typeof(double), false, false);
                AddColumn("Сходимость косвенная реального", typeof(double), false, false);
                AddColumn("Неопределенность идеального", typeof(double), false, false);
                AddColumn("Неопределенность реального", typeof(double), false, false);
                AddColumn("Норматив неопределенности", typeof(double), false, false);

            // Convergence and uncertainty results may be null; each of their cells then becomes
            // NaN instead of failing.
            GasProperties gasProps = Calc31369.GasProps;
            GasConvergence conv = Calc31369.Convergence;
            Calculation31369Uncert uncert = Calc31369.UncertaintyCalc;

            // Each row passes 11 values in column order. Properties with no separate real value
            // pass null in the real columns, and properties without a norm pass NaN in the last
            // column. Molar mass and compressibility use the report's rounding length; the heating
            // values and the Wobbe index use 2, and the densities use 4.
            AddRow("Молярная масса, г/моль", gasProps.MolarMass, null, Options.ReportRoundLength,
                conv == null ? double.NaN : conv.CMolarMass, null, Calc31369Kosv.CMolarMass, null,
                uncert == null ? double.NaN : uncert.UMolarMass, null, double.NaN);
                AddRow("Фактор сжимаемости", gasProps.CompressFactor, null, Options.ReportRoundLength,
                       conv == null ? double.NaN : conv.CCompressFactor, null, Calc31369Kosv.CCompressFactor, null,
                       uncert == null ? double.NaN : uncert.UCompressFactor, null, double.NaN);

            AddRow("Молярная теплота сгорания высшая, кДж/моль", gasProps.CalorificMolarSuperior, null, 2,
                conv == null ? double.NaN : conv.CQMolarSuperior, null, Calc31369Kosv.CQMolarSuperior, null,
                uncert == null ? double.NaN : uncert.UQMolarSuperior, null,
                uncert == null ? double.NaN : uncert.UQMolarSuperiorQuota);

            AddRow("Молярная теплота сгорания низшая, кДж/моль", gasProps.CalorificMolarInferior, null, 2,
                conv == null ? double.NaN : conv.CQMolarInferior, null, Calc31369Kosv.CQMolarInferior, null,
                uncert == null ? double.NaN : uncert.UQMolarInferior, null,
                uncert == null ? double.NaN : uncert.UQMolarInferiorQuota);

            AddRow("Массовая теплота сгорания высшая, МДж/кг", gasProps.CalorificMassSuperior, null, 2,
                conv == null ? double.NaN : conv.CQMassSuperior, null, Calc31369Kosv.CQMassSuperior, null,
                uncert == null ? double.NaN : uncert.UQMassSuperior, null, double.NaN);

            AddRow("Массовая теплота сгорания низшая, МДж/кг", gasProps.CalorificMassInferior, null, 2,
                conv == null ? double.NaN : conv.CQMassInferior, null, Calc31369Kosv.CQMassInferior, null,
                uncert == null ? double.NaN : uncert.UQMassInferior, null, double.NaN);

            // Volumetric heating values, densities and the Wobbe index fill both the ideal and the
            // real columns, and each column has its own convergence and uncertainty.
            AddRow("Объемная теплота сгорания высшая, МДж/м³", gasProps.CalorificVolumeIdealSuperior, gasProps.CalorificVolumeRealSuperior, 2,
                conv == null ? double.NaN : conv.CQVolumeIdealSuperior, conv == null ? double.NaN : conv.CQVolumeRealSuperior, Calc31369Kosv.CQVolumeIdealSuperior, Calc31369Kosv.CQVolumeRealSuperior,
                uncert == null ? double.NaN : uncert.UQVolumeIdealSuperior, uncert == null ? double.NaN : uncert.UQVolumeRealSuperior,
                uncert == null ? double.NaN : uncert.UQVolumeSuperiorQuota);

            AddRow("Объемная теплота сгорания низшая, МДж/м³", gasProps.CalorificVolumeIdealInferior, gasProps.CalorificVolumeRealInferior, 2,
                conv == null ? double.NaN : conv.CQVolumeIdealInferior, conv == null ? double.NaN : conv.CQVolumeRealInferior, Calc31369Kosv.CQVolumeIdealInferior, Calc31369Kosv.CQVolumeRealInferior,
                uncert == null ? double.NaN : uncert.UQVolumeIdealInferior, uncert == null ? double.NaN : uncert.UQVolumeRealInferior,
                uncert == null ? double.NaN : uncert.UQVolumeInferiorQuota);

            AddRow("Плотность относительная", gasProps.RelativeDensityIdeal, gasProps.RelativeDensityReal, 4,
                conv == null ? double.NaN : conv.CRelativeDensityIdeal, conv == null ? double.NaN : conv.CRelativeDensityReal, Calc31369Kosv.CRelativeDensityIdeal, Calc31369Kosv.CRelativeDensityReal,
                uncert == null ? double.NaN : uncert.URelativeDensityIdeal, uncert == null ? double.NaN : uncert.URelativeDensityReal, double.NaN);

            AddRow("Плотность, кг/м³", gasProps.AbsoluteDensityIdeal, gasProps.AbsoluteDensityReal, 4,
                conv == null ? double.NaN : conv.CAbsoluteDensityIdeal, conv == null ? double.NaN : conv.CAbsoluteDensityReal, Calc31369Kosv.CAbsoluteDensityIdeal, Calc31369Kosv.CAbsoluteDensityReal,
                uncert == null ? double.NaN : uncert.UAbsoluteDensityIdeal, uncert == null ? double.NaN : uncert.UAbsoluteDensityReal,
                uncert == null ? double.NaN : uncert.UAbsoluteDensityQuota);

            AddRow("Число Воббе, МДж/м³", gasProps.WobbeIndexIdeal, gasProps.WobbeIndexReal, 2,
                conv == null ? double.NaN : conv.CWobbeIndexIdeal, conv == null ? double.NaN : conv.CWobbeIndexReal, Calc31369Kosv.CWobbeIndexIdeal, Calc31369Kosv.CWobbeIndexReal,
                uncert == null ? double.NaN : uncert.UWobbeIndexIdeal, uncert == null ? double.NaN : uncert.UWobbeIndexReal, double.NaN);

        }
    }
}
