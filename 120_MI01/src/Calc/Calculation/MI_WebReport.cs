/*
 * Renders an HTML analysis protocol for method MI No. G.001-2015 from a finished MI_Calc and,
 * optionally, two GOST 31369 / ISO 6976 calculation results. BuildReportBody is the override that
 * writes every section in a fixed order: the caption and sample identification, the setup data,
 * the calibration check and control, then the source, normalized and accuracy-control tables, then
 * the gas properties, and finally the OST 153 results and the operator line. All sections read
 * from Calc, and Settings is taken from Calc, so Calc must be assigned before the report is built.
 * Calculation31369, Calculation31369_BySingle and ExceptionCalculation31369 are filled in by the
 * caller. When either calculation is missing, its section prints the stored exception or a generic
 * error instead of tables. Every table is written through the same base helpers: a header, one or
 * more header rows, data rows built in a reusable object list, then a footer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.Plugins.Utils;
using static Rennodex.NaturalGas.Plugins.Utils.Helper;
using Rennodex.NaturalGas.IO;
using Rennodex.NaturalGas.IO.Reporting;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.PartsCalc;
using MI_01.Calc.GradCheck;
using CommonPlugin;
using MI_01.Calc.GradControl;
using System.IO;

namespace MI_01.Calc.Calculation
{
    /// <summary>
    /// Отчет о выполненных вычислениях по МИ № Г.001-2015.
    /// </summary>
    public class MI_WebReport : MI_GradCheck_WebReport
    {
        #region Data

        /// <summary>
        /// Source of every MI result shown in the report; Settings forwards to its Settings, so a
        /// null Calc makes nearly every section throw.
        /// </summary>
        public MI_Calc Calc { get; set; }

        /// <summary>
        /// Backing field for GradControl; only BuildResult reads it, while BuildGradControl reads
        /// Calc.GradControl instead.
        /// </summary>
        private MI_GradControl _gradControl;

        /// <summary>
        /// Main GOST 31369 result; its gas properties, component parts and options feed the ISO
        /// 6976 section, while its convergence and uncertainty are taken from
        /// Calculation31369_BySingle.
        /// </summary>
        public Calculation31369 Calculation31369 { get; set; }

        /// <summary>
        /// Second GOST 31369 result; it supplies convergence and uncertainty to the combined
        /// section, and the whole of an extra section when Options.ReportRoundLength is negative.
        /// </summary>
        public Calculation31369 Calculation31369_BySingle { get; set; }

        #endregion
        
        #region properties
        
        public MI_Settings Settings { get { return Calc.Settings; } }

        public MI_GradControl GradControl {
            get { return _gradControl; }
            set { _gradControl = value; } 
        }

        /// <summary>
        /// Failure captured while the GOST 31369 calculation ran; printed in red in place of the
        /// property tables when the data needed for them is null.
        /// </summary>
        public Exception ExceptionCalculation31369 { get; set; }
        
        #endregion

        

        #region Build
        
        /// <summary>
        /// Section order here is the order in the document; the ISO 6976 blocks depend on
        /// Settings.DoCalcIso6976, the accuracy table on Settings.DoControlAccuracy and the OST
        /// block on there being at least one Ost153Results entry.
        /// </summary>
        protected override void BuildReportBody()
        {
            BuildCaption("Протокол анализа по МИ № Г.001-2015");
            BuildProbeIdentification(Calc.InjectionUsed);
            BuildSetupData();
            BuildGradCheck();
            BuildGradControl();

            WriteLine("<h4>Расчёт компонентного состава по МИ № Г.001-2015</h4>");
            BuildSourceTable();
            BuildNormalizeTable();
            if (Settings.DoControlAccuracy)
            {
                BuildAccuracyControlTable();
            }

            WriteLine("<p><h4>", "Расчeт физико-химических показателей по МИ № Г.001-2015", "</h4>");
            BuildMyIso6976();

            if (Settings.DoCalcIso6976)
            {
                WriteLine("<p><h4>", "Расчeт физико-химических показателей по ГОСТ 31369-2008 (ИСО 6976:1995)", "</h4>");
                // Combined view: properties and composition come from Calculation31369, and
                // convergence and uncertainty come from Calculation31369_BySingle; if either
                // object is null, the error text is written instead.
                BuildIso6976(Calculation31369, Calculation31369_BySingle);
                // A negative ReportRoundLength adds a second full block built only from the
                // BySingle result, so that run is shown on its own as well.
                if (Options.ReportRoundLength < 0)
                {
                    BuildIso6976(Calculation31369_BySingle);
                }
            }

            if (Calc.Ost153Results.Count > 0)
            {
                BuildOST153();
            }
            
            BuildOperator(Calc.InjectionUsed);
        }

        /// <summary>
        /// Writes the MI's own property table from Calc.Iso6976; each parameter row is turned into
        /// text by the lambda below, one call per column kind.
        /// </summary>
        protected void BuildMyIso6976()
        {
            WriteLineBreak("<p><strong>Параметры расчета:</strong>");
            WriteLineBreak("Температура сгорания: ", ToString(Settings.TemperatureTokenBurn));
            WriteLineBreak("Температура измерения: ", ToString(Settings.TemperatureFHP));
            WriteLineBreak("Давление измерения: ", Reference.PressureMeasure, " кПа");
            WriteLineBreak("Учитывать при расчёте ФХП компоненты менее 0,005 мол%: ", ToString(Settings.CalcLess005));

            WriteTableHeader("<br>Физико-химические показатели газа по МИ № Г.001-2015 ");

            WriteTableHeaderRow("Параметр",
                                    Attr.Make.Rowspan(2),
                                    "Значение",
                                    Attr.Make.Rowspan(2),
                                    "Неопределённость",
                                    Attr.Make.Colspan(2));
            WriteTableHeaderRow("абс. ед",
                                    "Отн. %");
            // The lambda receives the parameter, its rounding and the column kind; the last
            // argument is 2 when kcal output is enabled and 0 otherwise.
            WriteIso6976DataRows(Calc.Iso6976,
                                    4,
                                    (p, round, Units) => {
                                                            // Value and absolute uncertainty use the supplied
                                                            // rounding, while relative uncertainty is always
                                                            // given with precision 2; any other column kind is
                                                            // treated as a logic error and throws.
                                                            switch(Units)
                                                            {
                                                                case Units.Value:
                                                                    return RoundStrF(p.Value, round);

                                                                case Units.Uncert:
                                                                    return string.Concat("± ", RoundStrF(p.Uncert, round));

                                                                case Units.UncertRel:
                                                                    return string.Concat("± ", SDRoundStr(p.UncertRel, 2));

                                                                default:
                                                                    throw new Rennodex.NaturalGas.Core.IncorrectLogicException();
                                                            }
                                                        }
                                    ,Settings.InKKAL ? 2 : 0);
            
            WriteTableFooter(1);
        }
        
        /// <summary>
        /// Writes one row per Ost153Results entry; the molar group has four columns because it
        /// includes the name column, and the mass group has three.
        /// </summary>
        protected void BuildOST153()
        {
            WriteLine("<h4>Расчёт содержания ЖФУ по ОСТ 153-39.2-028-2002</h4>");
            WriteLineBreak("<b>Пареметры расчёта:</b>");
            WriteLineBreak("Температура измерения: ", ToString(Settings.TemperatureOST));
            WriteLineBreak("Давление измерения: 101,325 кПа");
            // The choice between "Стандартный" and a file name tests Settings.ReferenceSetPath,
            // but the displayed file name is taken from Options.ReferenceSetPath.
            WriteLineBreak("Набор справочных данных: ", string.IsNullOrEmpty(Settings.ReferenceSetPath) ? "Стандартный" : Path.GetFileName(Options.ReferenceSetPath));
            
            WriteTableHeader("");
            WriteTableHeaderRow("По составу в молярных единицах", Attr.Make.Colspan(4),
                                "По составу в массовых единицах", Attr.Make.Colspan(3));
            WriteTableHeaderRow("", "Идеальный газ", "Реальный газ", "ОСТ", "Идеальный газ", "Реальный газ", "ОСТ");
            foreach(var registr in Calc.Ost153Results)
            {
                // Each volume-based cell joins the value, formatted against its own uncertainty,
                // with that uncertainty itself, whereas the mass-based cells show only the value
                // formatted with precision 0.
                WriteTableDataRow(registr.Name,
                                  string.Format("{0} {1}", ToString12(registr.Volume.Ideal, registr.Volume.UndefinesIdeal), ToString12(registr.Volume.UndefinesIdeal, true)),
                                  string.Format("{0} {1}", ToString12(registr.Volume.Real, registr.Volume.UndefinesReal), ToString12(registr.Volume.UndefinesReal, true)),
                                  string.Format("{0} {1}", ToString12(registr.Volume.Ost, registr.Volume.UndefinesOst), ToString12(registr.Volume.UndefinesOst, true)),
                                  ToString(registr.Mass.Ideal, 0),
                                  ToString(registr.Mass.Real, 0),
                                  ToString(registr.Mass.Ost, 0));
            }
            WriteTableFooter(1);
        }

        /// <summary>
        /// Maps the OSKO range setting to its report wording; any value outside the three listed
        /// cases prints "ERROR" rather than throwing.
        /// </summary>
        private string ToString(OSKORange oskoRange)
        {
            switch(oskoRange)
            {
                case OSKORange.FromLow: return "От нижней границы диапазона измерений";
                case OSKORange.ToHi: return "До верхней границы диапазона измерений";
                case OSKORange.InRange: return "Внутри границы диапазона измерений";
                default: return "ERROR";
            }
        }

        /// <summary>
        /// Delegates to UndefinesFHPTypeConverter with no context or culture, so the text matches
        /// what that converter produces for the setting elsewhere.
        /// </summary>
        private string ToString(UndefinesFHP undefinesFhp)
        {
            return new UndefinesFHPTypeConverter().ConvertTo(null, null, undefinesFhp, typeof(string)) as string;
        }

        /// <summary>
        /// Writes the calculation settings, the program and project identification, the operator
        /// comment and the analysis dates, in that order.
        /// </summary>
        protected void BuildSetupData()
        {
            WriteLineBreak("<p><strong>Параметры расчёта:</strong>");
            // An empty or null ReferenceSetPath is reported as the built-in set; otherwise only
            // the file name is shown, with the "edited by operator" suffix.
            WriteLineBreak("Набор справочных данных: ",
                           string.IsNullOrEmpty(Settings.ReferenceSetPath) == true 
                                    ? "Стандартный(встроенный)"
                                    : Path.GetFileName(Options.ReferenceSetPath) + "(отредактирован оператором)"
                           );
            WriteLineBreak("Единицы концентрации/долей: мол.%");
            WriteLineBreak("Группировать компоненты: ", Helper.ConvertToString(Settings.DoGroupSummation));
            WriteLineBreak("Коррекция по воздуху: ", ToString(Settings.AirCorrectionMode));
            WriteLineBreak("Пределы действия ОСКО: ", ToString(Settings.OSKORange));
            WriteLineBreak("Неопределённость концентрации вне диапазона измерений: ", ToString(Settings.UndefinesFHP));
            WriteLineBreak();

            WriteLineBreak("<p><strong>Комментарии:</strong>");
            WriteLineBreak("Программа: Природный газ ", SetupData.ProgramVersion);
            WriteLineBreak("Проект: ", Options.RecentProjectPath);
            // The timestamp is taken when the report is rendered, not when the calculation ran, so
            // rebuilding the report changes it.
            WriteLineBreak(string.Format("Дата выполнения расчета: {0}", DateTime.Now));
            var comment = Options.Comments;
            if (string.IsNullOrEmpty(comment) == false)
            {
                // Windows line breaks in the free-text comment become HTML breaks; other newline
                // forms are left as they are.
                WriteLineBreak(comment.Replace("\r\n", "<br>"));
            }
            WriteLineBreak("<p><strong>Дата анализа:</strong>");
            // Injections are listed in InjectionTime order, regardless of their order in
            // Calc.InjectionUsed.
            foreach (var inject in Helper.Sort(Calc.InjectionUsed, (a, b) => a.InjectionTime.CompareTo(b.InjectionTime)))
            {
                WriteLineBreak(ToString(inject));
            }
        }

        /// <summary>
        /// Builds the raw, non-normalized mole-fraction table: one column per used injection, then
        /// the measured relative range and its limit, and a remarks column only when some component
        /// has source remarks.
        /// </summary>
        protected void BuildSourceTable()
        {
            WriteTableHeader("Входные ненормализованные молярные доли, мол. %");

            // Each Attr.Make value is placed after the cell text it belongs to; the injection
            // column span equals Calc.InjectionUsed.Count, so the second header row must add
            // exactly that many injection cells.
            var headers = new List<object>{"Название", Attr.Make.Rowspan(2), "Значение мол. доли в хроматограммах, %", Attr.Make.Colspan(Calc.InjectionUsed.Count), "Отн. размах значений мол. долей, %", Attr.Make.Colspan(2)};

            if (Calc.HaveSourceRemarks)
            {
                headers.Add("Комментарии");
                headers.Add(Attr.Make.Rowspan(2));
            }

            WriteTableHeaderRow(headers.ToArray());

            // The same list is cleared and reused as the buffer for the second header row and for
            // every data row.
            headers.Clear();
            foreach (var inject in Calc.InjectionUsed)
            {
                headers.Add(inject.ToString());
            }
            headers.Add("значение");
            headers.Add("норматив");
            WriteTableHeaderRow(headers);

            // Components are ordered by Order, and components flagged IsFake are skipped entirely.
            var list = Helper.Sort(Calc.Components, (a, b) => a.Order.CompareTo(b.Order));
            foreach (var comp in list)
            {
                if (comp.IsFake == false)
                {
                    headers.Clear();
                    headers.Add(comp.Name);
                    // One cell is added per entry of comp.Points; the row lines up with the
                    // injection headers only when each component has one point per used injection.
                    foreach (var point in comp.Points)
                    {
                        headers.Add(ToStringByOptions(point.Xi));
                    }

                    // The relative range is highlighted when the RangeError bit is set in
                    // SourceRemarks; the bit test means other remark flags alongside it do not
                    // affect the highlighting.
                    headers.Add(RedIfNeed(ToString2(comp.Rj, false), ((comp.SourceRemarks & MI_CalcComponent.SourceRemark.RangeError) > 0)));
                    headers.Add(ToString2(comp.RjNorm, false));
                    if (Calc.HaveSourceRemarks)
                    {
                        headers.Add(ToString(comp.SourceRemarks));
                    }
                    WriteTableDataRow(headers.ToArray());
                }
            }
            headers.Clear();
            headers.Add("Сумма");
            // The sum row adds one cell per SummConcentration entry, then a single empty cell
            // spanning the range columns, plus the remarks column when present (3 instead of 2).
            foreach (var summ in Calc.SummConcentration)
            {
                headers.Add(ToString(summ.Value, 4));
            }
            headers.Add("");
            headers.Add(Attr.Make.Colspan(Calc.HaveSourceRemarks ? 3 : 2));
            WriteTableDataRow(headers);

            // Footnotes explaining the remark markers are written only when the remarks column
            // exists.
            if (Calc.HaveSourceRemarks)
            {
                WriteTableDataRow("*1 Значение размаха превышает норматив. Приемлемость полученных значений молярных долей компонента неудовлетворительная.<br>" +
                                  "*2 Не выполнено условие МИ № Г.001-2015 п.9.4 о немонотонности от анализа к анализу вычисленной молярной доли. Приемлемость полученных значений молярных долей компонента неудовлетворительная.<br>" +
                                  "*3 Выполнены все условия МИ № Г.001-2015 п.9.4. Контроль не проводится.<br>" +
                                  "*4 Компонент отсутствует в таблице 1  МИ № Г.001-2015.  Контроль параметров не выполняется.<br>" +
                                  "*5 Средняя молярная доля вне пределов действия норматива ОСКО. Контроль не выполняется.",
                                  Attr.Make.Colspan(6));
            }

            WriteTableFooter(1);
        }

        /// <summary>
        /// Lists the candidate calibration chromatograms by injection time, then names any
        /// components without calibration, then gives the overall verdict, in red when
        /// Calc.IsGradOk is false.
        /// </summary>
        protected void BuildGradCheck()
        {
            WriteLine("<h4>Проверка градуировки по МИ № Г.001-2015</h4>");
            WriteLineBreak("<strong>Градуировочные (предполагаемые для градуировки) хроматограммы:</strong>");
            foreach (var inject in Helper.Sort(Calc.GradChroms, (a, b)=>a.InjectionTime.CompareTo(b.InjectionTime)))
            {
                WriteLineBreak(ToString(inject));
            }
            {
                // The extra braces only limit the scope of emptyList; the empty-components line is
                // omitted when the list is empty.
                var emptyList = Calc.GradEmptyComponents;
                if (emptyList.Count > 0)
                {
                    WriteLineBreak("Отсутсвует градуировка у ", ListToString(emptyList));
                }
                WriteLineBreak(Calc.IsGradOk ? "Градуировка приемлема." : Red("Градуировка неприемлема."));
            }
        }

        /// <summary>
        /// Nothing is written unless the calibration control was completed, so the section is
        /// absent from the report rather than empty.
        /// </summary>
        protected void BuildGradControl()
        {
            if(!Calc.IsGradControlComplited)
                return;
            
            var gradControl = Calc.GradControl;
            WriteLine("<h4>Контроль градуировочной характеристики по МИ № Г.001-2015</h4>");
            WriteLineBreak("<p><strong>Хроматограммы для контроля градуировочной характеристики:</strong>");
            foreach (var inject in Helper.Sort(Calc.GradControlChromatograms, (a, b) => a.InjectionTime.CompareTo(b.InjectionTime)))
            {
                WriteLineBreak(ToString(inject));
            }
            // Mixed calibration groups only add a warning line; the verdict below still comes from
            // IsGradControlOk.
            if (gradControl.IsDifferentCalGroup)
            {
                WriteLineBreak("Хроматограммы имеют разные градуировочные зависимости. Контроль градуировки может быть некорректным.");
            }

            WriteLineBreak(gradControl.IsGradControlOk ? "Результаты контроля градуировочной характеристики удовлетворительные." : Red("Результаты контроля градуировочной характеристики неудовлетворительные."));
        }

        /// <summary>
        /// Writes the normalized composition with absolute and relative expanded uncertainty per
        /// component, then the carbon-group rows, then notes about out-of-range uncertainty and
        /// missing compressibility factors.
        /// </summary>
        protected void BuildNormalizeTable()
        {
            WriteTableHeader("<br>Нормализованный состав газа, оценка неопределенности");
            var haveRemarks = Calc.HaveNormalizeRemarks;

            var headers = new List<object> { "Название", Attr.Make.Rowspan(2), "Молярная доля, %", Attr.Make.Rowspan(2), "Расширенная неопрелённость", Attr.Make.Colspan(2) };
            if (haveRemarks)
            {
                headers.Add("Комментарии");
                headers.Add(Attr.Make.Rowspan(2));
            }
            WriteTableHeaderRow(headers.ToArray());

            WriteTableHeaderRow("Абс. мол.%", "Отн.%");
            var undefinesFHP = false;
            foreach (var comp in Helper.Sort(Calc.Components, (a, b) => a.Order.CompareTo(b.Order)))
            {
                // The displayed fraction is formatted against its absolute uncertainty; it may be
                // wrapped below with a "less than" or "more than" bound.
                var normalizeX = ToString12(comp.XNorm, comp.UndefinesAbs);
                var outOfRange = comp.DicComponent.RjConcentrationRange;
                double Xnorm = comp.XNorm;
                // Only components marked IsTrueMIComponent get the bound wording. For example,
                // with MinValue 0.001 and XNorm 0.0004 the cell reads "менее 0.001 (…)", with the
                // formatted fraction in brackets; values above MaxValue use "более" and MaxValue.
                if (!outOfRange.ValueInRange(Xnorm) && comp.DicComponent.IsTrueMIComponent)
                {
                    if (outOfRange.MinValue > Xnorm)
                    {
                        normalizeX = string.Format("менее {0} ({1})", ToString(outOfRange.MinValue, -1), normalizeX);
                    }
                    else
                    {
                        normalizeX = string.Format("более {0} ({1})", ToString(outOfRange.MaxValue, -1), normalizeX);
                    }
                }

                headers.Clear();
                headers.Add(comp.Name);
                headers.Add(normalizeX);
                // Remembers whether any component had an undefined (NaN) absolute uncertainty; the
                // note after the table depends on this flag.
                undefinesFHP |= double.IsNaN(comp.UndefinesAbs);
                headers.Add(ToString12(comp.UndefinesAbs, true));
                headers.Add(ToString2(comp.UndefinesRel, true));
                if (haveRemarks)
                {
                    headers.Add(ToString(comp.NormalizeRemarks));
                }
                WriteTableDataRow(headers.ToArray());
            }

            // Carbon-group rows reuse the same column layout; an empty remark cell is added when
            // the remarks column exists, so the row width matches the header.
            foreach (var _carbon in Calc.ListCarbon)
            {
                headers.Clear();
                headers.Add(_carbon.Name);
                headers.Add(ToString12(_carbon.Concentration, _carbon.UndefinesAbs));
                headers.Add(ToString12(_carbon.UndefinesAbs, true));

                headers.Add(ToString2(_carbon.UndefinesRel, true));
                if (haveRemarks)
                {
                    headers.Add(string.Empty);
                }
                WriteTableDataRow(headers.ToArray());
            }

            if (haveRemarks)
            {
                WriteTableDataRow("*1 Молярная доля выходит за диапазон МИ № Г.001-2015 таблица 2. Неопределённость рассчитана экстраполяцией.",
                    Attr.Make.Colspan(8));
            }
            WriteTableFooter(0);

            // The note on undefined methane uncertainty appears only when some uncertainty was NaN
            // and the setting is UndefinesFHP.Nan; with other settings no note is written.
            if (undefinesFHP)
            {
                if(Settings.UndefinesFHP == UndefinesFHP.Nan)
                {
                    WriteLineBreak();
                    WriteLineBreak("Примечание. Для компонентов вне диапазона измерений таблицы 2 МИ № Г.001-2015 неопределённость молярной доли не приписывается. Вследствие этого неопределённость молярной доли метана не может быть вычислена.");
                }
            }
            // Components lacking a compressibility factor for the set temperature are listed, and
            // conversion to volume percent is declared impossible.
            if (Calc.HaveNoCompressFactor.Count > 0)
            {
                WriteLineBreak("<br>Отсутствует для заданной температуры фактор сжимаемости для ", ListToString(Calc.HaveNoCompressFactor), ". Пересчёт в об.% невозможен.");
            }
        }

        /// <summary>
        /// Writes the accuracy-control table comparing measured normalized fractions with the
        /// control sample's predefined concentrations.
        /// </summary>
        protected void BuildAccuracyControlTable()
        {
            bool haveError = false;
            foreach (var comp in Calc.Components)
            {
                // The table is written only when at least one component with a predefined
                // (non-NaN) concentration has an identity other than _7_Other; the loop stops at
                // the first such component.
                if (!double.IsNaN(comp.ConcentrationPredefined) && comp.BaseElement.Identity != IdentityMethod._7_Other)
                {
                    haveError = true;
                    break;
                }
            }

            if (haveError == false)
                return;


            WriteTableHeader("<br>Контроль точности");
            var headers = new List<object> { "Название", Attr.Make.Rowspan(2), "Концентрация контрольного образца, мол. %", Attr.Make.Colspan(2), "Отклонение,мол.%", Attr.Make.Rowspan(2), "Норматив,мол.%", Attr.Make.Rowspan(2) };
            if (Calc.HaveAccuracyRemarks)
            {
                headers.Add("Комментарии");
                headers.Add(Attr.Make.Rowspan(2));
            }

            WriteTableHeaderRow(headers.ToArray());
            WriteTableHeaderRow("измеренная", "заданная");
            // Rows are then written for every component with a predefined concentration, whatever
            // its identity; the norm column is filled from comp.UndefinesAbs.
            foreach (var comp in Calc.Components)
            {

                if (!double.IsNaN(comp.ConcentrationPredefined))
                {
                    headers.Clear();
                    headers.Add(comp.Name);
                    headers.Add(ToString12(comp.XNorm, comp.UndefinesAbs));
                    headers.Add(ToString(comp.ConcentrationPredefined, -1));
                    headers.Add(ToString(comp.DeltaX, -1));
                    headers.Add(ToString12(comp.UndefinesAbs, true));
                    if (Calc.HaveAccuracyRemarks)
                    {
                        headers.Add(ToString(comp.AccuracyRemarks));
                    }
                    WriteTableDataRow(headers.ToArray());
                }
            }
            if (Calc.HaveAccuracyRemarks)
            {
                WriteTableDataRow("*1 Концентрация вне диапазона измерений по МИ № Г.001-2015 таблица 2. Расчёт норматива правильности невозможен.<br>" +
                                  "*2 Неконтролируемый компонент. Расчёт норматива правильности невозможен.<br>" +
                                  "*3 Компонент не удовлетворяет нормативу контроля правильности.<br>" +
                                  "*4 Концентрация компонента менее 0.010, котроль правильности для него не выполняется",
                                Attr.Make.Colspan(6));
            }
            WriteTableFooter(0);
        }

        /// <summary>
        /// Writes the calibration-control verdict and an operator signature line from the
        /// _gradControl field, so GradControl must be assigned before this runs.
        /// </summary>
        protected void BuildResult()
        {
            if (_gradControl.IsDifferentCalGroup)
            {
                WriteLineBreak("Хроматограммы имеют разные градуировочные зависимости. Контроль градуировки может быть некорректным.");
            }
            WriteLineBreak("<br><strong>Вывод:</strong>", _gradControl.IsGradControlOk ? "Результаты контроля градуировочной характеристики удовлетворительные." : Red("Результаты контроля градуировочной характеристики неудовлетворительные."));
            WriteLineBreak("<br>Оператор:_______________________________");
        }
        
        /// <summary>
        /// Expands a single GOST result into the five-part overload; a null result goes down the
        /// error path, which prints the stored exception.
        /// </summary>
        private void BuildIso6976(Calculation31369 calculation31369)
        {
            if(calculation31369 == null)
            {
                BuildIso6976(null, null, null, null, null);
            }
            else
            {
                BuildIso6976(calculation31369.GasProps, calculation31369.Convergence, calculation31369.UncertaintyCalc, calculation31369.GasParts, calculation31369.Options);
            }
        }

        /// <summary>
        /// Takes properties, parts and options from the first result, and convergence and
        /// uncertainty from the second; both must be non-null or the error path is used.
        /// </summary>
        private void BuildIso6976(Calculation31369 calculation31369, Calculation31369 calculation31369_BySingle)
        {
            if (calculation31369== null || calculation31369_BySingle == null)
            {
                BuildIso6976(null, null, null, null, null);
            }
            else
            {
                BuildIso6976(calculation31369.GasProps, calculation31369_BySingle.Convergence, calculation31369_BySingle.UncertaintyCalc, calculation31369.GasParts, calculation31369.Options);                
            }
        }
        /// <summary>
        /// Writes the reference conditions, then either an error line or two tables: the
        /// composition in molar, volume and mass percent, and the physical-chemical properties with
        /// convergence and both uncertainty kinds.
        /// </summary>
        private void BuildIso6976(GasProperties gasProps, GasConvergence convergence, Calculation31369Uncert uncert, PartsCalc gasParts, CalculationOptions options)
        {
            WriteLineBreak("<p><strong>Параметры расчета:</strong>");
            WriteLineBreak("Температура сгорания: ", Reference.TemperatureBurn, " °C");
            WriteLineBreak("Температура измерения: ", Reference.TemperatureMeasure, " °C");
            WriteLineBreak("Давление измерения: ", Reference.PressureMeasure, " кПа");
            // Convergence is not part of this check: when it alone is null, the tables are still
            // written and every convergence cell receives NaN.
            if (gasProps == null || uncert == null || gasParts == null || options == null)
            {
                // Shows the captured calculation exception in full when there is one, otherwise a
                // generic "unknown error" line; either way the rest of the section is skipped.
                WriteLineBreak(ExceptionCalculation31369 != null ? WebReportBuilderBaseEx<MI_GradCheck_Settings>.Red(ExceptionCalculation31369.ToString()) : WebReportBuilderBaseEx<MI_GradCheck_Settings>.Red("Неизвестная ошибка"));
                return;
            }
            
            WriteLineBreak("Набор справочных данных: ", string.IsNullOrEmpty(options.ReferenceSetPath) ? "Стандартный" : Path.GetFileName(options.ReferenceSetPath));

            WriteTableHeader("<br>Компонентный состав по ИСО 6976, ГОСТ 31369.");
            WriteTableHeaderRow("Название",
                                "Группа", Attr.Make.Width(170),
                                "Мол. %", Attr.Make.Width(100),
                                "Объем. %", Attr.Make.Width(100),
                                "Масс. %", Attr.Make.Width(100));

            var list = Helper.Sort(gasParts.Components, (a, b) => a.Order.CompareTo(b.Order));
            foreach(var comp in list)
            {
                // A component whose molar amount is at most 0.005 is marked with '*', which the
                // footnote row after the loop explains; 0.005 itself is marked.
                WriteTableDataRow(comp.AmountMolar <= 0.005 ? comp.Name + '*' : comp.Name, //Название
                                  comp.Group,//Группа
                                  SDRoundStr(comp.AmountMolar), //мол.
                                  SDRoundStr(comp.AmountVolume), //обьем
                                  SDRoundStr(comp.AmountMass)); //масс
            }
            WriteTableDataRow("Знаком \"*\" отмечены компоненты, содержание которых не превышает 0.005 мол. %", Attr.Make.Colspan(5));
            WriteTableFooter(1);

            WriteTableHeader("Физико-химические показатели газа по ИСО 6976, ГОСТ 31369");
            WriteTableHeaderRow("Параметр",
                                Attr.Make.Rowspan(2).Width(200),
                                "Значение",
                                Attr.Make.Rowspan(2).Width(80),
                                "Сходимость, прям. выч., абс. ед.",
                                Attr.Make.Rowspan(2).Width(80),
                                "Неопред. (прил. N)",
                                Attr.Make.Width(180).Colspan(2),
                                "Неопред. (прил. M), абс. ед.",
                                Attr.Make.Rowspan(2).Width(80)
                                );
            WriteTableHeaderRow("абс. ед.",Attr.Make.Width(80),
                                    "отн.%");

            // Molar mass and compressibility use Options.ReportRoundLength for the value, while
            // later rows fix their own rounding; both rows pass NaN for the annex-M uncertainty.
            __WriteGasParamRow("Молярная масса, г/моль", gasProps.MolarMass, Options.ReportRoundLength, convergence == null ? double.NaN : convergence.CMolarMass, uncert == null ? double.NaN : uncert.UMolarMass, double.NaN);
            __WriteGasParamRow("Фактор сжимаемости", gasProps.CompressFactor, Options.ReportRoundLength, convergence == null ? double.NaN : convergence.CCompressFactor, uncert == null ? double.NaN : uncert.UCompressFactor, double.NaN);

            // Conversion factor passed to ToKKal for per-mole rows, whose base unit is kJ;
            // per-kilogram and per-cubic-metre rows are in MJ and pass 1e6 instead.
            const double CoefKCalKJ = 1000;
            __WriteGasParamRow("Молярная теплота сгорания<br>высшая, кДж/моль", gasProps.CalorificMolarSuperior, 2, convergence == null ? double.NaN : convergence.CQMolarSuperior, uncert == null ? double.NaN : uncert.UQMolarSuperior, uncert == null ? double.NaN : uncert.UQMolarSuperiorQuota);
            // Each kcal row mirrors the kJ or MJ row above it, converting the value, convergence
            // and both uncertainties with the same factor, so the columns stay comparable.
            if (Settings.InKKAL)
            {
                __WriteGasParamRow("Молярная теплота сгорания<br>высшая, ккал/моль", ToKKal(gasProps.CalorificMolarSuperior, CoefKCalKJ), 3, convergence == null ? double.NaN : ToKKal(convergence.CQMolarSuperior, CoefKCalKJ), uncert == null ? double.NaN : ToKKal(uncert.UQMolarSuperior, CoefKCalKJ), uncert == null ? double.NaN : ToKKal(uncert.UQMolarSuperiorQuota, CoefKCalKJ));
            }
            __WriteGasParamRow("Молярная теплота сгорания<br>низшая, кДж/моль", gasProps.CalorificMolarInferior, 2, convergence == null ? double.NaN : convergence.CQMolarInferior, uncert == null ? double.NaN : uncert.UQMolarInferior, uncert == null ? double.NaN : uncert.UQMolarInferiorQuota);
            if (Settings.InKKAL)
            {
                __WriteGasParamRow("Молярная теплота сгорания<br>низшая, ккал/моль", ToKKal(gasProps.CalorificMolarInferior, CoefKCalKJ), 3, convergence == null ? double.NaN : ToKKal(convergence.CQMolarInferior, CoefKCalKJ), uncert == null ? double.NaN : ToKKal(uncert.UQMolarInferior, CoefKCalKJ), uncert == null ? double.NaN : ToKKal(uncert.UQMolarInferiorQuota, CoefKCalKJ));
            }


            __WriteGasParamRow("Массовая теплота сгорания<br>высшая, МДж/кг", gasProps.CalorificMassSuperior, 2, convergence == null ? double.NaN : convergence.CQMassSuperior, uncert == null ? double.NaN : uncert.UQMassSuperior, double.NaN);
            if (Settings.InKKAL)
            {
                __WriteGasParamRow("Массовая теплота сгорания<br>высшая, ккал/кг", ToKKal(gasProps.CalorificMassSuperior, 1e6), 0, convergence == null ? double.NaN : ToKKal(convergence.CQMassSuperior, 1e6), uncert == null ? double.NaN : ToKKal(uncert.UQMassSuperior, 1e6), double.NaN);
            }
            __WriteGasParamRow("Массовая теплота сгорания<br>низшая, МДж/кг", gasProps.CalorificMassInferior, 2, convergence == null ? double.NaN : convergence.CQMassInferior, uncert == null ? double.NaN : uncert.UQMassInferior, double.NaN);
            if (Settings.InKKAL)
            {
                __WriteGasParamRow("Массовая теплота сгорания<br>низшая, ккал/кг", ToKKal(gasProps.CalorificMassInferior, 1e6), 0, convergence == null ? double.NaN : ToKKal(convergence.CQMassInferior, 1e6), uncert == null ? double.NaN : ToKKal(uncert.UQMassInferior, 1e6), double.NaN);
            }

            // Section header rows span all six columns; the ideal-gas block follows and the
            // real-gas block uses the same row pattern with the Real properties.
            WriteTableDataRow("<strong>Идеальный газ</strong>", Attr.Make.Colspan(6));
            __WriteGasParamRow("Объемная теплота сгорания<br>высшая, МДж/м³", gasProps.CalorificVolumeIdealSuperior, 2, convergence == null ? double.NaN : convergence.CQVolumeIdealSuperior, uncert == null ? double.NaN : uncert.UQVolumeIdealSuperior, uncert == null ? double.NaN : uncert.UQVolumeSuperiorQuota);
            if (Settings.InKKAL)
            {
                __WriteGasParamRow("Объемная теплота сгорания<br>высшая, ккал/м³", ToKKal(gasProps.CalorificVolumeIdealSuperior, 1e6), 0, convergence == null ? double.NaN : ToKKal(convergence.CQVolumeIdealSuperior, 1e6), uncert == null ? double.NaN : ToKKal(uncert.UQVolumeIdealSuperior, 1e6), uncert == null ? double.NaN : ToKKal(uncert.UQVolumeSuperiorQuota, 1e6));
            }
            __WriteGasParamRow("Объемная теплота сгорания<br>низшая, МДж/м³", gasProps.CalorificVolumeIdealInferior, 2, convergence == null ? double.NaN : convergence.CQVolumeIdealInferior, uncert == null ? double.NaN : uncert.UQVolumeIdealInferior, uncert == null ? double.NaN : uncert.UQVolumeInferiorQuota);
            if (Settings.InKKAL)
            {
                __WriteGasParamRow("Объемная теплота сгорания<br>низшая, ккал/м³", ToKKal(gasProps.CalorificVolumeIdealInferior, 1e6), 0, convergence == null ? double.NaN : ToKKal(convergence.CQVolumeIdealInferior, 1e6), uncert == null ? double.NaN : ToKKal(uncert.UQVolumeIdealInferior, 1e6), uncert == null ? double.NaN : ToKKal(uncert.UQVolumeInferiorQuota, 1e6));
            }
            // Relative density has no annex-M uncertainty, so NaN is passed for that column, as
            // for molar and mass heating values.
            __WriteGasParamRow("Плотность относительная", gasProps.RelativeDensityIdeal, 4, convergence == null ? double.NaN : convergence.CRelativeDensityIdeal, uncert == null ? double.NaN : uncert.URelativeDensityIdeal, double.NaN);
            __WriteGasParamRow("Плотность, кг/м³", gasProps.AbsoluteDensityIdeal, 4, convergence == null ? double.NaN : convergence.CAbsoluteDensityIdeal, uncert == null ? double.NaN : uncert.UAbsoluteDensityIdeal, uncert == null ? double.NaN : uncert.UAbsoluteDensityQuota);
            __WriteGasParamRow("Число Воббе, МДж/м³", gasProps.WobbeIndexIdeal, 2, convergence == null ? double.NaN : convergence.CWobbeIndexIdeal, uncert == null ? double.NaN : uncert.UWobbeIndexIdeal, double.NaN);
            if (Settings.InKKAL)
            {
                __WriteGasParamRow("Число Воббе, ккал/м³", ToKKal(gasProps.WobbeIndexIdeal, 1e6), 0, convergence == null ? double.NaN : ToKKal(convergence.CWobbeIndexIdeal, 1e6), uncert == null ? double.NaN : ToKKal(uncert.UWobbeIndexIdeal, 1e6), double.NaN);
            }

            WriteTableDataRow("<strong>Реальный газ</strong>", Attr.Make.Colspan(6));
            __WriteGasParamRow("Объемная теплота сгорания<br>высшая, МДж/м³", gasProps.CalorificVolumeRealSuperior, 2, convergence == null ? double.NaN : convergence.CQVolumeRealSuperior, uncert == null ? double.NaN : uncert.UQVolumeRealSuperior, uncert == null ? double.NaN : uncert.UQVolumeSuperiorRealQuota);
            if (Settings.InKKAL)
            {
                __WriteGasParamRow("Объемная теплота сгорания<br>высшая, ккал/м³", ToKKal(gasProps.CalorificVolumeRealSuperior, 1e6), 0, convergence == null ? double.NaN : ToKKal(convergence.CQVolumeRealSuperior, 1e6), uncert == null ? double.NaN : ToKKal(uncert.UQVolumeRealSuperior, 1e6), uncert == null ? double.NaN : ToKKal(uncert.UQVolumeSuperiorRealQuota, 1e6));
            }
            __WriteGasParamRow("Объемная теплота сгорания<br>низшая, МДж/м³", gasProps.CalorificVolumeRealInferior, 2, convergence == null ? double.NaN : convergence.CQVolumeRealInferior, uncert == null ? double.NaN : uncert.UQVolumeRealInferior, uncert == null ? double.NaN : uncert.UQVolumeInferiorRealQuota);
            if (Settings.InKKAL)
            {
                __WriteGasParamRow("Объемная теплота сгорания<br>низшая, ккал/м³", ToKKal(gasProps.CalorificVolumeRealInferior, 1e6), 0, convergence == null ? double.NaN : ToKKal(convergence.CQVolumeRealInferior, 1e6), uncert == null ? double.NaN : ToKKal(uncert.UQVolumeRealInferior, 1e6), uncert == null ? double.NaN : ToKKal(uncert.UQVolumeInferiorRealQuota, 1e6));
            }
            __WriteGasParamRow("Плотность относительная", gasProps.RelativeDensityReal, 4, convergence == null ? double.NaN : convergence.CRelativeDensityReal, uncert == null ? double.NaN : uncert.URelativeDensityReal, double.NaN);
            __WriteGasParamRow("Плотность, кг/м³", gasProps.AbsoluteDensityReal, 4, convergence == null ? double.NaN : convergence.CAbsoluteDensityReal, uncert == null ? double.NaN : uncert.UAbsoluteDensityReal, uncert == null ? double.NaN : uncert.UAbsoluteDensityRealQuota);
            __WriteGasParamRow("Число Воббе, МДж/м³", gasProps.WobbeIndexReal, 2, convergence == null ? double.NaN : convergence.CWobbeIndexReal, uncert == null ? double.NaN : uncert.UWobbeIndexReal, double.NaN);
            if (Settings.InKKAL)
            {
                __WriteGasParamRow("Число Воббе, ккал/м³", ToKKal(gasProps.WobbeIndexReal, 1e6), 0, convergence == null ? double.NaN : ToKKal(convergence.CWobbeIndexReal, 1e6), uncert == null ? double.NaN : ToKKal(uncert.UWobbeIndexReal, 1e6), double.NaN);
            }

            WriteTableFooter(0);
        }
        /// <summary>
        /// Writes one property row. The relative uncertainty is derived here as 100 * uncert /
        /// value: for example, uncert 0.05 with value 37.5 gives 0.1333…, which SDRoundStr formats
        /// with precision 2. A NaN input yields NaN, and a zero value makes the division infinite
        /// or NaN.
        /// </summary>
        private void __WriteGasParamRow(string pname, double value, int round, double delta, double uncert, double quncert)
        {
            WriteTableDataRow(pname,
                             RoundStr(value, round),
                             SDRoundStr(delta, 2),
                             "± " + SDRoundStr(uncert, 2),
                             "± " + SDRoundStr(100 * uncert / value, 2),
                             SDRoundStr(quncert, 2)
                             );
        }
        /// <summary>
        /// Three-column variant with only the value and one uncertainty, formatted by the Ex
        /// rounding helpers; no caller of it appears in this report.
        /// </summary>
        private void __WriteGasParamRow(string pname, double value, int round, double uncert)
        {
            WriteTableDataRow(pname,
                             RoundStrEx(value, round),
                             SDRoundStrEx(uncert, 2)
                             );
        }

        #endregion //Build
    }
}
