/*
 * Builds an HTML report of a calibration acceptance check from a GradCheck_P53367 result, writing
 * through the base builder's line and table helpers. BuildReportBody fixes the order of sections:
 * header, calibration chromatograms, optional source-data tables, components without calibration,
 * the check chromatogram, the function table, source remarks when source tables are hidden, the
 * per-component acceptance tables and the final verdict. Most sections walk GradCheck.GradDic and
 * read per-component flags and remark dictionaries, and RemarkToString turns remark codes into
 * Russian text. Numbers pass through one ToString helper, so NaN shows as a dash and rounding
 * follows Options. IsBuildFromChild lets a derived builder leave out the caption, setup data and
 * operator line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.IO.Reporting;
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.Plugins.Utils;


namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    /// <summary>
    /// GradCheck must be set before BuildReportBody runs, because every section reads from it;
    /// Options comes from the settings type parameter.
    /// </summary>
    public class WebReportBuilder_GradCheckP53367 : WebReportBuilderBase<Gost_P53367_GradCheck_Settings>
    {
        /// <summary>
        /// When set, BuildHeader skips the caption and setup data, and BuildReportBody skips the
        /// operator line, so only the section title and body are written.
        /// </summary>
        protected bool IsBuildFromChild;

        public GradCheck_P53367 GradCheck { get; set; }

        /// <summary>
        /// Joins the items with ", " using each item's ToString, then cuts the last two characters
        /// to drop the trailing separator; for items 3 and 7 the builder holds "3, 7, " and the
        /// result is "3, 7".
        /// </summary>
        protected string ListToString<T>(IList<T> items)
        {
            StringBuilder sb = new StringBuilder();

            foreach (T item in items)
            {
                sb.Append(item.ToString());
                sb.Append(", ");
            }

            return sb.ToString(0, sb.Length - 2);
        }

        /// <summary>
        /// Same joining as the generic version, but each value goes through the report ToString
        /// with its default digit count, so NaN prints as "-" and other values print unrounded.
        /// </summary>
        private string ListToString(IEnumerable<double> items)
        {
            StringBuilder sb = new StringBuilder();

            foreach (double item in items)
            {
                sb.Append(ToString(item));
                sb.Append(", ");
            }

            return sb.ToString(0, sb.Length - 2);
        }

        /// <summary>
        /// Turns one remark code into report text. isSource picks the source-data remark lists
        /// (Remarks) or the calculated ones (CalcRemarks), and some messages add a sentence for
        /// only one of the two. The lookup runs before the switch for every code, including codes
        /// whose message ignores the list. Singular or plural wording follows list.Count. value is
        /// used only by the RazmahIsAboveNorm message, where the final table passes a word for
        /// responses or coefficients.
        /// </summary>
        private string RemarkToString(Gost53367GradRemarks gost53367GradRemark,
           ComponentCheckGrad componentCheckGrad, bool isSource, string value = "")
        {
            var list = isSource ? componentCheckGrad.Remarks[gost53367GradRemark] : componentCheckGrad.CalcRemarks[gost53367GradRemark];
            StringBuilder sb = new StringBuilder();

            switch (gost53367GradRemark)
            {
                case Gost53367GradRemarks.UndefinesMoreThanOne:
                    // A single listed concentration gets the singular prefix; two or more get the
                    // plural form with a colon.
                    sb.Append(list.Count == 1 ? "Для концентрации " : "Для концентраций: ");
                    sb.Append(ListToString(list));
                    sb.Append(" заданы разные неопределённости. ");
                    // The sentence saying the range norm cannot be computed is added only for
                    // calculated remarks.
                    if (!isSource)
                        sb.Append("Расчёт норматива размаха контролируемого параметра невозможен.");
                    return sb.ToString();
                case Gost53367GradRemarks.ConcentrationAboveNormal:
                    sb.Append(list.Count == 1 ? "Концентрация " : "Концентрации: ");
                    sb.Append(ListToString(list));
                    sb.Append(list.Count == 1 ? " выходит " : " выходят ");
                    sb.Append("за диапазон таблицы А.1 ГОСТ Р 53367. ");
                    // Source remarks say the uncertainty norm cannot be computed; calculated
                    // remarks say the discrepancy norm cannot be computed.
                    sb.Append(isSource ? "Норматив неопределённости не может быть рассчитан." : 
                        "Расчёт норматива расхождения контролируемого параметра невозможен.");
                    return sb.ToString();
                case Gost53367GradRemarks.UndefinesAboveNormal:
                    sb.Append("Заданная неопределённость в ГСО превышает норматив в ");
                    sb.Append(list.Count == 1 ? "хроматограмме " : "хроматограммах: ");
                    sb.Append(ListToString(list));
                    return sb.ToString();
                case Gost53367GradRemarks.UndefinesNotSet:
                    return "Неопределённость не задана";
                case Gost53367GradRemarks.DefinesMoreThanOneConcentration:
                    return "Число различных концентраций ГСО при градуировке более 1. Проверка расхождения градуировочных коэффициентов является некорректной.";
                // Too few and too many calibration points share one message.
                case Gost53367GradRemarks.CountGradPointsLess3:
                case Gost53367GradRemarks.ContGradPointsMore3:
                    return "Число измерений ГСО при градуировке не равно 3. Проверка расхождения градуировочных коэффициентов является некорректной.";
                case Gost53367GradRemarks.CountGradLevelLess2:
                    return "Число различных концентраций ГСО при градуировке равно 1. Для построения выбранной градуировочной функции необходимо использовать минимум 2 различных концентрации.";
                case Gost53367GradRemarks.CountGradLevelMore2:
                    return "Число различных концентраций ГСО при градуировке больше 2";
                case Gost53367GradRemarks.CountGradPointsInLevelNot3:
                    sb.Append("Число измерений ГСО при градуировке не равно 3 для ");
                    sb.Append(list.Count == 1 ? "концентрации: " : "концентраций: ");
                    sb.Append(ListToString(list));
                    sb.Append(". Проверка расхождения градуировочных коэффициентов является некорректной.");
                    return sb.ToString();
                case Gost53367GradRemarks.UndefinesIsAbsurd:
                    return "Неопределённость ГСО не соответствует требованиям таблицы А.1 ГОСТ Р 53367. Расчёт норматива размаха градуировочных коэффициентов невозможен.";
                case Gost53367GradRemarks.RazmahIsAboveNorm:
                    return string.Format("Относительный размах {0} превышает норматив", value);
                case Gost53367GradRemarks.AnalyticKoeffIsFail:
                    return "Коэффициенты регрессии в программе Хроматэк Аналитик отличаются от рассчитанных по ГОСТ Р 53367.  Концентрации в анализах являются неверными.";
                case Gost53367GradRemarks.SubRootValueLess0InConcentration15:
                    sb.Append("Неопределенность ГСО для ");
                    sb.Append(list.Count == 1 ? "концентрации " : "концентраций ");
                    sb.Append(ListToString(list));
                    sb.Append(list.Count == 1 ? ", принадлежащей" : ", принадлежащих");
                    sb.Append(" диапазону [1;5), слишком велика. Расчёт норматива размаха градуировочных коэффициентов невозможен.");
                    return sb.ToString();
                // An unmapped code yields a fixed placeholder text rather than an exception.
                default:
                    return "РЕМАРКА НЕ НАЙДЕНА";
            }
        }

        /// <summary>
        /// Maps the controlled parameter to its column label; any other value falls back to the
        /// generic word for a parameter.
        /// </summary>
        public static string ControlParameterToString(ControlParameter controlParameter)
        {
            switch (controlParameter)
            {
                case ControlParameter.K:
                    return "Коэффициент";
                case ControlParameter.Area:
                    return "Площадь";
                case ControlParameter.Height:
                    return "Высота";
                default:
                    return "Параметр";
            }
        }

        protected void WriteRemark()
        {
            WriteLineBreak("<strong>Замечания:</strong>");
        }

        /// <summary>
        /// Lists every calibration injection used for the regression, one per line.
        /// </summary>
        private void WriteGradHroms()
        {
            WriteLineBreak("<p><strong>Хроматограммы для построения уравнения регрессии:</strong>");
            WriteHroms(GradCheck.GraduationAll);
        }

        /// <summary>
        /// With onlyNumber the injections are joined on one line through the generic ListToString,
        /// using each injection's ToString; otherwise each injection gets its own line prefixed by
        /// its SamplingTime.
        /// </summary>
        protected void WriteHroms(InjectionList injectionList, bool onlyNumber = false)
        {
            if (onlyNumber)
            {
                WriteLineBreak(ListToString(injectionList));                
                return;
            }
            foreach (var injection in injectionList)
            {
                WriteLineBreak(string.Format("{0} {1}", injection.SamplingTime, injection));
            }
        }

        /// <summary>
        /// Writes one table row per component with its calibration function as text, and gathers
        /// two kinds of remarks written below the table. For components flagged IsAnalyticFail, the
        /// name cell spans two rows: a red row with the stored function and a second row with the
        /// recomputed factors. Controlled components whose function cannot be checked are named
        /// afterwards.
        /// </summary>
        private void WriteComponentsWithFunctions()
        {
            // With no components, neither the table nor the remarks are written.
            if (GradCheck.GradDic.Count == 0)
                return;
            FunctionToStr.CountDigit = Options.ReportRoundLength;
            List<string> falseCheckNames = new List<string>();
			
            WriteTableHeader("Вид градуировочных зависимостей компонентов");
            WriteTableHeaderRow("Наименование компонента", "Вид градуировочной функции");
			
            int analyticFail = 0;
            foreach (var grad in GradCheck.GradDic)
            {
                var gradComponent = grad.Value;
                var component = gradComponent.Component;
                // The factors are copied so the substitutions below change only what is displayed
                // and not the component's own array.
                double[] functionFactors = new double[component.FunctionFactors.Length];
                Array.Copy(component.FunctionFactors, functionFactors, component.FunctionFactors.Length);
                // For controlled power functions with averaged responses, the displayed factors 0
                // and 1 are replaced by the computed Lgk pair.
                if (gradComponent.IsTrueComponent && component.Function == (int)TypeFunction.Power && Options.IsMidleResponce)
                {
                    functionFactors[1] = gradComponent.Lgk[1];
                    functionFactors[0] = gradComponent.Lgk[0];
                }
                if (gradComponent.IsAnalyticFail)
                {
                    WriteTableDataRow(component.Name, Attr.Make.Rowspan(2), 
                        BaseFunction.FunctionToString((TypeFunction)component.Function, functionFactors),
                        Attr.Make.Red());
                    // The second row shows recomputed values: for SD, factor 1 becomes Kmid and
                    // factor 0 becomes NaN; for power, the Lgk pair is used.
                    if (component.Function == (int)TypeFunction.SD)
                    {
                        functionFactors[1] = gradComponent.Kmid;
                        functionFactors[0] = double.NaN;
                    }
                    else if (component.Function == (int)TypeFunction.Power)
                    {
                        functionFactors[1] = gradComponent.Lgk[1];
                        functionFactors[0] = gradComponent.Lgk[0];
                    }
                    WriteTableDataRow(BaseFunction.FunctionToString((TypeFunction)component.Function, functionFactors));
                    analyticFail++;
                }
                else
                    WriteTableDataRow(component.Name, BaseFunction.FunctionToString((TypeFunction)component.Function, functionFactors));
                // Only controlled components are named here; uncontrolled ones with an uncheckable
                // function are not listed.
                if (!gradComponent.IsTrueFunction && gradComponent.IsTrueComponent)
                    falseCheckNames.Add(component.Name);
            }
            WriteTableFooter();
            WriteLineBreak("y – количество вещества, x – отклик детектора<br>");
            // The remark heading is written once if either kind of remark is present.
            if(falseCheckNames.Count > 0 || analyticFail > 0)
            {
                WriteRemark();
                // One name is quoted inline; several are joined with commas after a line break.
                if (falseCheckNames.Count == 1)
                    WriteLineBreak(string.Format("Используемая градуировочная функция не позволяет определить приемлемость градуировки для компонента \"{0}\"", falseCheckNames[0]));
                else if (falseCheckNames.Count > 1)
                {
                    var names = ListToString(falseCheckNames);
                    WriteLineBreak(string.Format("Используемая градуировочная функция не позволяет определить приемлемость градуировки для компонентов:<br> {0}", names));
                }
                if (analyticFail > 0)
                {
                    var sb = new StringBuilder();
                    sb.Append("Коэффициенты регрессии в программе Хроматэк Аналитик отличаются от рассчитанных по ГОСТ Р 53367 для ");
                    sb.Append(analyticFail == 1 ? "выделенного компонента." : "выделенных компонентов.");
                    WriteLineBreak(sb.ToString());
                }
            }
        }

        /// <summary>
        /// Writes the source-data remarks grouped by component, in place of the source tables.
        /// isExits makes the heading appear only before the first component that qualifies, so
        /// nothing at all is written if none do.
        /// </summary>
        private void WriteShitSourceRemarks()
        {
            bool isExits = true;
            foreach (var grad in GradCheck.GradDic)
            {
                var gradComponent = grad.Value;
                var component = gradComponent.Component;
                // Components with no concentration groups or with no remarks are skipped.
                if (gradComponent.ConcentrationGradGroup.Count == 0 || !gradComponent.HaveRamark)
                    continue;
                if (isExits)
                {
                    WriteLineBreak("<strong>Замечания по исходным данным</strong>");
                    isExits = false;
                }
                WriteLineBreak(string.Format("{0}:", component.Name));
                foreach (var remark in gradComponent.Remarks)
                {
                    WriteLineBreak(RemarkToString(remark.Key, gradComponent, true));
                }
                WriteLineBreak();
            }
        }

        /// <summary>
        /// Writes one table per component that has concentration groups. Within a concentration,
        /// injections are grouped by this component's declared uncertainty. The uncertainty cells
        /// (Uog, Umax and the uncertainty value) are written once per group with a rowspan equal to
        /// the group size, and are shown in red when the uncertainty is above the norm. Every
        /// injection then adds its own volume and response cells.
        /// </summary>
        private void WriteComponentsWithTable()
        {
            WriteLineBreak("<p><strong>Концентрации компонентов уравнения регрессии:</strong><br>");

            foreach (var grad in GradCheck.GradDic)
            {
                var gradComponent = grad.Value;
                var component = gradComponent.Component;
                var response = component.ResponseType;
                if (gradComponent.ConcentrationGradGroup.Count == 0)
                    continue;

                WriteTableHeader(component.Name);
                WriteTableHeaderRow("Концентрация", Attr.Make.Rowspan(2),
                    "Неопределенность", Attr.Make.Colspan(3),
                        "Входные данные", Attr.Make.Colspan(2));
                WriteTableHeaderRow("Отн., %", "Норматив, отн. %", "Абс., мг/м³",
                    "Количество (объем)", "Отклик");
                foreach (var vv in gradComponent.ConcentrationGradGroup)
                {
                    // Buckets this concentration's injections by the component's Uncertainty; each
                    // key becomes the value shown in the uncertainty column.
                    var groupDic = new GroupDictionary();
                    foreach (var injection in vv.Value)
                    {
                        groupDic[injection.Components.Find(component.Name).Uncertainty].Add(injection);
                    }

                    // The concentration cell and its rowspan, covering all injections of that
                    // concentration, end up only in the first row written.
                    var args = new List<object>();
                    args.Add(ToString(vv.Key));
                    args.Add(Attr.Make.Rowspan(vv.Value.Count));
                    foreach (var v in groupDic)
                    {
                        var isNotJoin = true;
                        foreach (var injection in v.Value)
                        {
                            if (isNotJoin)
                            {
                                // The uncertainty cells come from the group's first injection and
                                // span the rest; for a group of three the rowspan is 3, and the
                                // next two rows carry only volume and response.
                                var undef = gradComponent.UndefDic[injection.Identifier];
                                var Umax = undef.Umax;
                                var Uog = undef.Uog;
                                args.Add(ToString(Uog, 2));
                                args.Add(undef.IsUndefinesAboveNormal ? Attr.Make.Rowspan(v.Value.Count).Red()
                                    : Attr.Make.Rowspan(v.Value.Count));
                                args.Add(ToString(Umax, 2));
                                args.Add(Attr.Make.Rowspan(v.Value.Count));
                                args.Add(ToString(v.Key));
                                args.Add(Attr.Make.Rowspan(v.Value.Count));
                                isNotJoin = false;
                            }
                            args.Add(ToString(injection.Volume, 0));
                            // A digit count of 0 means rounding with Options.ReportRoundLength, as
                            // ToString below handles it.
                            args.Add(ToString(GradCheck_P53367.GetResponse(injection.Components.Find(component.Name), response), 0));
                            WriteTableDataRow(args);
                            // Clearing after each row leaves the following rows with only their
                            // own cells, while the rowspans above fill the other columns.
                            args.Clear();
                        }
                        args.Clear();
                    }

                }
                WriteTableFooter();
                if (gradComponent.HaveRamark)
                {
                    WriteRemark();
                    foreach (var remark in gradComponent.Remarks)
                    {
                        WriteLineBreak(RemarkToString(remark.Key, gradComponent, true));
                    }
                }
                WriteLineBreak();
            }
        }

        /// <summary>
        /// Writes the centred title with the laboratory name and, when one is set, the protocol
        /// number.
        /// </summary>
        protected void BuildCaption()
        {
            WriteLine("<h3><center>");
            WriteLineBreakChecked(0, Options.LaboratoryName, "<br>");

            WriteLineBreak("Протокол анализа",
                string.IsNullOrEmpty(Options.ProtocolNumber) ? "" : " №" + Options.ProtocolNumber);

            WriteLineBreak("</center></h3>");
        }

        /// <summary>
        /// Writes the comments block, with program version, project, calculation time and linked
        /// reports, then the calculation parameters; the reference set shows the standard label
        /// when no path is set.
        /// </summary>
        protected void BuildSetupData()
        {
            
            WriteLineBreak("<p><strong>Комментарии:</strong>");
            WriteLineBreak("Программа: Природный газ ", SetupData.ProgramVersion);
            WriteLineBreak("Проект: ", Options.RecentProjectPath);
            WriteLineBreak("Дата выполнения расчета: ", DateTime.Now.ToString());
            WriteLinks();
            WriteLineBreak("<p><strong>Параметры расчёта:</strong>");
            WriteLineBreak("Набор справочных данных: " +
                (string.IsNullOrEmpty(Options.ReferenceSetPath) ? 
                        "Стандартный" : Options.ReferenceSetPath));

            WriteLineBreak("Единицы концентрации: мг/м³");

            WriteLineBreak("Приведённое давление концентрации ГСО, кПа: " + Options.Pressure);
            WriteLineBreak("Приведённая температура концентрации ГСО, °С: " + Options.Temperature.ConvertToString());

            WriteLineBreak("Усреднять отклики для построения регрессии: " + Options.IsMidleResponce.ConvertToString());
        }

        /// <summary>
        /// The section title is always written; the caption and setup data appear only in a
        /// standalone build.
        /// </summary>
        private void BuildHeader()
        {
            if (!IsBuildFromChild)
                BuildCaption();

            WriteLine("<h4>Расчёт градуировки по ГОСТ Р 53367-2009</h4>");

            if (!IsBuildFromChild)
                BuildSetupData();
        }

        /// <summary>
        /// Formats a number for the report. NaN becomes "-". A negative roundDigit, the default,
        /// returns the plain ToString. 0 means round with Options.ReportRoundLength. Otherwise
        /// RoundMd rounds with the given count, and its out digit sets how many digits are printed.
        /// For example, ToString(x, 0) with ReportRoundLength 4 rounds with 4, while ToString(x, 2)
        /// rounds with 2.
        /// </summary>
        protected string ToString(double value, int roundDigit = -1)
        {
            if (double.IsNaN(value))
                return "-";
            if (roundDigit < 0)
                return value.ToString();
            int digit;
            double result = value.RoundMd(
                roundDigit == 0 ? Options.ReportRoundLength : roundDigit, out digit);
            return result.DoubleToString(digit);
        }

        /// <summary>
        /// Appends the cells that appear once per concentration group in the final table: mean
        /// parameter (Mid), actual discrepancy (Rkj, red when above the norm) and norm (RKj), each
        /// spanning count rows.
        /// </summary>
        protected void AddFlgFirstParam(List<Object> args, ValuePairR valuePair, int count)
        {
            args.Add(ToString(valuePair.Mid, 0));
            args.Add(Attr.Make.Rowspan(count));
            args.Add(ToString(valuePair.Rkj, 2));
            args.Add(valuePair.IsAboveNorm ? Attr.Make.Rowspan(count).Red() : Attr.Make.Rowspan(count));
            args.Add(ToString(valuePair.RKj, 2));
            args.Add(Attr.Make.Rowspan(count));
        }

        /// <summary>
        /// Writes the acceptance tables. It stops after a notice when there are no controlled
        /// components; otherwise it names the uncontrolled ones and then writes a table for each
        /// controlled component that has a checkable function and at least one calculation group.
        /// </summary>
        private void WriteFinalTableComponent()
        {
            WriteLineBreak("<p><br><strong>Проверка приемлемости градуировки:</strong><br>");
            if (GradCheck.IsMissingTrueComponent)
            {
                WriteLineBreak("Отсутствуют контролируемые компоненты");
                return;
            }
            if (GradCheck.IsHaveNotTryComponent)
            {
                WriteLineBreak(GradCheck.CountNotTrueComponent == 1 ? 
                    "Неконтролируемый компонент:" : "Неконтролируемые компоненты:");
                var sb = new StringBuilder();
                foreach (var grad in GradCheck.GradDic)
                {
                    var gradComponent = grad.Value;
                    var component = gradComponent.Component;
                    if (!gradComponent.IsTrueComponent)
                    {
                        sb.Append(component.Name);
                        sb.Append(", ");
                    }
                }
                // Cuts the trailing ", " left by the loop.
                var names = sb.ToString(0, sb.Length - 2);
                WriteLineBreak(names + "<br>");
            }
            foreach (var grad in GradCheck.GradDic)
            {
                var gradComponent = grad.Value;
                var component = gradComponent.Component;
                if (!gradComponent.IsTrueComponent || !gradComponent.IsTrueFunction || gradComponent.CalcGradGroup.Count <= 0)
                    continue;
                WriteLine(string.Format("<b>{0}</b>  Контр. параметр: <b>{1}</b>", component.Name, ControlParameterToString(gradComponent.ControlParameter)));
                WriteTableHeader("");
                WriteTableHeaderRow("Концентрация", Attr.Make.Rowspan(2), "Хроматограмма", Attr.Make.Rowspan(2),
                    "Количество (объем)", Attr.Make.Rowspan(2),
                    "Значение параметра", Attr.Make.Colspan(2),
                    "Относительное расхождение, %", Attr.Make.Colspan(2));
                WriteTableHeaderRow("Параметр", "Среднее", "Фактическое", "Норматив");
                // gradComponent.R is indexed in step with the enumeration of CalcGradGroup, one
                // ValuePairR per concentration group, so both must list the groups in the same
                // order.
                var numIterVar = 0;
                foreach (var v in gradComponent.CalcGradGroup)
                {
                    var valuePair = gradComponent.R[numIterVar++];
                    var args = new List<object>();
                    args.Add(ToString(v.Key));
                    args.Add(Attr.Make.Rowspan(v.Value.Count));
                    var isNotFirstParam = true;
                    foreach (var injection in v.Value)
                    {
                        args.Add(injection);
                        args.Add(ToString(injection.Volume, 0));
                        var comp = injection.Components.Find(component.Name);
                        if (ReferenceEquals(comp, null))
                            continue;
                        args.Add(ToString(valuePair.K[injection.Identifier], 0));

                        // The group-level cells go only into the first row written, after its
                        // parameter cell, matching the rowspans set in AddFlgFirstParam.
                        if (isNotFirstParam)
                        {
                            AddFlgFirstParam(args, valuePair, v.Value.Count);
                            isNotFirstParam = false;
                        }

                        WriteTableDataRow(args);
                        args.Clear();
                    }
                }
                WriteTableFooter();
                if (gradComponent.HaveCalcRemarks)
                {
                    WriteRemark();
                    // The word passed as value names responses for power functions and
                    // coefficients for all other functions.
                    var title = component.Function == (int)TypeFunction.Power ? "откликов" : "коэффициентов";
                    foreach (var remark in gradComponent.CalcRemarks)
                    {
                        // Remark codes for which IsIgnoreRemark returns true are not written.
                        if (ComponentCheckGrad.IsIgnoreRemark(remark.Key))
                            continue;
                        WriteLineBreak(RemarkToString(remark.Key, gradComponent, false, title));
                    }
                }
                WriteLineBreak();
            }
        }

        /// <summary>
        /// Adds references to related reports whose paths are set. Checklist paths are split on
        /// ';', and only paths that exist on disk are listed, under a heading written only if at
        /// least one exists. In the comments text, CRLF breaks get an added &lt;BR&gt; so they keep
        /// their layout in HTML.
        /// </summary>
        private void WriteLinks()
        {
            if (!string.IsNullOrEmpty(Options.StabilityReportPath))
                WriteLineBreak(string.Format("Отчёт контроля стабильности: {0}",
                    Options.StabilityReportPath));
            if (!string.IsNullOrEmpty(Options.TraceabilityReportPath))
                WriteLineBreak(string.Format("Отчёт прослеживаемости ЭС: {0}",
                    Options.TraceabilityReportPath));
            if (!string.IsNullOrEmpty(Options.GraduationReportPath))
                WriteLineBreak(string.Format("Отчет периодичности градуировки: {0}",
                    Options.GraduationReportPath));
            if (!string.IsNullOrEmpty(Options.CalibrationChecklistsPaths))
            {
                var checkLists = Array.FindAll(Options.CalibrationChecklistsPaths.Split(';'), File.Exists);
                if (checkLists.Length > 0)
                {
                    WriteLineBreak("Карты валидации градуировочных зависимостей: ");
                    Array.ForEach(checkLists, p => WriteLineBreak(p));
                }
            }
            if (!string.IsNullOrEmpty(Options.Comments))
                WriteLineBreak(Options.Comments.Replace("\r\n", "<BR>\r\n"));
        }

        /// <summary>
        /// Exactly one of the source tables or the source remarks is written, depending on
        /// ReportShowSource.
        /// </summary>
        protected override void BuildReportBody()
        {
            BuildHeader();
            WriteGradHroms();
            if (Options.ReportShowSource)
                WriteComponentsWithTable();
            if (GradCheck.NotGradComponent.Count > 0){
                WriteLineBreak();
                WriteLineBreak(GradCheck.NotGradComponent.Count == 1 ? 
                               "Отсутсвует градуировка компонента: " : 
                               "Отсутсвует градуировка компонентов:");
                WriteLineBreak(ListToString(GradCheck.NotGradComponent));
            }
            WriteLineBreak("<p><strong>Хроматограмма для проверки приемлемости градуировки:</strong>");
            WriteLineBreak(string.Format("{0} {1}<br><br>", 
                                         GradCheck.Injection.InjectionTime, GradCheck.Injection));
            WriteComponentsWithFunctions();
            if (!Options.ReportShowSource)
                WriteShitSourceRemarks();
            WriteFinalTableComponent();
            // The verdict comes from GradCheck.IsGradOk; in the negative case the key word is
            // wrapped by Red.
            WriteLineBreak(GradCheck.IsGradOk ? "<br>Градуировка приемлема." : 
                                                "Градуировка " + Red("неприемлема") + ".");
            if (!IsBuildFromChild)
                WriteOperator();
        }

        /// <summary>
        /// Signature line carrying the analyst of the check injection.
        /// </summary>
        protected void WriteOperator()
        {
            WriteLine(string.Format("<p><br>Оператор:_____________________ {0}",
                IsBuildFromChild ? string.Empty : 
                                   GradCheck.Injection.Analyst));
        }

        /// <summary>
        /// Applies the red markup only when condition is true.
        /// </summary>
        public static string RedIfNeed(string value, bool condition)
        {
            return condition ? Red(value) : value;
        }

        /// <summary>
        /// Wraps the text in an anchor with class "wrong", the markup this report uses for the
        /// unacceptable verdict.
        /// </summary>
        public static string Red(string value)
        { return string.Format("<a class=\"wrong\">{0}</a>", value); }
    }
}
