/*
 * Renders the results of a free petroleum gas composition calculation as an HTML report, reading
 * the calculation object and the plugin settings exposed as Options. BuildReportBody is the entry
 * point and picks one of two layouts. With the RFentaNix template it writes a short laboratory
 * protocol: a caption, a composition table, optional ISO 6976 and OST tables, and signature lines.
 * Otherwise it writes a full technical report: sample identification, setup data, chromatograms,
 * graduation check, signal/noise, resolution, composition and the gas property and OST tables.
 * Every section writes into the same output stream through the inherited Write* helpers, so the
 * order of calls is the order in the document, and each opened table is closed with
 * WriteTableFooter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST_P_53367_2009;
using Rennodex.NaturalGas.IO.Reporting;
using Rennodex.NaturalGas.Plugins.Utils;



namespace Rennodex.NaturalGas.Calculations.RFentaNix
{
/// <summary>
/// Report builder bound to one RFentaNixCalculation, with the settings type PluginFentaNixSettings
/// supplying Options; all data comes from the calculation passed to the constructor.
/// </summary>
public class WebReportBuilderRFentaNixCalculation :
        WebReportBuilderBaseEx<PluginFentaNixSettings>
    {
        /// <summary>
        /// Source of every value in the report; it is set once in the constructor and only read
        /// after that.
        /// </summary>
        public RFentaNixCalculation RFentaNixCalculation
        { get; private set; }

        /// <summary>
        /// Shortcut to the ISO 6976 / GOST 31369 sub-calculation held by the main calculation; both
        /// ISO tables read GasProps, Convergence and UncertaintyCalc through it.
        /// </summary>
        public Calculation31369 Calc31369
        { get {return RFentaNixCalculation.Iso6976; } }

        /// <summary>
        /// Pixel widths passed to Attr.Make.Width for the parameter, value and uncertainty columns
        /// of the three-column tables.
        /// </summary>
        private const int colWidth1 = 400;
        private const int colWidth2 = 100;
        private const int colWidth3 = 200;



        /// <summary>
        /// Stores the calculation without validating it, so a null argument only fails later, when
        /// a Build method dereferences it.
        /// </summary>
        public WebReportBuilderRFentaNixCalculation(RFentaNixCalculation rFentaNixCalculation)
        {
            RFentaNixCalculation = rFentaNixCalculation;
        }

        /// <summary>
        /// Основная часть
        /// </summary>
        protected void BuildReportBodyRFentaNix()
        {
            // Fixed order of the short protocol: caption, composition, optional ISO 6976 table,
            // optional OST table, then the signature block, which must come last.
            RGasBuildCaption();
            RGasBuildCalc();
            RGasBuildIso6976();
            RGasBuildOst();
            RGasBuildFinal();
        }

        /// <summary>
        /// Footer of the short protocol: an asterisk note that matches the starred OST table title,
        /// then two signature lines that each carry Options.LaboratoryName.
        /// </summary>
        protected void RGasBuildFinal()
        {
            WriteLineBreak("* определение данных параметров не входит в область аккредитации лаборатории<br>");
            WriteLineBreak(string.Format("Лаборант {0} ______________________", Options.LaboratoryName));
            WriteLineBreak(string.Format("Начальник {0} ______________________", Options.LaboratoryName));
        }

        protected void RGasBuildOst()
        {
            // Gated by Options.NeedCalcOst, whereas the full-report OST table in BuildOSTCalc
            // checks RFentaNixCalculation.Settings.NeedCalcOst instead.
            if (!Options.NeedCalcOst)
                return;

            // Two-column TN table whose header cells are empty; the first column is given a fixed
            // width of 408 instead of colWidth1.
            WriteTableHeaderTN("Содержание целевых по ОСТ 153-39.2-028-2002*");
            WriteTableHeaderRowTN(
                "", Attr.Make.Width(408),
                "", Attr.Make.Width(colWidth2)
                );

            // Only the AOstMolar value of each fraction is shown here, formatted with
            // ToStringComma to one digit; the full report shows all six variants.
            CalcOst coc = RFentaNixCalculation.Ost;

            // Each of the C3+ and C5+ rows is written only when its own flag is set, so the table
            // can end up with no data rows.
            if (Options.DoCalcC3Hi)
                WriteTableDataRowTN("C<sub>3+высшие</sub>, г/м³", ToStringComma(coc.C3.AOstMolar, 1));

            if (Options.DoCalcC5Hi)
                WriteTableDataRowTN("C<sub>5+высшие</sub>, г/м³", ToStringComma(coc.C5.AOstMolar, 1));

            WriteTableFooter(1);
        }

        protected void RGasBuildIso6976()
        {
            // Skipped unless ISO 6976 was calculated, so gp, gc and u are read only when that
            // sub-calculation exists.
            if (!RFentaNixCalculation.Settings.DoCalcIso6976)
                return;

            // Calculated gas properties; gc is fetched but this short table has no convergence
            // column, and u may be null, in which case every uncertainty cell gets NaN.
            GasProperties gp = Calc31369.GasProps;
            GasConvergence gc = Calc31369.Convergence;
            Calculation31369Uncert u = Calc31369.UncertaintyCalc;

            // Fixed at false, so every unit label in this table reads МДж/м³.
            const bool KKAL = false;

            // The burn and measure temperature tokens are turned into text by ConvertToString and
            // placed in the title; the pressure is written as a literal 101.325 кПа.
            WriteTableHeader(string.Format("Физико-химические показатели газа  по ГОСТ 31369-2008 (Сгорание: {0}. Измерение: {1}, 101.325 кПа)",
                Options.TemperatureTokenBurn.ConvertToString(),
                Options.TemperatureTokenMeasure.ConvertToString()));
            WriteTableHeaderRow("Параметр", Attr.Make.Width(colWidth1), "Результат измерения", Attr.Make.Width(colWidth2), "Абсолютная неопределённость ± U(х) (Р=0,95)", Attr.Make.Width(colWidth3));
            // Идеальный газ
            WriteTableDataRow(ToCenter("<strong>Идеальный газ</strong>"), Attr.Make.Colspan(3));
            // Each row is written through the four-argument overload: name, value rounded to the
            // given digits, and the uncertainty; heat values and Wobbe use 2 digits, densities use
            // 4.
            __WriteGasParamRow(
                string.Concat("Теплота сгорания высшая, ", KKAL ? "ккал/м³" : "МДж/м³"),
                ConvertIfNeeded(gp.CalorificVolumeIdealSuperior, 100000), 2,
                u == null ? Double.NaN : ConvertIfNeeded(u.UQVolumeIdealSuperior, 100000));

            __WriteGasParamRow(
                string.Concat("Теплота сгорания низшая, ", KKAL ? "ккал/м³" : "МДж/м³"),
                ConvertIfNeeded(gp.CalorificVolumeIdealInferior, 100000), 2,
                u == null ? Double.NaN : ConvertIfNeeded(u.UQVolumeIdealInferior, 100000));

            __WriteGasParamRow(
                "Относительная плотность",
                gp.RelativeDensityIdeal, 4,
                u == null ? Double.NaN : u.URelativeDensityIdeal);

            __WriteGasParamRow(
                "Плотность, кг/м³",
                gp.AbsoluteDensityIdeal, 4,
                u == null ? Double.NaN : u.UAbsoluteDensityIdeal);

            __WriteGasParamRow(
                string.Concat("Число Воббе, ", KKAL ? "ккал/м³" : "МДж/м³"),
                ConvertIfNeeded(gp.WobbeIndexIdeal, 100000), 2,
                u == null ? Double.NaN : ConvertIfNeeded(u.UWobbeIndexIdeal, 100000));

            // Реальный газ
            WriteTableDataRow(ToCenter("<strong>Реальный газ</strong>"), Attr.Make.Colspan(3));

            __WriteGasParamRow(
                string.Concat("Теплота сгорания высшая, ", KKAL ? "ккал/м³" : "МДж/м³"),
                ConvertIfNeeded(gp.CalorificVolumeRealSuperior, 100000), 2,
                u == null ? Double.NaN : ConvertIfNeeded(u.UQVolumeRealSuperior, 100000));

            __WriteGasParamRow(
                string.Concat("Теплота сгорания низшая, ", KKAL ? "ккал/м³" : "МДж/м³"),
                ConvertIfNeeded(gp.CalorificVolumeRealInferior, 100000), 2,
                u == null ? Double.NaN : ConvertIfNeeded(u.UQVolumeRealInferior, 100000));

            __WriteGasParamRow(
                "Относительная плотность",
                gp.RelativeDensityReal, 4,
                u == null ? Double.NaN : u.URelativeDensityReal);

            __WriteGasParamRow(
                "Плотность, кг/м³",
                gp.AbsoluteDensityReal, 4,
                u == null ? Double.NaN : u.UAbsoluteDensityReal);

            __WriteGasParamRow(
                string.Concat("Число Воббе, ", KKAL ? "ккал/м³" : "МДж/м³"),
                ConvertIfNeeded(gp.WobbeIndexReal, 100000), 2,
                u == null ? Double.NaN : ConvertIfNeeded(u.UWobbeIndexReal, 100000));

            WriteTableFooter(1);
        }

        /// <summary>
        /// Composition table of the short protocol, with one row per middle component in the order
        /// of MiddleComponents.
        /// </summary>
        protected void RGasBuildCalc()
        {
            WriteTableHeader("Компонентный состав по Р Газпром 5.9-2010");
            WriteTableHeaderRow("Наименование компонента", Attr.Make.Width(colWidth1), "Концентрация компонента, мол. %", Attr.Make.Width(colWidth2), "Абсолютная неопределённость ± U(х) (Р=0,95) ", Attr.Make.Width(colWidth3));

            // A single list is reused across rows and cleared at the top of each pass, so each row
            // always holds exactly three entries: name, concentration text and uncertainty text.
            List<object> attrs = new List<object>();
            foreach (RFentaNixMiddleComponent mc in RFentaNixCalculation.MiddleComponents)
            {
                RFentaNixComponent rpc = mc.RefComponent;
                attrs.Clear();
                attrs.Add(mc.Name);

                // The concentration is formatted with its uncertainty passed in, which presumably
                // lets the uncertainty drive the precision; the same text is used for components
                // that are not true RFentaNix components and for in-range values.
                string ss = ToString(mc.Concentration, mc.Uncertainty, 2);

                // Components that are not true RFentaNix components have no range check: the value
                // is shown and the uncertainty cell is "-".
                if (!rpc.IsTrueRFentaNixComponent)
                {
                    attrs.Add(ss);
                    attrs.Add("-");
                }
                else
                    switch (mc.IsConcentrationInRange)
                    {
                        case -1:
                            // Here the bracketed value uses ToString(mc.Concentration, 0), while
                            // BuildCalcRFentaNix puts the uncertainty-based text ss in brackets.
                            attrs.Add(string.Format("менее {0}<br>({1})", ToString(rpc.ConcentrationRange.MinValue, -1), ToString(mc.Concentration, 0)));
                            attrs.Add("-");
                            break;
                        case 1:
                            attrs.Add(string.Format("более {0}<br>({1})", ToString(rpc.ConcentrationRange.MaxValue, -1), ToString(mc.Concentration, 0)));
                            attrs.Add("-");
                            break;

                        default:
                            attrs.Add(ss);
                            attrs.Add(ToString(mc.Uncertainty, 2));
                            break;
                    }
                // Passes the list as a whole, so the same WriteTableDataRow overload that takes
                // value/attribute sequences writes the row.
                WriteTableDataRow(attrs);
            }

            WriteTableFooter(1);
        }

        /// <summary>
        /// Header block of the short protocol: a borderless two-column organisation block, the
        /// centred protocol title, and a table of sampling details.
        /// </summary>
        protected void RGasBuildCaption()
        {
            int width = 430;
            WriteTableHeaderT("");
            WriteTableHeaderRowT("", "");

            // Attr.Make.Width after the first cell fixes the left column at 430; later rows pass
            // no width and reuse the layout of the table.
            WriteTableDataRowT("Открытое Акционерно Общество \"Северная добывающая компания\"", Attr.Make.Width(width), "Аттестат аккредитации № РОСС RU.0000.000000");
            WriteTableDataRowT("Цех химического анализа", "Срок действия аттестата до 27.10.2014г.");
            WriteTableDataRowT("Химико-аналитическая лаборатория системы", "");
            WriteTableDataRowT("измерения количества и показателей качества нефти №531", "");

            WriteTableFooter(1);

            // The number is appended as " №" plus the number only when ProtocolNumber is not null
            // or empty; otherwise the title is just ПРОТОКОЛ.
            WriteLine(ToCenter(string.Format("<strong><m1>ПРОТОКОЛ{0}</m1></strong>", string.IsNullOrEmpty(Options.ProtocolNumber) ? "" : " №" + Options.ProtocolNumber)));
            WriteLineBreak(ToCenter("<strong>результатов измерений газа свободного нефтяного</strong>"));

            int w = colWidth3;
            WriteTableHeaderTN("");
            WriteTableHeaderRowTN("", "");
            WriteTableDataRowTN("<strong><m2>Место отбора пробы:</m2></strong>", Attr.Make.Width(w), string.Format("<m2>{0}</m2>", Options.SamplingPlace));
            // An unset sampling date, default(DateTime), leaves the value cell empty instead of
            // printing the minimum date.
            WriteTableDataRowTN("<strong><m2>Дата,время отбора пробы:</m2></strong>", Attr.Make.Width(w), Options.SamplingDate == default(DateTime) ? "" : string.Format("<m2>{0}</m2>", ToString(Options.SamplingDate)));
            WriteTableDataRowTN("<strong><m2>Параметры отбора пробы:</m2></strong>", Attr.Make.Width(w), string.Format("<m2>{0}</m2>", Options.Comments));
            WriteTableDataRowTN("<strong><m2>Номер пробы:</m2></strong>", Attr.Make.Width(w), string.Format("<m2>{0}</m2>", Options.ProbeNumber));
            WriteTableFooter(1);
        }

        /// <summary>
        /// Dispatch point of the report. The RFentaNix template returns after the short protocol;
        /// every other template gets the full technical report.
        /// </summary>
        protected override void BuildReportBody()
        {
            if (Options.ReportTemplate == ReportTemplate.RFentaNix)
            {
                BuildReportBodyRFentaNix();
                return;
            }


            // These four sections are written even when the calculation cannot continue, so the
            // reader still sees which chromatograms were involved.
            BuildCaption();
            BuildPropbeIdentification();
            BuildSetupData();
            BuildChroms();

            // If the chromatograms differ in component set (HaveDifferentComponents) or in
            // graduation (HaveDifferentGrad), a message is written and the report stops before any
            // calculated section.
            if (RFentaNixCalculation.Remark.IsIntersect(RFentaNixRemark.HaveDifferentComponents))
            {
                WriteLineBreak("Хроматограммы имеют разнородный состав - расчёт не возможен");
                return;
            }

            if (RFentaNixCalculation.Remark.IsIntersect(RFentaNixRemark.HaveDifferentGrad))
            {
                WriteLineBreak("Хроматограммы имеют различную градуировку - расчёт не выполнен");
                return;
            }


            // Calculated sections in report order; the finalization block must stay last because
            // it writes the operator signature.
            BuildSourceData();
            BuildCheckGrad();
            BuildSignalNoise();
            BuildResolution();
            BuildCalcRFentaNix();
            BuildIso6976();
            BuildOSTCalc();
            __WriteFinalizationDataBlock();
        }

        /// <summary>
        /// Заголовок
        /// </summary>
        private void BuildCaption()
        {
            // The <h3><center> tags opened here are closed by the last WriteLineBreak of this
            // method, so every line in between is centred.
            WriteLine("<h3><center>");
            // Writes the laboratory name followed by <br>; the leading 0 and the Checked suffix
            // are those of the base-class helper.
            WriteLineBreakChecked(0, Options.LaboratoryName, "<br>");

            if (!string.IsNullOrEmpty(Options.ProtocolNumber))
                WriteLineBreak("Протокол №", Options.ProtocolNumber);

            WriteLineBreak("Определение состава ПНГ по Р Газпром 5.9");
            WriteLineBreak("</center></h3>");
        }

        /// <summary>
        /// Joins items with ", " by writing a separator after each one and then dropping the last
        /// two characters, e.g. ["A","B"] builds "A, B, " and returns "A, B". There must be at
        /// least one item, because with none the length passed to ToString would be -2; the caller
        /// in this file checks Count &gt; 0.
        /// </summary>
        protected string ListToString<T>(IList<T> items)
        {
            StringBuilder sb = new StringBuilder();
            foreach(T item in items)
            {
                sb.Append(item.ToString());
                sb.Append(", ");
            }
            return sb.ToString(0, sb.Length - 2);
        }

        protected void BuildPropbeIdentification()
        {
            WriteLineBreak("<p><strong>Идентификация пробы:</strong>");

            {
                List<string> samples = new List<string>();
                foreach (Injection chrom in RFentaNixCalculation.CheckChroms)
                    if (!string.IsNullOrEmpty(chrom.Sample))
                    {
                        // Linear search for the name in the list; hs stays true only when no
                        // earlier entry is equal.
                        bool hs = true;
                        foreach (string csample in samples)
                            if (csample == chrom.Sample)
                            {
                                hs = false;
                                break;
                            }
                        if (hs) samples.Add(chrom.Sample);
                    }

                if (samples.Count > 0)
                    WriteLineBreak("Идентификация баллона: ", ListToString(samples));
            }

            // Ticks equal to 0 is default(DateTime), so an unset date is left out.
            if (Options.SamplingDate.Ticks != 0)
                WriteLineBreak(string.Format("Дата отбора пробы: {0}", ToString(Options.SamplingDate)));
            if (!string.IsNullOrEmpty(Options.SamplingPlace))
                WriteLineBreak(string.Format("Точка отбора пробы: {0}", Options.SamplingPlace));
        }

        protected void BuildSetupData()
        {
            WriteLineBreak("<p><strong>Параметры расчёта:</strong>");

            // Only the file name of the reference data set is shown; an empty path is reported as
            // the standard set.
            WriteLineBreak(string.Format("Набор справочных данных: {0}", string.IsNullOrEmpty(Options.ReferenceSetPath) ? "Стандартный" : Path.GetFileName(Options.ReferenceSetPath)));
            WriteLineBreak("Единицы концентрации: мол.%");
            WriteLineBreak(string.Format("Группировать компоненты: {0}", Options.DoGroupSummation.ConvertToString()));
            // Any air correction mode other than None is shown as "да", without naming the mode.
            WriteLineBreak(string.Format("Коррекция по воздуху: {0}", Options.AirCorrectionMode == AirCorrectMode.None ? "нет коррекции" : "да"));

            WriteLineBreak();
            WriteLineBreak("<p><strong>Комментарии:</strong>");
            WriteLineBreak("Программа: Природный газ ", SetupData.ProgramVersion);
            WriteLineBreak("Проект: ", Options.RecentProjectPath);
            // Stamps the local time at the moment the report is built, not the time of the
            // calculation.
            WriteLineBreak(string.Format("Дата выполнения расчета: {0}", DateTime.Now));

            WriteLinks();
        }

        /// <summary>
        /// Writes optional links to related reports and the user comments; each line appears only
        /// when its setting is not null or empty.
        /// </summary>
        private void WriteLinks()
        {
            if (!string.IsNullOrEmpty(Options.StabilityReportPath))
                WriteLineBreak(string.Format("Отчёт контроля стабильности: {0}", Options.StabilityReportPath));

            if (!string.IsNullOrEmpty(Options.TraceabilityReportPath))
                WriteLineBreak(string.Format("Отчёт прослеживаемости ЭС: {0}", Options.TraceabilityReportPath));

            if (!string.IsNullOrEmpty(Options.GraduationReportPath))
                WriteLineBreak(string.Format("Отчет периодичности градуировки: {0}", Options.GraduationReportPath));

            if (!string.IsNullOrEmpty(Options.CalibrationChecklistsPaths))
            {
                // CalibrationChecklistsPaths is split on ';' and only entries that exist on disk
                // at report time are kept. For "a.pdf;missing.pdf" only a.pdf is listed, provided
                // it exists.
                string[] files = Array.FindAll<string>(
                    Options.CalibrationChecklistsPaths.Split(';'),
                    p => File.Exists(p));

                // The heading is written only when at least one listed file exists, so a list made
                // only of missing paths produces no output.
                if (files.Length > 0)
                {
                    WriteLineBreak("Карты валидации градуировочных зависимостей: ");
                    Array.ForEach<string>(files, WriteLinkLine);
                }
            }

            // Windows line breaks in the comments become <BR> so that multi-line comments keep
            // their breaks in the HTML.
            if (!string.IsNullOrEmpty(Options.Comments))
                WriteLineBreak(Options.Comments.Replace("\r\n", "<BR>\r\n"));

            WriteLineBreak();
        }

        protected void BuildChroms()
        {
            WriteLineBreak("<strong>Проверочные хроматограммы:</strong>");
            // Each check chromatogram is listed on its own line using its full description.
            foreach (Injection injection in RFentaNixCalculation.CheckChroms)
                WriteLineBreak(injection.ToStringFull());
            WriteLineBreak();
        }

        protected void BuildSourceData()
        {
            // Optional raw-input table, shown only when ReportShowSource is set.
            if (!Options.ReportShowSource)
                return;

            WriteLineBreak("<strong>Входные данные:</strong>");

            WriteTableHeader("");
            // The header spans two rows: "Название" spans both, and "Концентрация" spans one
            // column per check chromatogram, whose names then fill the second header row.
            WriteTableHeaderRow("Название", Attr.Make.Rowspan(2),
                "Концентрация", Attr.Make.Colspan(RFentaNixCalculation.CheckChroms.Count));

            List<object> row = new List<object>();
            foreach (Injection injection in RFentaNixCalculation.CheckChroms)
                row.Add(injection.ToString());

            WriteTableHeaderRow(row);

            // Для каждого компонента
            {
                // The component list of the first recalculated injection sets the row order;
                // SourceRecalcData must contain at least one item or the indexer throws.
                List<RFentaNixCalculationComponent> orders = new List<RFentaNixCalculationComponent>();
                {
                    RFentaNixInjection inj = RFentaNixCalculation.SourceRecalcData[0];
                    foreach (RFentaNixCalculationComponent c in inj.Components)
                        orders.Add(c);
                }

                foreach (RFentaNixCalculationComponent orderComponent in orders)
                {
                    row.Clear();
                    row.Add(orderComponent.Name);
                    foreach (RFentaNixInjection inject in RFentaNixCalculation.SourceRecalcData)
                    {
                        List<RFentaNixCalculationComponent> components1 = inject.Components;
                        // Components are matched across injections by name; a component missing in
                        // an injection shows "-" in that column instead of a value.
                        RFentaNixCalculationComponent oc = components1.Find(a => a.Name == orderComponent.Name);
                        row.Add(ReferenceEquals(oc, null) ? "-" : ToString(oc.Concentration, 0));
                    }
                    WriteTableDataRow(row);
                }
            }

            WriteTableFooter(1);
        }

        protected void BuildCheckGrad()
        {
            // Graduation acceptability check: lists the graduation chromatograms, then the verdict
            // and, when rejected, the reasons.
            RFentaNixGradCheck gradCheck = RFentaNixCalculation.GradCheck;

            WriteLineBreak("<strong>Контроль градуировки по Р Газпром 5.9</strong><br>");

            WriteLineBreak("<strong>Градуировочные хроматограммы:</strong>");
            foreach (Injection injection in gradCheck.GradChroms)
                WriteLineBreak(injection.ToStringFull());

            if (gradCheck.Result)
                WriteLineBreak("Градуировка приемлема");
            else
            {
                // A rejected graduation is shown in red, followed by the remarks that
                // WebReportBuilderRFentaNixGradCheck turns into text.
                WriteLineBreak(WebReportBuilderBaseEx<PluginFentaNixSettings>.Red("Градуировка не приемлема"));
                WriteLineBreak("<strong>Причина:</strong>");
                WriteLineBreak(WebReportBuilderRFentaNixGradCheck.ToString(gradCheck.ResultRemarks, true, true));
            }

            WriteLineBreak();
        }

        protected void BuildSignalNoise()
        {
            // Needs both a named blank chromatogram and the signal/noise flag; when either is
            // missing the section is left out.
            if (string.IsNullOrEmpty(Options.ZeroChrom) || !Options.DoCalcSignalNoise)
                return;


            // The blank chromatogram is looked up by name among all chromatograms; if it is not
            // found the section is skipped silently, with no message.
            Injection zeroInjection = RFentaNixCalculation.AllChroms.Find(Options.ZeroChrom);
            if (ReferenceEquals(zeroInjection, null))
                return;

            WriteLineBreak("<strong>Соотношение сигнал/шум</strong><br>");
            // string.Concat calls ToString on the injection, so its default text form names the
            // blank run.
            WriteLineBreak(string.Concat("Хроматограмма холостого анализа: ", zeroInjection, "<br>"));

            WriteTableHeader("");
            WriteTableHeaderRow("Название", "Сигнал/шум");
            foreach (SignalNoiseComponent component in RFentaNixCalculation.SignalNoiseComponents)
                WriteTableDataRow(component.Name, ToString(component.SignalNoise, 0));
            WriteTableFooter(1);
        }

        protected void BuildResolution()
        {
            if (!Options.DoCalcResolution)
                return;

            WriteLineBreak("<strong>Разрешение соседних пиков</strong><br>");
            WriteTableHeader("");
            WriteTableHeaderRow("Пары компонентов", "Разрешение");

            // One row per peak pair; an empty name for the next peak is shown as a single space
            // inside the quotes.
            foreach (ResolutionCheck checkRes in RFentaNixCalculation.Resolution)
                WriteTableDataRow(string.Format("\"{0}\" - \"{1}\"", checkRes.ComponentName,
                    string.IsNullOrEmpty(checkRes.NextPeakName) ? " " : checkRes.NextPeakName),
                    ToString(checkRes.Resolution, 0));

            WriteTableFooter(1);
        }

        /// <summary>
        /// Composition table of the full report: concentration, expanded uncertainty, relative
        /// divergence Rk and its limit.
        /// </summary>
        protected void BuildCalcRFentaNix()
        {
            WriteLineBreak("<strong>Расчет компонентного состава по Р Газпром 5.9-2010</strong><br>");
            WriteTableHeader("");
            WriteTableHeaderRow("Название", "Молярная доля %", "Расширенная абс. неопр., мол %", "Отн. расхождение, %", "Норматив расхождения,%");

            List<object> attrs = new List<object>();
            foreach (RFentaNixMiddleComponent mc in RFentaNixCalculation.MiddleComponents)
            {
                RFentaNixComponent rpc = mc.RefComponent;
                attrs.Clear();
                attrs.Add(mc.Name);

                string ss = ToString(mc.Concentration, mc.Uncertainty, 2);

                // Unlike the short protocol, the uncertainty column is filled for every component,
                // including out-of-range ones, and an out-of-range cell puts the text ss in
                // brackets after the bound.
                if (!rpc.IsTrueRFentaNixComponent)
                    attrs.Add(ss);
                else
                    switch (mc.IsConcentrationInRange)
                    {
                        case -1:
                            attrs.Add(string.Format("менее {0}<br>({1})", ToString(rpc.ConcentrationRange.MinValue, -1), ss));
                            break;
                        case 1:
                            attrs.Add(string.Format("более {0}<br>({1})", ToString(rpc.ConcentrationRange.MaxValue, -1), ss));
                            break;

                        default:
                            attrs.Add(ss);
                            break;
                    }

                attrs.Add(ToString(mc.Uncertainty, 2));
                attrs.Add(ToString(mc.Rk, 2));

                // The red attribute comes right after the Rk value, in the same
                // value-then-attribute order used for widths elsewhere, so that cell is marked
                // when Rk exceeds its limit.
                if (mc.IsRkAboveNorm)
                    attrs.Add(Attr.Make.Red());

                attrs.Add(ToString(mc.Rknorm, -1));

                WriteTableDataRow(attrs);
            }
            
            WriteTableFooter(1);
        }


       

        /// <summary>
        /// Operator signature line; the analyst is taken from the first check chromatogram, so
        /// CheckChroms must not be empty.
        /// </summary>
        protected void __WriteFinalizationDataBlock()
        {
            WriteLineBreak("<p>");
            WriteLineBreak("Оператор: ___________________ ", RFentaNixCalculation.CheckChroms[0].Analyst);
        }

        protected void BuildOSTCalc()
        {
            // Any exception while building this section is caught and written into the report in
            // red with its full text; any lines already written stay in place.
            try
            {
            // Gated by the calculation's own settings, not by Options, unlike RGasBuildOst.
            PluginFentaNixOstSettings stng = RFentaNixCalculation.Settings;
            if (!stng.NeedCalcOst)
                return;

            WriteLine("<p><h4>Расчёт содержания ЖФУ по ОСТ 153-39.2-028-2002</h4>");
            WriteLineBreak("<strong>Пареметры расчёта:</strong>");
            WriteLineBreak("Температура измерения: ", ToString(Options.TemperatureTokenMeasureOst));
            WriteLineBreak("Давление измерения: 101,325 кПа");
            WriteLineBreak("Набор справочных данных: ", string.IsNullOrEmpty(Options.ReferenceSetPath) ? "Стандартный" : Path.GetFileName(Options.ReferenceSetPath));
            WriteLineBreak();

            WriteTableHeader("");
            // The top header spans four columns for the molar block (label column plus three
            // values) and three for the mass block, which matches the seven cells of the row
            // below.
            WriteTableHeaderRow("По составу в молярных единицах", Attr.Make.Colspan(4),
                "По составу в массовых единицах", Attr.Make.Colspan(3));

            WriteTableDataRow("",
                ToCenter("Идеальный газ"), ToCenter("Реальный газ"), ToCenter("ОСТ"),
                ToCenter("Идеальный газ"), ToCenter("Реальный газ"), ToCenter("ОСТ"));

            // The C3+ and C5+ rows each appear only when their flag is set, and each shows the
            // ideal, real and OST values by molar and then by mass composition.
            if (stng.DoCalcC3Hi)
                WriteTableDataRow("С<sub>3+</sub>, г/м<sup>3</sup>",
                    ToString(RFentaNixCalculation.Ost.C3.AIdealMolar, 0),
                    ToString(RFentaNixCalculation.Ost.C3.ARealMolar, 0),
                    ToString(RFentaNixCalculation.Ost.C3.AOstMolar, 0),
                    ToString(RFentaNixCalculation.Ost.C3.AIdealMass, 0),
                    ToString(RFentaNixCalculation.Ost.C3.ARealMass, 0),
                    ToString(RFentaNixCalculation.Ost.C3.AOstMass, 0));

            if (stng.DoCalcC5Hi)
                WriteTableDataRow("С<sub>5+</sub>, г/м<sup>3</sup>",
                    ToString(RFentaNixCalculation.Ost.C5.AIdealMolar, 0),
                    ToString(RFentaNixCalculation.Ost.C5.ARealMolar, 0),
                    ToString(RFentaNixCalculation.Ost.C5.AOstMolar, 0),
                    ToString(RFentaNixCalculation.Ost.C5.AIdealMass, 0),
                    ToString(RFentaNixCalculation.Ost.C5.ARealMass, 0),
                    ToString(RFentaNixCalculation.Ost.C5.AOstMass, 0));

            WriteTableFooter(1);
            }
            catch (Exception ex)
            {
                WriteLineBreak(Red("Ошибка отчёта  "), ex.ToString());
            }
        }

        protected void BuildIso6976()
        {
            // Full-report ISO 6976 section: the calculation conditions, the component
            // concentration table, then the property table with convergence and two uncertainty
            // columns.
            if (!RFentaNixCalculation.Settings.DoCalcIso6976)
                return;

            WriteLine("<p><h4>", "Расчeт физико-химических показателей по ИСО 6976, ГОСТ 31369", "</h4>");
            WriteLineBreak("<p><strong>Параметры расчета:</strong>");
            // The conditions come from the base-class Reference, not from the temperature tokens
            // in Options used by the short protocol.
            WriteLineBreak("Температура сгорания: ", Reference.TemperatureBurn, " °C");
            WriteLineBreak("Температура измерения: ", Reference.TemperatureMeasure, " °C");
            WriteLineBreak("Давление измерения: ", Reference.PressureMeasure, " кПа");
            WriteLineBreak("Набор справочных данных: ", string.IsNullOrEmpty(Calc31369.Options.ReferenceSetPath) ? "Стандартный" : Path.GetFileName(Calc31369.Options.ReferenceSetPath));
            WriteLineBreak();

            WriteTableHeader("Концентрации компонентов");
            WriteTableHeaderRow("Название", Attr.Make.Width(170), "Мол. %", Attr.Make.Width(colWidth2), "Объем. %", Attr.Make.Width(colWidth2), "Масс. %", Attr.Make.Width(colWidth2));
            // Names of components with a molar amount of at most 0.005 get a "*", e.g. 0.004 gives
            // "Name*"; the footnote row after the loop explains the mark.
            foreach (PartsCalc.Component component in Calc31369.GasParts.Components)
                WriteTableDataRow(component.AmountMolar <= 0.005 ? component.Name + "*" : component.Name,
                    SDRoundStr(component.AmountMolar),
                    SDRoundStr(component.AmountVolume),
                    SDRoundStr(component.AmountMass));
            WriteTableDataRow("Знаком \"*\" отмечены компоненты, содержание которых не превышает 0.005 мол. %", Attr.Make.Colspan(4));

            WriteTableFooter(1);

            GasProperties gp = Calc31369.GasProps;
            GasConvergence gc = Calc31369.Convergence;
            // gc and u may be null; each dependent cell then receives NaN instead of dereferencing
            // them.
            Calculation31369Uncert u = Calc31369.UncertaintyCalc;
           
            const bool KKAL = false;
            // Passed to ConvertIfNeeded for the molar heat rows, which return their input
            // unchanged.
            const double mult = 1000;

            WriteTableHeader("Физико-химические показатели газа");
            // Five columns: value, convergence, uncertainty by annex N and uncertainty by annex M;
            // rows with no annex M figure pass NaN in that position.
            WriteTableHeaderRow("Параметр", Attr.Make.Width(350), "Значение", Attr.Make.Width(80), "Сходимость, прям. выч., абс. ед.", Attr.Make.Width(80), "Неопред. (прил. N), абс. ед.", Attr.Make.Width(80), "Неопред. (прил. M), абс. ед.", Attr.Make.Width(80));
            // Общие
            __WriteGasParamRow("Молярная масса, г/моль", gp.MolarMass, Options.ReportRoundLength, gc == null ? Double.NaN : gc.CMolarMass, u == null ? Double.NaN : u.UMolarMass, Double.NaN);
            // Molar mass and compressibility use Options.ReportRoundLength digits; the heat and
            // Wobbe rows use 2 and the density rows use 4.
            __WriteGasParamRow("Фактор сжимаемости", gp.CompressFactor, Options.ReportRoundLength, gc == null ? Double.NaN : gc.CCompressFactor, u == null ? Double.NaN : u.UCompressFactor, Double.NaN);

            __WriteGasParamRow(
                string.Concat("Молярная теплота сгорания высшая, ", KKAL ? "ккал/моль" : "кДж/моль"),
                ConvertIfNeeded(gp.CalorificMolarSuperior, mult), 2,
                gc == null ? Double.NaN : ConvertIfNeeded(gc.CQMolarSuperior, mult),
                u == null ? Double.NaN : ConvertIfNeeded(u.UQMolarSuperior, mult),
                u == null ? Double.NaN : ConvertIfNeeded(u.UQMolarSuperiorQuota, mult));

            __WriteGasParamRow(
                string.Concat("Молярная теплота сгорания низшая, ", KKAL ? "ккал/моль" : "кДж/моль"),
                ConvertIfNeeded(gp.CalorificMolarInferior, mult), 2,
                gc == null ? Double.NaN : ConvertIfNeeded(gc.CQMolarInferior, mult),
                u == null ? Double.NaN : ConvertIfNeeded(u.UQMolarInferior, mult),
                u == null ? Double.NaN : ConvertIfNeeded(u.UQMolarInferiorQuota, mult));

            __WriteGasParamRow(
                string.Concat("Массовая теплота сгорания высшая, ", KKAL ? "ккал/кг" : "МДж/кг"),
                ConvertIfNeeded(gp.CalorificMassSuperior, 100000), 2,
                gc == null ? Double.NaN : ConvertIfNeeded(gc.CQMassSuperior, 100000),
                u == null ? Double.NaN : ConvertIfNeeded(u.UQMassSuperior, 100000),
                Double.NaN);

            __WriteGasParamRow(
                string.Concat("Массовая теплота сгорания низшая, ", KKAL ? "ккал/кг" : "МДж/кг"),
                ConvertIfNeeded(gp.CalorificMassInferior, 100000), 2,
                gc == null ? Double.NaN : ConvertIfNeeded(gc.CQMassInferior, 100000),
                u == null ? Double.NaN : ConvertIfNeeded(u.UQMassInferior, 100000),
                Double.NaN);

            // Идеальный газ
            WriteTableDataRow("<strong>Идеальный газ</strong>", Attr.Make.Colspan(5));
            __WriteGasParamRow(
                string.Concat("Объемная теплота сгорания высшая, ", KKAL ? "ккал/м³" : "МДж/м³"),
                ConvertIfNeeded(gp.CalorificVolumeIdealSuperior, 100000),  2,
                gc == null ? Double.NaN : ConvertIfNeeded(gc.CQVolumeIdealSuperior, 100000),
                u == null ? Double.NaN : ConvertIfNeeded(u.UQVolumeIdealSuperior, 100000),
                u == null ? Double.NaN : ConvertIfNeeded(u.UQVolumeSuperiorQuota, 100000));

            __WriteGasParamRow(
                string.Concat("Объемная теплота сгорания низшая, ", KKAL ? "ккал/м³" : "МДж/м³"),
                ConvertIfNeeded(gp.CalorificVolumeIdealInferior, 100000), 2,
                gc == null ? Double.NaN : ConvertIfNeeded(gc.CQVolumeIdealInferior, 100000),
                u == null ? Double.NaN : ConvertIfNeeded(u.UQVolumeIdealInferior, 100000),
                u == null ? Double.NaN : ConvertIfNeeded(u.UQVolumeInferiorQuota, 100000));

            __WriteGasParamRow(
                "Плотность относительная",
                gp.RelativeDensityIdeal, 4,
                gc == null ? Double.NaN : gc.CRelativeDensityIdeal,
                u == null ? Double.NaN : u.URelativeDensityIdeal,
                Double.NaN);

            __WriteGasParamRow(
                "Плотность, кг/м³",
                gp.AbsoluteDensityIdeal, 4,
                gc == null ? Double.NaN : gc.CAbsoluteDensityIdeal,
                u == null ? Double.NaN : u.UAbsoluteDensityIdeal,
                u == null ? Double.NaN : u.UAbsoluteDensityQuota);

            __WriteGasParamRow(
                string.Concat("Число Воббе, ", KKAL ? "ккал/м³" : "МДж/м³"),
                ConvertIfNeeded(gp.WobbeIndexIdeal, 100000), 2,
                gc == null ? Double.NaN : ConvertIfNeeded(gc.CWobbeIndexIdeal, 100000),
                u == null ? Double.NaN : ConvertIfNeeded(u.UWobbeIndexIdeal, 100000),
                Double.NaN);

            // Реальный газ
            WriteTableDataRow("<strong>Реальный газ</strong>", Attr.Make.Colspan(5));

            __WriteGasParamRow(
                string.Concat("Объемная теплота сгорания высшая, ", KKAL ? "ккал/м³" : "МДж/м³"),
                ConvertIfNeeded(gp.CalorificVolumeRealSuperior, 100000), 2,
                gc == null ? Double.NaN : ConvertIfNeeded(gc.CQVolumeRealSuperior, 100000),
                u == null ? Double.NaN : ConvertIfNeeded(u.UQVolumeRealSuperior, 100000),
                u == null ? Double.NaN : ConvertIfNeeded(u.UQVolumeSuperiorRealQuota, 100000));

            __WriteGasParamRow(
                string.Concat("Объемная теплота сгорания низшая, ", KKAL ? "ккал/м³" : "МДж/м³"),
                ConvertIfNeeded(gp.CalorificVolumeRealInferior, 100000), 2,
                gc == null ? Double.NaN : ConvertIfNeeded(gc.CQVolumeRealInferior, 100000),
                u == null ? Double.NaN : ConvertIfNeeded(u.UQVolumeRealInferior, 100000),
                u == null ? Double.NaN : ConvertIfNeeded(u.UQVolumeInferiorRealQuota, 100000));

            __WriteGasParamRow(
                "Плотность относительная",
                gp.RelativeDensityReal, 4,
                gc == null ? Double.NaN : gc.CRelativeDensityReal,
                u == null ? Double.NaN : u.URelativeDensityReal,
                Double.NaN);

            __WriteGasParamRow(
                "Плотность, кг/м³",
                gp.AbsoluteDensityReal, 4,
                gc == null ? Double.NaN : gc.CAbsoluteDensityReal,
                u == null ? Double.NaN : u.UAbsoluteDensityReal,
                u == null ? Double.NaN : u.UAbsoluteDensityRealQuota);

            __WriteGasParamRow(
                string.Concat("Число Воббе, ", KKAL ? "ккал/м³" : "МДж/м³"),
                ConvertIfNeeded(gp.WobbeIndexReal, 100000), 2,
                gc == null ? Double.NaN : ConvertIfNeeded(gc.CWobbeIndexReal, 100000),
                u == null ? Double.NaN : ConvertIfNeeded(u.UWobbeIndexReal, 100000),
                Double.NaN);

            WriteTableFooter(1);
        }

        /// <summary>
        /// Returns value unchanged and ignores mult, so every figure is shown in the units in which
        /// the calculation holds it.
        /// </summary>
        private double ConvertIfNeeded(double value, double mult = 100000) { return value; }


        /// <summary>
        /// Five-cell row: value rounded by RoundStr, then convergence, "± " plus the uncertainty,
        /// and the quota uncertainty, the last three through SDRoundStr with 2.
        /// </summary>
        private void __WriteGasParamRow(string pname, double value, int round, double delta, double uncert, double quncert)
        {
            WriteTableDataRow(pname, RoundStr(value, round), SDRoundStr(delta, 2), "± " + SDRoundStr(uncert, 2), SDRoundStr(quncert, 2));
        }

        /// <summary>
        /// Three-cell row for the short protocol, using the Ex variants of the rounding helpers;
        /// there is no "±" prefix on the uncertainty.
        /// </summary>
        private void __WriteGasParamRow(string pname, double value, int round, double uncert)
        {
            WriteTableDataRow(pname, RoundStrEx(value, round), SDRoundStrEx(uncert, 2));
        }



        /// <summary>
        /// Writes a calibration checklist path as a plain line; it is passed as a method group to
        /// Array.ForEach in WriteLinks.
        /// </summary>
        private void WriteLinkLine(string p) { WriteLineBreak(p); }
    }








}
