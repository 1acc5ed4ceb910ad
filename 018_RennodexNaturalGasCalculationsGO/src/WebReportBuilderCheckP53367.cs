/*
 * Builds the HTML report for the GOST R 53367-2009 check from a CheckP53367 result and the
 * Gost_P53367_Settings found in Options. BuildReportBody drives the whole report. It resolves
 * Settings, writes the inherited caption and setup blocks, then the sample identification and the
 * checked chromatograms. Only when all chromatograms share one composition does it add the
 * optional sections chosen by the settings flags and by what the check produced. Each section
 * writes tables row by row through the inherited Write helpers, with attribute entries such as
 * Rowspan, Colspan or Red placed after the cell they apply to. The two RemarkToString overloads
 * turn per-component remark kinds or numbered check-level remarks into sentences.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;


using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.IO;
using Rennodex.NaturalGas.IO.Reporting;
using Rennodex.NaturalGas.Plugins.Utils;


using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;

namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    public class WebReportBuilderCheckP53367 : WebReportBuilder_GradCheckP53367
    {     
        /// <summary>
        /// Must be assigned before the report is built, because every section reads its data from
        /// this object.
        /// </summary>
        public CheckP53367 Check { get; set; }

        /// <summary>
        /// Assigned only in BuildReportBody by casting Options, so the section methods rely on that
        /// cast having run first.
        /// </summary>
        public Gost_P53367_Settings Settings { get; private set; }
        
        #region Ремарки
        /// <summary>
        /// Looks up the extra data stored for a numbered remark in Check.Remarks.RemarksDic. It
        /// returns false and a null list when the number has no entry.
        /// </summary>
        private bool GetRemarksAdds(uint remark, out List<dynamic> list)
        {
            list = null;
            if (Check.Remarks.RemarksDic.ContainsKey(remark))
            {
                list = Check.Remarks.RemarksDic[remark];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds one sentence for a per-component remark. The singular or plural wording is chosen
        /// by whether the remark's list holds more than one item. For example, CountMeasureLess6
        /// with one concentration X gives "Число измерений менее 6, для концентрации X. Контроль
        /// точности некорректен."
        /// </summary>
        private string RemarkToString(ComponentCheckRemark remark, ComponentCheck componentCheck)
        {
            // The list is fetched before the switch, so the remark must be a key in the
            // component's Remarks even for ControlParameterIsDifferent, whose text does not use
            // it.
            List<dynamic> item = componentCheck.Remarks[remark];
            StringBuilder sbremarks = new StringBuilder();
            switch (remark)
            {
                case ComponentCheckRemark.CountMeasureLess6:
                   sbremarks.Append("Число измерений менее 6, для ");
                                            sbremarks.Append(item.Count > 1 ? "концентраций: " : "концентрации ");
                                            sbremarks.Append(ListToString(item));
                                            sbremarks.Append(".");
                                            sbremarks.Append(" Контроль точности некорректен.");
                    break;
                case ComponentCheckRemark.DefinesMoreThanOneUndefines:
                    sbremarks.Append(item.Count > 1 ? "Для концентраций: " : "Для концентрации ");
                                            sbremarks.Append(ListToString(item));
                                            sbremarks.Append(" обнаружено больше одной неопределенности. Расчёт норматива расхождения невозможен.");
                    break;
                case ComponentCheckRemark.ConcentrationAboveNormTable1:
                    sbremarks.Append(item.Count > 1 ? "Заданные концентрации: " : "Заданная концентрация ");
                                            sbremarks.Append(ListToString(item));
                                            sbremarks.Append(" выходит за диапазон измерений по таблице 1 ГОСТ Р 53367. Расчёт норматива расхождения градуировочных коэффициентов невозможен.");
                    break;
                case ComponentCheckRemark.UndefinesIsAboveNorm:
                    sbremarks.Append("Неопределённость ГСО не соответствует требованиям таблицы А.1 ГОСТ Р 53367, ");
                                            sbremarks.Append(item.Count > 1 ? "для концентраций: " : "для концентрации: ");
                                            sbremarks.Append(ListToString(item));
                    break;
                case ComponentCheckRemark.FunctionIsDifferent:
                    sbremarks.Append(item.Count > 1 ? "Для концентраций: " : "Для концентрации ");
                                            sbremarks.Append(ListToString(item));
                                            sbremarks.Append(" заданы разные градуировочные функции. Расчёт некоторых параметров невозможен.");
                    break;
                case ComponentCheckRemark.FunctionIsFail:
                    sbremarks.Append(item.Count > 1 ? "В хроматограммах: " : "В хроматограмме ");
                                            sbremarks.Append(ListToString(item));
                                            sbremarks.Append(" используется градуировочная функция, несоответствующая ГОСТ Р 53367. Расчёт некоторых параметров невозможен.");
                    break;
                case ComponentCheckRemark.UndefinesIsNotSet:
                    sbremarks.Append(item.Count > 1 ? "В хроматограммах: " : "В хроматограмме ");
                                            sbremarks.Append(ListToString(item));
                                            sbremarks.Append(" отсутсвует неопредленность. Расчёт норматива расхождения невозможен.");
                    break;
                case ComponentCheckRemark.RazmahIsAboveNorm:
                    sbremarks.Append(item.Count > 1 ? "Для концентраций: " : "Для концентрации ");
                                            sbremarks.Append(ListToString(item));
                                            sbremarks.Append(" размах коэффициента больше норматива.");
                    break;
                case ComponentCheckRemark.ControlParameterIsDifferent:
                    sbremarks.Append("В разных хромтаограммах используется разный контролируемый параметр(площадь/высота/коэффициент)");
                    break;
                // An unknown remark kind produces a "not found" sentence instead of stopping the
                // report.
                default:
                    sbremarks.Append(String.Format("Ремарка \"{0}\" не найдена", remark));
                    break;
            }
            return sbremarks.ToString();
        }

        /// <summary>
        /// Formats a numbered check-level remark. Only number 4 has a text, which lists components
        /// that failed the trueness check. Any other number yields a "does not exist" sentence, and
        /// number 4 without extra data yields a note about the missing data.
        /// </summary>
        private string RemarkToString(uint remark)
        {
            List<dynamic> item;
            StringBuilder sbremarks = new StringBuilder();

            switch (remark)
            {
                case  4:
                    if (!GetRemarksAdds(remark, out item))
                        return String.Format("для замечания №{0} - отсутсвуют доп. данные", remark);
                    // Unlike the other overload, this tests Count == 1, so an empty list gets the
                    // plural wording.
                    sbremarks.Append(item.Count == 1 ? "Не удовлетворяет " : "Не удовлетворяют ");
                    sbremarks.Append("контролю правильности ");
                    sbremarks.Append(item.Count == 1 ? "компонент " : "компоненты: ");
                    sbremarks.Append(ListToString(item));
                    return sbremarks.ToString();
            }
            return String.Format("Ремарки №{0} - не существует", remark);
        }
        #endregion

        #region Отрисовка тела
        /// <summary>
        /// Writes the sample block. The block lists each distinct non-empty sample name from the
        /// checked chromatograms once, in first-seen order. It then adds the sampling date and
        /// place only when they are set in the settings.
        /// </summary>
        protected void BuildPropbeIdentification()
        {
            WriteLineBreak("<p><strong>Идентификация пробы:</strong>");
                                    // Идентификация пробы
                                    List<string> probeIdentifiers = new List<string>();
                                    foreach (Injection inject in Check.CheckChroms)
                                    {
                                        if (!String.IsNullOrEmpty(inject.Sample))
                                        {
                                            var flgAdd = true;
                                            // A linear search keeps duplicates out while
                                            // preserving the order in which the names first
                                            // appear.
                                            foreach (var probeIdentifier in probeIdentifiers)
                                            {
                                                if (probeIdentifier == inject.Sample)
                                                {
                                                    flgAdd = false;
                                                    break;
                                                }
                                            }
                                            if (flgAdd)
                                                probeIdentifiers.Add(inject.Sample);
                                        }
                                    }
                                    // With no named samples the cylinder line is omitted entirely.
                                    if (probeIdentifiers.Count > 0)
                                        WriteLineBreak("Идентификация баллона: ", ListToString(probeIdentifiers));
                                    // Zero ticks is the default DateTime value, used here to mean
                                    // that no sampling date was entered.
                                    if (Settings.SamplingDate.Ticks != 0)
                                        WriteLineBreak(string.Format("Дата отбора пробы: {0}", Settings.SamplingDate));
                                    if (!String.IsNullOrEmpty(Settings.SamplingPlace))
                                        WriteLineBreak(string.Format("Точка отбора пробы: {0}", Settings.SamplingPlace));
            
        }

       

        /// <summary>
        /// Writes the calculation heading and the list of chromatograms whose composition is
        /// evaluated.
        /// </summary>
        private void BuildCheckCaption()
        {
            WriteLine("<br><h4>Расчёт состава серосодержащих по ГОСТ Р 53367-2009</h4>");
                                    WriteLineBreak("<strong>Хроматограммы пробы:</strong>");
                                    WriteHroms(Check.CheckChroms);
                                    WriteLineBreak();
        }

        /// <summary>
        /// Writes the table of calibration functions, then a remark block about inconsistencies
        /// between chromatograms. FunctionToStr.CountDigit is set from the report rounding length
        /// before any function is written.
        /// </summary>
        private void BuildComponentsWithFunction()
        {
            FunctionToStr.CountDigit = Options.ReportRoundLength;
                                // Список компоневетов градуировочных функций
                                if (Check.ComponentsWithFunctions.Count > 0)
                                {
                                    WriteTableHeader("Градуировочные функции");
                                    WriteTableHeaderRow("Название", "Функция");
                                    foreach (var component in Check.ComponentsWithFunctions)
                                    {
                                        // Undetected components show "-" instead of a function.
                                        WriteTableDataRow(component.Name,
                                            component.Detection == IdentityMethod.Undetected ? "-" :
                                                BaseFunction.FunctionToString(
                                                    component.Function, 
                                                    component.FunctionFactors));
                                    }
                                    WriteTableFooter();
                                }
                                
                            { // Ремарки
                                // The flag makes the remark heading appear once, before the first
                                // remark line, whichever of the following lists are non-empty.
                                var flgHaveRemark = false;
                    
                                if (Check.ComponentsNotPresentInAllChroms.Count > 0)
                                {
                                    WriteRemark();
                                    flgHaveRemark = true;
                                    WriteLineBreak(ListToString(Check.ComponentsNotPresentInAllChroms) + (Check.ComponentsNotPresentInAllChroms.Count > 1 ? " - присутсвуют не на всех хроматограммах" : "- присутсвует не на всех хроматограммах"));
                                }
                                if (Check.ComponentsWithDifferentCoefficients.Count > 0)
                                {
                                    if (!flgHaveRemark)
                                    {
                                        WriteRemark();
                                        flgHaveRemark = true;
                                    }
                                    WriteLineBreak(ListToString(Check.ComponentsWithDifferentCoefficients) + (Check.ComponentsWithDifferentCoefficients.Count > 1 ? " - в разных хроматограммах имеют различные градуировочные коэффициенты" : " - в разных хроматограммах имеет различные градуировочные коэффициенты"));
                                }
                                if (Check.ComponentsWithDifferentFunction.Count > 0)
                                {
                                    if (!flgHaveRemark)
                                    {
                                        WriteRemark();
                                        flgHaveRemark = true;
                                    }
                                    WriteLineBreak(ListToString(Check.ComponentsWithDifferentFunction) + (Check.ComponentsWithDifferentFunction.Count > 1 ? " - в разных хроматограммах имеют различные градуировочные функции" : " - в разных хроматограммах имеет различные градуировочные функции"));
                                }
                                // This is the last list, so the flag no longer needs updating
                                // after the heading is written.
                                if (Check.NotControledComponents.Count > 0)
                                {
                                    if (!flgHaveRemark)
                                       WriteRemark();
                                    WriteLineBreak("Неконтролируемые компоненты: " + ListToString(Check.NotControledComponents));
                            }
                            // The trailing break is written whether or not any remark was shown.
                            WriteLineBreak();
            }
        }
        /// <summary>
        /// Writes the input concentration table with one column per checked chromatogram. The first
        /// header row spans "Название" over two rows and the group caption over all chromatogram
        /// columns. The second row holds the chromatogram labels.
        /// </summary>
        private void BuildSourceData()
        {
            // Исходные данные

                                WriteTableHeader("Входные данные, мг/м³");
                                WriteTableHeaderRow("Название", Attr.Make.Rowspan(2), "Хроматограмма/Концентрация", Attr.Make.Colspan(Check.CheckChroms.Count));
                                // The same list first carries the chromatogram labels and is then
                                // cleared and reused for every data row.
                                List<object> headers = new List<object>();
                                foreach (var inj in Check.CheckChroms)
                                {
                                    headers.Add(inj.ToString());
                                }
                                WriteTableHeaderRow(headers);
                
                                // Построение таблицы исходных данных
                                foreach (var component in Check.ComponentsGroupByName)
                                {
                                    var componentName = component.Key;
                                    headers.Clear();
                                    headers.Add(componentName);
                                    foreach (var inj in Check.CheckChroms)
                                    {
                                        // A component missing from a chromatogram gives "-" in
                                        // that column, so every row keeps the same number of
                                        // cells.
                                        var currentComponent = inj.Components.Find(componentName);
                    
                                        headers.Add(ReferenceEquals(currentComponent, null) ? "-" : ToString(currentComponent.Concentration,0));
                                    }
                                    WriteTableDataRow(headers);
                                }

                                WriteTableFooter(1);
        }

        /// <summary>
        /// Writes the detection-limit section. Apart from its heading, the section appears only
        /// when a blank chromatogram is named in the settings.
        /// </summary>
        private void BuildCalcLimit()
        {
            WriteLineBreak("<strong>Предел детектирования</strong><br>");
                                {
                                    // Предел детектирования

                                    if (!String.IsNullOrEmpty(Settings.ZeroChrom))
                                    {
                                        WriteLine("Хроматограмма холостого анализа:");
                                        WriteLineBreak(Check.ZeroChrom, "<br>");

                                        WriteTableHeader("");
                                        WriteTableHeaderRow("Название", "Предел детектирования, мг/м³", "Норматив, мг/м³");

                                        List<dynamic> lstr = new List<dynamic>();
                                        foreach (var item in Check.ComponentCheckList)
                                        {
                                            // Undetected components get no row.
                                            if (!item.IsUndetected)
                                            {
                                                lstr.Clear();
                                                lstr.Add(item.Name);
                                                lstr.Add(ToString(item.Limit, 2));
                                                // The red marker follows the limit cell, so only an
                                                // over-norm limit is highlighted.
                                                if (item.IsLimitAboveNorm)
                                                    lstr.Add(Attr.Make.Red());
                                                lstr.Add(ToString(item.LimitNorm, 1));
                                                WriteTableDataRow(lstr);
                                            }
                                        }
                                    
                                        WriteTableFooter();

                                        {
                                            // The flag keeps the remark heading to a single
                                            // occurrence when both remark lists are non-empty.
                                            var flgRemarks = false;
                                            if (Check.LimitNotHaveData.Count > 0)
                                            {
                                                WriteRemark();
                                                flgRemarks = true;
                                                WriteLineBreak("Отсутвует участок хроматограммы холостого анализа у: ", ListToString(Check.LimitNotHaveData), ". Расчёт предела детектирования не возможен.");
                                            }
                                            if (Check.LimitNotTrueFunction.Count > 0)
                                            {
                                                if (!flgRemarks)
                                                    WriteRemark();
                                                WriteLineBreak("Градуировочная функция не соответсвует ГОСТ Р 53367 у: ", ListToString(Check.LimitNotTrueFunction), ". Расчёт предела детектирования не возможен.");
                                            }
                                            WriteLineBreak();
                                        }
                                    }
                                }
        }

        /// <summary>
        /// Writes one row per pair of neighbouring peaks with their resolution.
        /// </summary>
        private void BuildPeaksNear()
        {
            // Разрешение
                                WriteTableHeader("Разрешение соседних пиков");
                                WriteTableHeaderRow("Название", "Разрешение");
                                foreach (var item in Check.ResolutionCheckList)
                                {
                                    WriteTableDataRow(string.Format("{0} - {1}", item.ComponentName, item.NextPeakName),
                                        ToString(item.Resolution, 0));
                                }
                                WriteTableFooter(1);
        }

        /// <summary>
        /// Writes the uncertainty table for each checked component, followed by rows for mercaptan
        /// and total sulfur, and then the remarks. The two summary rows leave the discrepancy and
        /// norm cells empty.
        /// </summary>
        private void BuildPeaksUndefines()
        {
            WriteTableHeader("Серосодержащие компоненты газа, оценка неопределенности");
                                WriteTableHeaderRow("Название", "Концентрация, мг/м³", "Относительная неопределённость, %", "Абсолютная неопределённость, мг/м³", "Расхождение, отн. %", "Норматив расхождения, %");
                                int md = 0;
                                foreach (var component in Check.ComponentCheckList)// перебираем компоненты
                                {
                                    // md is passed by reference to Round12, and the value it holds
                                    // afterwards is used as the digit count for both the
                                    // concentration and the absolute uncertainty. This keeps the
                                    // two columns rounded alike.
                                    double rndVal = Helper.Round12(component.Uabs, ref md);
                                    // When the absolute uncertainty is NaN there is no digit count
                                    // to match, so the concentration falls back to the report
                                    // rounding length.
                                    string s = double.IsNaN(component.Uabs) ? ToString(Helper.RoundMd(component.Cmid, Settings.ReportRoundLength), 0) : Helper.DoubleToString(Helper.Round(component.Cmid, md), md);

                                    var htmlBuilder = new List<dynamic>
                                                          {
                                                              component.Name,
                                                              s,
                                                              ToString(component.Urel, 2),
                                                              Helper.DoubleToString(rndVal, md),
                                                              ToString(component.Rc, 2)
                                                          };
                                    // The red marker follows the discrepancy cell, so it
                                    // highlights that value when it exceeds the norm.
                                    if (!component.IsRcNorm)
                                        htmlBuilder.Add(Attr.Make.Red());
                                    htmlBuilder.Add(ToString(component.Rlim, -1));
                                    WriteTableDataRow(htmlBuilder);
                                }

                                // Mercaptan sulfur is rounded the same way, from its own
                                // uncertainty and concentration C.
                                double rndValMek = Helper.Round12(Check.SMerkaptan.Uabs, ref md);
                                string smek = double.IsNaN(Check.SMerkaptan.Uabs) ? ToString(Helper.RoundMd(Check.SMerkaptan.C, Settings.ReportRoundLength), 0) : Helper.DoubleToString(Helper.Round(Check.SMerkaptan.C, md), md);

                                WriteTableDataRow("Меркаптановая сера",
                                                  smek,
                                                  ToString(Check.SMerkaptan.Urel, 2),
                                                  Helper.DoubleToString(rndValMek, md),
                                                  "", "");

                                double rndValObsh = Helper.Round12(Check.S.Uabs, ref md);
                                string sobsh = double.IsNaN(Check.S.Uabs) ? ToString(Helper.RoundMd(Check.S.C, Settings.ReportRoundLength), 0) : Helper.DoubleToString(Helper.Round(Check.S.C, md), md);
                                WriteTableDataRow("Общая сера",
                                                  sobsh,
                                                  ToString(Check.S.Urel, 2),
                                                  Helper.DoubleToString(rndValObsh, md),
                                                  "", "");
                                WriteTableFooter();
                                {
                                    var flgRemarks = false;
                                    // The first remark writes the heading and the second writes it
                                    // only if the first did not.
                                    if (Check.CountChromsNot3)
                                    {
                                        WriteRemark();
                                        flgRemarks = true;
                                        WriteLineBreak("Количество измерений не равно 3. Неопределённость компонентов и предел размаха являются некорректными.");
                                    }
                                    if (Check.ConcentrationAboveNorm.Count > 0)
                                    {
                                        if (!flgRemarks)
                                            WriteRemark();
                                        WriteLineBreak(ListToString(Check.ConcentrationAboveNorm), " - Концентрация ", (Check.ConcentrationAboveNorm.Count == 1 ? "компонента" : "компонентов"), " вне диапазона таблицы 1 ГОСТ 53367. Неопределённость не может быть приписана. Норматив расхождения расхождения отсутствует.");

                                    }
                                    WriteLineBreak();
                                }
        }

        /// <summary>
        /// Writes the accuracy section and its conclusion. Each detected component gets a table
        /// grouped by set concentration, with the first written row of each group carrying the
        /// concentration cell spanning the group's rows. Each component's remarks follow its table.
        /// The conclusion names the components that passed and those that failed.
        /// </summary>
        private void BuildCalcAccuracy()
        {
            WriteLineBreak("<strong>Контроль точности</strong><br>");

                                // подготавливаем данные
                                
                                foreach (var component in Check.ComponentCheckList)
                                {

                                    if (!component.IsUndetected)
                                    {
                                        WriteLineBreak(String.Format("<b>{0}</b>", component.Name));
                                        WriteTableHeader();
                                        // Two header rows: the first three captions span both rows
                                        // and the last two span two columns each. That is why the
                                        // second row has exactly four cells.
                                        WriteTableHeaderRow("Концентрация", Attr.Make.Rowspan(2), "Хроматограмма", Attr.Make.Rowspan(2), "Количество (объём)", Attr.Make.Rowspan(2), "Значение параметра", Attr.Make.Colspan(2), "Относительное расхождение, %", Attr.Make.Colspan(2));
                                        WriteTableHeaderRow(ControlParameterToString(component.ControlParameter), "Среднее", "Фактическое", "Норматив");
                                        double concentration;
                                        InjectionList injectionlist;
                                        List<dynamic> values;
                                        foreach (var valueGroup in component.ConcentrationGroup)
                                        {
                                            if (!component.IsUndetected)
                                            {
                                                concentration = valueGroup.Key;
                                                injectionlist = valueGroup.Value;
                                                
                                                // A fresh list per concentration starts with the
                                                // concentration cell and its rowspan. These reach
                                                // only the first written row, because the list is
                                                // cleared after each write.
                                                values = new List<dynamic>();
                                    
                                                values.Add(ToString(concentration, -1));
                                                int presentCount = 0;
                                                foreach (var inj in injectionlist)
                                                    if (!ReferenceEquals(inj.Components.Find(component.Name), null))
                                                        presentCount++;
                                                // The rowspan must equal the number of rows actually
                                                // written for this group, or the remaining cells
                                                // would shift into wrong columns.
                                                values.Add(Attr.Make.Rowspan(presentCount));
                                                bool flgHaveAplitude = true;
                                                foreach (var inject in injectionlist)
                                                {
                                                    // Per-concentration control data; K is indexed by
                                                    // the injection identifier to get that injection's
                                                    // parameter value.
                                                    var gcParam = component.DicRightControl[concentration];
                                                    var desiredComponent = inject.Components.Find(component.Name);
                                                    // An injection without this component writes no row
                                                    // and is not counted in the rowspan.
                                                    if (!ReferenceEquals(desiredComponent, null))
                                                    {
                                                        values.Add(inject);
                                                        values.Add(ToString(inject.Volume, 0));
                                                        values.Add(ToString(gcParam.K[inject.Identifier], 0));
                                                        // выделяем первую строку
                                                        if (flgHaveAplitude)
                                                        {
                                                            // Only the first written row of a group receives the
                                                            // extra cells from AddFlgFirstParam, which are given
                                                            // presentCount so that they match the rows below.
                                                            AddFlgFirstParam(values, gcParam, presentCount);
                                                            flgHaveAplitude = false;
                                                        }
                                                        WriteTableDataRow(values);
                                                        
                                                        values.Clear();
                                                    }
                                                }
                                            }
                                        }
                                        WriteTableFooter();
                                   
                                        if (component.HaveRemark)
                                        {
                                            WriteRemark();
                                            foreach (KeyValuePair<ComponentCheckRemark, List<dynamic>> item in component.Remarks)
                                            {
                                                WriteLineBreak(RemarkToString(item.Key, component));
                                            }
                                        }
                                        WriteLineBreak("");
                                    }
                                }
                                
                                WriteLineBreak("<strong>Вывод</strong>");
                                {
                                    // An empty passed list takes the first branch even when the
                                    // failed list is also empty. For example, with no components
                                    // at all, the report still says every component failed.
                                    if (Check.ControlAccuracy.Count == 0)
                                        WriteLineBreak(Red("Все компоненты не удовлетворяют контролю точности"));
                                    else if (Check.NotControlAccuracy.Count == 0)
                                        WriteLineBreak("Все компоненты удовлетвряют контролю точности");
                                    else
                                    {
                                        var sb = new StringBuilder();
                                        sb.Append(Check.ControlAccuracy.Count > 1 ? "Компоненты удовлетворяющие контролю точности: " : "Компонент удовлетворяющий контролю точности - ");
                                        sb.Append(ListToString(Check.ControlAccuracy));
                                        WriteLineBreak(sb.ToString(), "<br>");

                                        sb = new StringBuilder();
                                        sb.Append(Check.NotControlAccuracy.Count > 1 ? Red("Компоненты не удовлетворяющие контролю точности: ") : Red("Компонент не удовлетворяющий контролю точности - "));
                                        sb.Append(ListToString(Check.NotControlAccuracy));
                                        WriteLineBreak(sb.ToString());
                                    }
                                    WriteLineBreak("");
                                }

        }

        /// <summary>
        /// Writes the trueness table with measured and set concentration, deviation and the value
        /// in the last column for each component, followed by the numbered trueness remarks.
        /// </summary>
        private void BuildCalcTry()
        {
            #region Контроль правильности
            WriteTableHeader("Контроль правильности");

                                WriteTableHeaderRow("Название", Attr.Make.Rowspan(2), "Концентрация контрольного образца, мг/м³", Attr.Make.Colspan(2), "Отклонение", Attr.Make.Rowspan(2), "Норматив", Attr.Make.Rowspan(2));
                                WriteTableHeaderRow("Измеренная", "Заданная");
                        
                                List<dynamic> lstr = new List<dynamic>();
                                foreach (var item in Check.ComponentCheckList)
                                {
                                    int rnd;
                                    // The deviation is rounded by RoundMd with 2, and the digit
                                    // count it returns in rnd is then used for the measured
                                    // concentration, so both columns show the same decimals.
                                    var sex = Helper.DoubleToString(Helper.RoundMd(item.Dc, 2, out rnd), rnd);
                                    var sNX = Helper.DoubleToString(Helper.Round(item.Cmid, rnd), rnd);
                                    lstr.Clear();
                                    lstr.Add(item.Name);
                                    lstr.Add(sNX);
                                    lstr.Add(ToString(item.Cdef, -1));
                                    lstr.Add(sex);
                                    // The red marker follows the deviation cell and highlights it
                                    // when the component fails the trueness check.
                                    if (!item.IsConcentrationTry)
                                        lstr.Add(Attr.Make.Red());
                                    // The last column is filled from the component's absolute
                                    // uncertainty.
                                    lstr.Add(ToString(item.Uabs, 2));
                                    WriteTableDataRow(lstr);
                                }
                                WriteTableFooter();

                                if (Check.Remarks.HaveCalcTryRemarks)
                                {
                                    WriteRemark();
                                    foreach (var item in Check.Remarks.CalcTryRemarks)
                                        WriteLineBreak(RemarkToString(item));
                                }
                        WriteLineBreak();
#endregion
        }

        /// <summary>
        /// Writes the calibration-check block. The block lists the chromatograms used for the
        /// regression and the function table with its remarks. It then lists the chromatograms for
        /// which the calibration is acceptable or unacceptable, each list only when non-empty.
        /// </summary>
        protected void BuildGradCheck()
        {
            
                                WriteLineBreak("<p><strong>Проверка градуировки по ГОСТ Р 53367-2009</strong>");
                                WriteLineBreak("Хроматограммы для построения уравнения регрессии:");
                                WriteHroms(Check.GraduationAll);
                                WriteLineBreak("");
                                BuildComponentsWithFunction();
                                if (Check.GoodChroms.Count > 0)
                                {
                                    Write("Градуировка приемлема для хроматограмм: ");
                                    WriteHroms(Check.GoodChroms, true);
                                }
                
                                if (Check.BadChroms.Count > 0)
                                {
                                    Write("Градуировка " + Red("неприемлема") + " для хроматограмм: ");
                                    WriteHroms(Check.BadChroms, true);
                                }
            WriteLineBreak();
        }

        /// <summary>
        /// Entry point for the report body. It sets IsBuildFromChild before the inherited caption
        /// and setup builders run. It stops with an error line when Options is not a
        /// Gost_P53367_Settings. With the setup-data constructor defaults (accuracy and trueness
        /// on, limit and resolution off) and a homogeneous composition, the sequence is: source
        /// data if enabled, then calibration check and uncertainty. Accuracy follows if the check
        /// has it, and trueness if set concentrations exist.
        /// </summary>
        protected override void BuildReportBody()
        {
            IsBuildFromChild = true;

            Settings = Options as Gost_P53367_Settings;

            if (ReferenceEquals(Settings, null))
            {
                WriteLineBreak( "ОШИБКА 1: Отсутсвуют настройки");
                return;
            }

            BuildCaption();
            BuildSetupData();
            


            BuildPropbeIdentification();
            BuildCheckCaption();
            // A mixed composition across chromatograms suppresses every calculation section and
            // writes only a note.
            if (!Check.IsHaveDifferentComponents)
            {
                if (Settings.ReportShowSource)
                    BuildSourceData();
                BuildGradCheck();
                
                if (Settings.IsNeedCalcLimit)
                    BuildCalcLimit();
                
                if (Settings.IsNeedCalcResolution)
                    BuildPeaksNear();
                BuildPeaksUndefines();
                
                if (Settings.IsNeedCalcAccuracy && Check.IsHaveCalcAccuracy)
                    BuildCalcAccuracy();
                
                if (Settings.IsNeedCalcTry && Check.HaveDefConcentration)
                    BuildCalcTry();
            }
            else
                WriteLineBreak("<strong>Замечание</strong>. Состав хроматограмм неоднородный. Расчёт невозможен.");

            // The operator line is written on both branches, but not when the settings are
            // missing.
            WriteOperator();
        }
#endregion
    }
}
