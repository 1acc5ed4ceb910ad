/*
 * Writes an HTML calibration-check protocol from the results held in the GradCheck property, using
 * the writer methods and Options settings inherited from the base builder. BuildReportBody emits,
 * in order: the caption, the calculation settings with the time-sorted calibration chromatograms,
 * three tables (standard-sample uncertainty, signal RSD control, calibration-coefficient
 * acceptability), the conclusion and the operator line. GradCheck must be assigned before the body
 * is built, because every table reads its components and remark flags. A negative
 * Options.ReportRoundLength marks test mode in the caption and makes the norm columns print
 * unrounded values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.IO.Reporting;
using Rennodex.NaturalGas.Plugins.Utils;

namespace MI_01.Calc.GradCheck
{
    public class MI_GradCheck_WebReport : WebReportBuilderBaseEx<MI_GradCheck_Settings>
    {
        public MI_GradCheck GradCheck { get; set; }

        /// <summary>
        /// Orders injections by InjectionTime, earliest first; BuildSetupData uses it so the
        /// chromatogram list reads chronologically.
        /// </summary>
        static Helper.Comparer<Injection> comparerByTime
            = (a, b) => a.InjectionTime.CompareTo(b.InjectionTime);

        protected void BuildCaption(string captionText)
        {
            WriteLine("<h3><center>");
            // The laboratory name goes on its own line above the caption; the checked writer is
            // given the option value together with the extra 0 and line-break arguments.
            WriteLineBreakChecked(0, Options.LaboratoryName, "<br>");
            // The protocol number is appended as " №<number>" only when it is set; otherwise an
            // empty suffix leaves the caption bare.
            WriteLineBreak(captionText,
                string.IsNullOrEmpty(Options.ProtocolNumber)
                    ? ""
                    : " №" + Options.ProtocolNumber);

            // A negative round length is treated as test mode, so the caption notes that norm
            // checks are not applied; the same sign check disables Round12 in
            // BuildStandartSamples.
            if (Options.ReportRoundLength < 0)
                WriteLineBreak("(режим тестирования, контроль нормативов не выполнятся)");

            WriteLineBreak("</center></h3>");
        }

        protected void BuildProbeIdentification(IEnumerable<Injection> injections)
        {
            WriteLineBreak("<p><strong>Идентификация пробы:</strong>");
            long time = Options.SamplingDate.Ticks;

            // Zero ticks is the default DateTime, i.e. no sampling date was entered, so the date
            // line is omitted rather than printed as the minimum date.
            if (time != 0)
            {
                WriteLineBreak(
                    string.Format("Дата отбора пробы: {0}", Options.SamplingDate));
            }

            if (!string.IsNullOrEmpty(Options.SamplingPlace))
            {
                WriteLineBreak(
                    string.Format("Точка отбора пробы: {0}", Options.SamplingPlace));
            }

            List<string> samples = Helper.GetSamples(injections);

            // The cylinder identification line is written only when the injections yield at least
            // one sample name.
            if (samples.Count > 0)
            {
                WriteLineBreak(
                    "Идентификация баллона: ",
                    ListToString(samples)
                    );
            }
        }

        protected void BuildOperator(IEnumerable<Injection> injections)
        {
            string s = Helper.GetOperator(injections);
            WriteLineBreak(
                    "Оператор: ___________________ ", s
                    );
        }

        /// <summary>
        /// in24HoursGrad is tri-state: only an explicit false adds the note that calibration took
        /// longer than one day; null (the default) and true add nothing.
        /// </summary>
        protected void BuildSetupData(InjectionList gradChroms, bool? in24HoursGrad = null)
        {
            WriteLineBreak("<p><strong>Параметры расчёта:</strong>");
            // An empty ReferenceSetPath means the built-in reference set; otherwise only the file
            // name is shown, marked as operator-edited.
            WriteLineBreak("Набор справочных данных: " +
                (string.IsNullOrEmpty(Options.ReferenceSetPath)
                    ? "Стандартный(встроенный)"
                    : Path.GetFileName(Options.ReferenceSetPath) + "(отредактирован оператором)"));
            WriteLineBreak("Единицы концентрации/долей: мол.%");
            WriteLineBreak();
            WriteLineBreak("<p><strong>Комментарии:</strong>");
            WriteLineBreak("Программа: Природный газ ", SetupData.ProgramVersion);
            WriteLineBreak("Проект: ", Options.RecentProjectPath);
            // DateTime.Now records when the report was generated, not when the chromatograms were
            // acquired.
            WriteLineBreak(
                string.Format("Дата выполнения расчета: {0}", DateTime.Now));
            string comments = Options.Comments;

            if (!string.IsNullOrEmpty(comments))
            {
                WriteLineBreak(comments);
            }

            WriteLineBreak("<p><strong>Градуировочные (предполагаемые для градуировки) хроматограммы:</strong>");

            foreach (Injection injection in Helper.Sort(gradChroms, comparerByTime))
            {
                WriteLineBreak(ToString(injection));
            }

            if (in24HoursGrad == false)
            {
                WriteLineBreak("<br>Примечание. Операция по установлению градуировочных характеристик проведена за период более одних суток.");
            }
        }

        private void BuildStandartSamples()
        {
            // The table uses three header rows: Component and certified-value cells span all
            // three, Uncertainty spans four columns split into absolute/relative, and each of
            // those splits into value/norm.
            WriteTableHeader("<br>Стандартные образцы");
            var header = new List<object>
            {
                "Компонент",
                Attr.Make.Rowspan(3),
                "Значение мол. доли по пасп., %",
                Attr.Make.Rowspan(3),
                "Неопределённость",
                Attr.Make.Colspan(4)
            };

            if (GradCheck.HaveRemarksStandartSamples)
            {
                header.Add("Комментарии");
                header.Add(Attr.Make.Rowspan(3));
            }

            WriteTableHeaderRow(header.ToArray());
                 
            WriteTableHeaderRow(
                "абсолютная, мол.%", Attr.Make.Colspan(2),
                "относительная, %", Attr.Make.Colspan(2)
                );

            WriteTableHeaderRow("значение", "норматив", "значение", "норматив");

            // The header list is reused as a row buffer. The first row of a component carries the
            // name (rowspan CountDifferent) and the first level value (rowspan = that level's
            // uncertainty-level count). Later rows hold only the cells not already covered by
            // those rowspans. Example: a component with level A (2 uncertainty entries) and level
            // B (1) gives rows [name, A, u1…], [u2…], [B, u3…].
            foreach (MI_GradCheck_Component comp in GradCheck.Components)
            {
                header.Clear();
                header.Add(comp.Name);
                header.Add(Attr.Make.Rowspan(comp.CountDifferent));

                foreach (MI_GradLevel level in comp.GradLevels)
                {
                    header.Add(ToString(level.Value));
                    header.Add(Attr.Make.Rowspan(level.UndefinesLevels.Count));

                    foreach (MI_UndefinesLevel undef in level.UndefinesLevels)
                    {
                        header.Add(ToString(undef.Value));
                        double AbsNorm = undef.MINormUndefinesAbs;
                        // Norms are shown raw in test mode and rounded with Round12 otherwise; the
                        // measured relative value always keeps a trailing zero at 2 digits.
                        header.Add(
                            ToString(Options.ReportRoundLength < 0 ? AbsNorm : Helper.Round12(AbsNorm)));
                        header.Add(ToStringWithLastZero(undef.RelValue, 2));
                        double RelNorm = undef.MINormUndefinesRel;
                        header.Add(
                            ToString(Options.ReportRoundLength < 0 ? RelNorm : Helper.Round12(RelNorm)));
                        if (GradCheck.HaveRemarksStandartSamples)
                        {
                            header.Add(ToString(undef.Remark));
                        }
                        WriteTableDataRow(header.ToArray());
                        // Clearing after each write is what lets the following rows omit the cells
                        // spanned from above; without it the name and level cells would be
                        // repeated and shift the columns.
                        header.Clear();
                    }
                }
                
            }

            if (GradCheck.HaveRemarksStandartSamples)
            {
                // The footnote spans 7 columns: component, certified value, four uncertainty
                // columns and the remarks column, which exists whenever this row is written.
                WriteTableDataRow("*1 Значение неопределённости молярной доли компонента выше норматива по таблице 3 МИ № Г.001-2015.<br>" +
                                  "*2 Компонент отсутствует в таблице 1  МИ № Г.001-2015. Контроль параметров не проводится. <br>" +
                                  "*3 Молярная доля компонента не соответствует рекомендуемой таблицей 3 МИ № Г.001-2015 " +
                                  "для состава градуировочных смесей. Контроль неопределённости молярной доли на соответствие нормативу не проводится.", Attr.Make.Colspan(7));
            }
            WriteTableFooter();
        }

        private void BuildGradControl()
        {
            WriteTableHeader("<br>Контроль определения градуировочной характеристики");
            var header = new List<object>
            {
                "Компонент",
                Attr.Make.Rowspan(2),
                "Значение мол. доли по пасп., %",
                Attr.Make.Rowspan(2),
                "Кол-во измер.",
                Attr.Make.Rowspan(2),
                "ОСКО сигнала, %",
                Attr.Make.Colspan(2)
            };

            if (GradCheck.HaveGradCheckRemark)
            {
                header.Add("Комментарии");
                header.Add(Attr.Make.Rowspan(2));
            }

            WriteTableHeaderRow(header.ToArray());
                    
            WriteTableHeaderRow("значение", "норматив");

            // Each calibration level is one row; the component cell spans all levels of that
            // component, so only its first row includes the name.
            foreach (MI_GradCheck_Component comp in GradCheck.Components)
            {
                header.Clear();
                header.Add(comp.Name);
                header.Add(Attr.Make.Rowspan(comp.GradLevels.Count));

                foreach (MI_GradLevel level in comp.GradLevels)
                {
                    header.Add(ToString(level.Value));
                    header.Add(level.CountPoints);
                    // The RSD value is highlighted in red when the SKO_EXCEED bit is set in the
                    // level's remark flags; the norm column is never highlighted.
                    header.Add(RedIfNeed(ToString2(level.SKO), (level.Remark & MI_GradLevel.GradRemark.SKO_EXCEED) > 0));
                    header.Add(ToString2(level.SKONorm));
                    if (GradCheck.HaveGradCheckRemark)
                    {
                        header.Add(ToString(level.Remark));
                    }
                    WriteTableDataRow(header.ToArray());
                    header.Clear();
                }
            }
            if (GradCheck.HaveGradCheckRemark)
            {
                // Colspan 6 covers component, certified value, measurement count, RSD value, RSD
                // norm and remarks.
                WriteTableDataRow("*1 Значение ОСКО сигнала компонента превышает норматив по МИ № Г.001-2015 таблица 4.<br>" +
                                  "*2 Компонент отсутствует в таблице 1  МИ № Г.001-2015. Контроль параметров не проводится.<br>" +
                                  "*3 Количество измерений менее 5, требуемых по МИ № Г.001-2015 п. 8.5.1.3.", Attr.Make.Colspan(6));
            }
            WriteTableFooter();
        }

        private void BuildGradPriemlemost()
        {
            WriteTableHeader("<br>Приемлемость градуировочного коэффициента");
            var header = new List<object> { "Компонент", "Градуировочный коэффициент b", "Конц-я по паспорту", "Расчётная конц-я", "Точность, отн.%", "Норматив точности, отн.%" };
            if (GradCheck.HaveKoeffRemark)
                header.Add("Комментарии");
            WriteTableHeaderRow(header.ToArray());

            foreach (MI_GradCheck_Component comp in GradCheck.Components)
            {
                // Components not flagged as true MI components get no row in this table at all,
                // unlike the two tables above.
                if (comp.DicComponent.IsTrueMIComponent)
                {
                    header.Clear();
                    header.Add(comp.Name);
                    // Both the component name and its single coefficient b span all level rows, so
                    // b is written once per component while the concentration and accuracy cells
                    // repeat per level.
                    header.Add(Attr.Make.Rowspan(comp.GradLevels.Count));
                    header.Add(ToString(comp.b, 0));
                    header.Add(Attr.Make.Rowspan(comp.GradLevels.Count));
                    foreach (MI_GradLevel level in comp.GradLevels)
                    {
                        header.Add(ToString(level.Value));
                        header.Add(ToString(level.Xm, 0));
                        // Accuracy is shown in red when the ERROR bit is set in the level's
                        // coefficient remark flags.
                        header.Add(RedIfNeed(ToString2(level.KoeffAccuracy), (level.RemarkKoeff & MI_GradLevel.KoeffRemark.ERROR) > 0));
                        header.Add(ToString2(level.KoeffAccuracyNorm));
                        if (GradCheck.HaveKoeffRemark)
                        {
                            header.Add(ToString(level.RemarkKoeff));
                        }
                        WriteTableDataRow(header.ToArray());
                        header.Clear();
                    }
                }
            }
            

            if (GradCheck.HaveKoeffRemark)
            {
                // Colspan 7 equals the six data columns plus the remarks column present whenever
                // this footnote is written.
                WriteTableDataRow("*1 Приемлемость градуировочного коэффициента отсутствует.", Attr.Make.Colspan(7));
            }
            WriteTableFooter();
        }

        private void BuildResult()
        {
            // Components without any calibration are listed before the conclusion; the Count check
            // also meets ListToString's need for at least one element.
            if (GradCheck.GradEmptyComponents.Count > 0)
            {
                WriteLineBreak("Отсутсвует градуировка у ", ListToString(GradCheck.GradEmptyComponents));
            }
            // The wording depends on IsSingleChrom: a single chromatogram is judged as a ready
            // calibration, several as candidate chromatograms for building one; IsGradOk then
            // picks the positive text or the red negative text.
            string good = GradCheck.IsSingleChrom ? "Градуировка приемлема." : "Результат контроля градуировки удовлетворяет требованиям нормативов. Хроматограммы подходят для построения градуировки.";
            string bad = GradCheck.IsSingleChrom ? "Градуировка неприемлема." : "Результат контроля градуировки не удовлетворяет требованиям нормативов. Хроматограммы не подходят для построения градуировки.";

            WriteLineBreak("<br>Вывод: ",
                GradCheck.IsGradOk
                    ? good
                    : Red(bad));
            WriteLineBreak();
        }

        protected string ListToString(IEnumerable<Injection.Component> components)
        {
            StringBuilder sb = new StringBuilder();

            foreach (Injection.Component component in components)
            {
                sb.Append(component.Name + ", ");
            }
            // Every name is followed by ", " and the last two characters are cut off, so at least
            // one component is required: with none, the length passed to ToString would be -2.
            return sb.ToString(0, sb.Length - 2);
        }

        protected override void BuildReportBody()
        {
            // The section order here fixes the protocol layout; the operator line is written last,
            // after the conclusion.
            BuildCaption("Протокол определения градуировочной характеристики<br>по МИ № Г.001-2015");
            BuildSetupData(GradCheck.GradChroms, GradCheck.In24HoursGrad);
            BuildStandartSamples();
            BuildGradControl();
            BuildGradPriemlemost();
            BuildResult();
            BuildOperator(GradCheck.GradChroms);
        }
    }
}
