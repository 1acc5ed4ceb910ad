/*
 * Compares the first and last checked dissolved-gas analyses of a unit and turns them into table
 * rows plus a text assessment. Calculate parses every gas reading under the ru-RU culture. It
 * passes each pair of readings through GetCalcAnalyse, which returns both concentrations, the
 * change per day and a level from GetComponentLevel. It then appends a total row, and that row's
 * name selects the timing thresholds. One Attitude built from the last analysis feeds two ratio
 * rule sets, while GetMinimalTimeByTdcg writes advice and an interval onto the last row before
 * Calculate reads them back into DefectsTransformer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using SysavanPlugin.Properties;
using PlugIn;

namespace IeeePlugIn
{
    /// <summary>
    /// Holds the options for a calculation run and the results of the latest Calculate call. The B
    /// coefficients are kept in the application settings, not in the instance.
    /// </summary>
    public class IeeeCalculation
    {
        /// <summary>
        /// Used by every parse and format in the class. ru-RU uses a comma as its decimal
        /// separator, so readings have dots replaced with commas before parsing, and limits written
        /// into LimitValue parse back the same way.
        /// </summary>
        private readonly IFormatProvider _culture;

        /// <summary>
        /// Only stores the options; no analysis data is read until Calculate. The showNotUsed flag
        /// decides whether Calculate adds the four extra rows after CO2.
        /// </summary>
        public IeeeCalculation(int accuracy, bool showNotUsed)
        {
            Accuracy = accuracy;
            ShowNotAnalysedComponent = showNotUsed;
            _culture = new CultureInfo("ru-RU", true);
        }

        /// <summary>
        /// Расчет анализа растворенных газов
        /// </summary>
        public IEnumerable<CalculationAnalyse> Calculate(ObservableCollection<Analyse> analyses,
                                                         ObservableCollection<SetupTable> voltageClasses,
                                                         out ObservableCollection<Attitude> attitudes)
        {
            // Only analyses with IsChecked take part, and only the first and last of them in
            // collection order are compared; any in between are not read. With none checked,
            // First() throws InvalidOperationException.
            List<Analyse> usedAnalyses = analyses.Where(analyse => analyse.IsChecked).ToList();
            // Setup rows whose Guarantee equals 4 supply the level limits. GetComponentLevel reads
            // indexes 0, 1 and 2, so at least three such rows are needed, and the first row's
            // value per gas also becomes each row's LimitValue.
            List<SetupTable> list = voltageClasses.Where(voltageClass => voltageClass.Guarantee == 4).ToList();
            ObservableCollection<Attitude> attitude = new ObservableCollection<Attitude>();
            // Dates are parsed with the ru-RU culture, so day-first strings are expected here and
            // in GetDateDifference.
            AbsValueHeaderOne = Convert.ToDateTime(usedAnalyses.First().AnalyseDate, _culture);
            AbsValueHeaderTwo = Convert.ToDateTime(usedAnalyses.Last().AnalyseDate, _culture);
            // Sum of the first analysis's H2, CH4, C2H2, C2H4, C2H6 and CO readings, leaving out
            // CO2; each reading keeps only the text before its first '+'. For H2 10, CH4 20, C2H2
            // 0, C2H4 5, C2H6 5 and CO 60 the sum is 100.
            double first = double.Parse(usedAnalyses.First().H2.MeasuredValue.Split('+')[0].Replace(".", ","), _culture) +
                           double.Parse(usedAnalyses.First().CH4.MeasuredValue.Split('+')[0].Replace(".", ","), _culture) +
                           double.Parse(usedAnalyses.First().C2H2.MeasuredValue.Split('+')[0].Replace(".", ","), _culture) +
                           double.Parse(usedAnalyses.First().C2H4.MeasuredValue.Split('+')[0].Replace(".", ","), _culture) +
                           double.Parse(usedAnalyses.First().C2H6.MeasuredValue.Split('+')[0].Replace(".", ","), _culture) +
                           double.Parse(usedAnalyses.First().CO.MeasuredValue.Split('+')[0].Replace(".", ","), _culture);
            // Same sum for the last analysis; first and second become the two concentrations of
            // the TDCG row.
            double second = double.Parse(usedAnalyses.Last().H2.MeasuredValue.Split('+')[0].Replace(".", ","), _culture) +
                            double.Parse(usedAnalyses.Last().CH4.MeasuredValue.Split('+')[0].Replace(".", ","), _culture) +
                            double.Parse(usedAnalyses.Last().C2H2.MeasuredValue.Split('+')[0].Replace(".", ","), _culture) +
                            double.Parse(usedAnalyses.Last().C2H4.MeasuredValue.Split('+')[0].Replace(".", ","), _culture) +
                            double.Parse(usedAnalyses.Last().C2H6.MeasuredValue.Split('+')[0].Replace(".", ","), _culture) +
                            double.Parse(usedAnalyses.Last().CO.MeasuredValue.Split('+')[0].Replace(".", ","), _culture);

            // Row order matters: GetDefectsByDoernenburg and RatioTest read rows 0 to 5 by index
            // as H2, CH4, C2H2, C2H4, C2H6 and CO, and the timing step reads only the last row.
            ObservableCollection<CalculationAnalyse> calculatedAnalyses = new ObservableCollection<CalculationAnalyse>();
            #region рассчитываем отдельные компоненты
            // Each row gets both readings, both dates, the limit rows and the first limit row's
            // value for this gas, which is stored as LimitValue on both concentrations.
            calculatedAnalyses.Add(GetCalcAnalyse(
                "H2",
                usedAnalyses.First().H2.MeasuredValue,
                usedAnalyses.Last().H2.MeasuredValue,
                usedAnalyses.First().AnalyseDate,
                usedAnalyses.Last().AnalyseDate,
                list, list.First().H2));
            calculatedAnalyses.Add(GetCalcAnalyse(
                "CH4",
                usedAnalyses.First().CH4.MeasuredValue,
                usedAnalyses.Last().CH4.MeasuredValue,
                usedAnalyses.First().AnalyseDate,
                usedAnalyses.Last().AnalyseDate,
                list, list.First().Ch4));
            calculatedAnalyses.Add(GetCalcAnalyse(
                "C2H2",
                usedAnalyses.First().C2H2.MeasuredValue,
                usedAnalyses.Last().C2H2.MeasuredValue,
                usedAnalyses.First().AnalyseDate,
                usedAnalyses.Last().AnalyseDate,
                list, list.First().C2H2));
            calculatedAnalyses.Add(GetCalcAnalyse(
                "C2H4",
                usedAnalyses.First().C2H4.MeasuredValue,
                usedAnalyses.Last().C2H4.MeasuredValue,
                usedAnalyses.First().AnalyseDate,
                usedAnalyses.Last().AnalyseDate,
                list, list.First().C2H4));
            calculatedAnalyses.Add(GetCalcAnalyse(
                "C2H6",
                usedAnalyses.First().C2H6.MeasuredValue,
                usedAnalyses.Last().C2H6.MeasuredValue,
                usedAnalyses.First().AnalyseDate,
                usedAnalyses.Last().AnalyseDate,
                list, list.First().C2H6));
            calculatedAnalyses.Add(GetCalcAnalyse(
                "CO",
                usedAnalyses.First().CO.MeasuredValue,
                usedAnalyses.Last().CO.MeasuredValue,
                usedAnalyses.First().AnalyseDate,
                usedAnalyses.Last().AnalyseDate,
                list, list.First().CO));
            calculatedAnalyses.Add(GetCalcAnalyse(
                "CO2",
                usedAnalyses.First().CO2.MeasuredValue,
                usedAnalyses.Last().CO2.MeasuredValue,
                usedAnalyses.First().AnalyseDate,
                usedAnalyses.Last().AnalyseDate,
                list, list.First().Co2));
            // O2, N2, H2O and the Ionol row are added only when ShowNotAnalysedComponent is true.
            // They come after CO2, so rows 0 to 5 keep the same gases either way.
            if (ShowNotAnalysedComponent)
            {
                // O2, N2, H2O and the ionol row have no case in GetComponentLevel, so their level
                // key is empty and the timing step counts them as level 1.
                calculatedAnalyses.Add(GetCalcAnalyse(
                    "O2",
                    usedAnalyses.First().O2.MeasuredValue.Split('+')[0],
                    usedAnalyses.Last().O2.MeasuredValue.Split('+')[0],
                    usedAnalyses.First().AnalyseDate,
                    usedAnalyses.Last().AnalyseDate,
                    list, list.First().O2));
                calculatedAnalyses.Add(GetCalcAnalyse(
                    "N2",
                    usedAnalyses.First().N2.MeasuredValue.Split('+')[0],
                    usedAnalyses.Last().N2.MeasuredValue.Split('+')[0],
                    usedAnalyses.First().AnalyseDate,
                    usedAnalyses.Last().AnalyseDate,
                    list, list.First().N2));
                calculatedAnalyses.Add(GetCalcAnalyse(
                    "H2O",
                    usedAnalyses.First().H2O.MeasuredValue.Split('+')[0],
                    usedAnalyses.Last().H2O.MeasuredValue.Split('+')[0],
                    usedAnalyses.First().AnalyseDate,
                    usedAnalyses.Last().AnalyseDate,
                    list, list.First().H2O));
                calculatedAnalyses.Add(GetCalcAnalyse(
                    Resources.Calculation_AnalysisCalculation_Ionol,
                    usedAnalyses.First().Ionol.MeasuredValue.Split('+')[0],
                    usedAnalyses.Last().Ionol.MeasuredValue.Split('+')[0],
                    usedAnalyses.First().AnalyseDate,
                    usedAnalyses.Last().AnalyseDate,
                    list, list.First().Ionol));
            }
            #endregion
            
            // The sums are turned into text with a '+0+0' tail that GetCalcAnalyse cuts off again
            // at the first '+', so they take the same parsing path as raw readings. The name TDCG
            // picks the ECxHy level limits and the larger speed thresholds of 10 and 30 in the
            // timing step.
            calculatedAnalyses.Add(GetCalcAnalyse(
                "TDCG",
                first + "+0+0",
                second + "+0+0",
                usedAnalyses.First().AnalyseDate,
                usedAnalyses.Last().AnalyseDate,
                list, list.First().ECxHy));

            // When both compared analyses are flagged FreeGas, the TDCG row is replaced by a TCG
            // (%) row computed by GetTcg. It is still the last row, so the timing and advice
            // follow it, and its name selects fixed percentage levels and the smaller speed
            // thresholds of 0.01 and 0.03.
            if (usedAnalyses.First().FreeGas && usedAnalyses.Last().FreeGas)
            {
                calculatedAnalyses.RemoveAt(calculatedAnalyses.Count - 1);
                // The limit passed is still the ECxHy value, so this row's LimitValue shows the
                // TDCG limit, although its level comes from fixed percentages.
                calculatedAnalyses.Add(GetCalcAnalyse("TCG (" + "%" + ")",
                                                      GetTcg(usedAnalyses.FirstOrDefault()) + "00",
                                                      GetTcg(usedAnalyses.LastOrDefault()) + "00",
                                                      usedAnalyses.First().AnalyseDate,
                                                      usedAnalyses.Last().AnalyseDate,
                                                      list, list.First().ECxHy));
            }
            //Расчет относительных значений
            attitude.Clear();
            // The ratios for both rule sets come from this one Attitude, built from the last
            // analysis's H2, CH4, C2H2, C2H4, C2H6, CO and CO2 readings; the first analysis plays
            // no part in them.
            Attitude attitudeDev = new Attitude((double.Parse(usedAnalyses.Last().H2.MeasuredValue.Split('+')[0].Replace(".", ","), _culture)),
                                                (double.Parse(usedAnalyses.Last().CH4.MeasuredValue.Split('+')[0].Replace(".", ","), _culture)),
                                                (double.Parse(usedAnalyses.Last().C2H2.MeasuredValue.Split('+')[0].Replace(".", ","), _culture)),
                                                (double.Parse(usedAnalyses.Last().C2H4.MeasuredValue.Split('+')[0].Replace(".", ","), _culture)),
                                                (double.Parse(usedAnalyses.Last().C2H6.MeasuredValue.Split('+')[0].Replace(".", ","), _culture)),
                                                (double.Parse(usedAnalyses.Last().CO.MeasuredValue.Split('+')[0].Replace(".", ","), _culture)),
                                                (double.Parse(usedAnalyses.Last().CO2.MeasuredValue.Split('+')[0].Replace(".", ","), _culture)),
                                                true);
            attitude.Add(attitudeDev);

            #region Expert system

            // Must run before the diagnostics and minimal time are read below, because it is the
            // step that sets Diagnostic and MinimalTime on the last row.
            GetMinimalTimeByTdcg(calculatedAnalyses);

            // Uses the ratios together with the first-date readings of rows 0 to 5 against their
            // limits; returns an empty string when its screening test fails.
            string defectsDoern = GetDefectsByDoernenburg(attitude, calculatedAnalyses);
            // May also set AttitudeDefect on the single Attitude, which reaches the caller through
            // the out parameter.
            string defectsRoger = GetDefectsByRogers(attitude);
            string minimalTime = GetMinimalTime(calculatedAnalyses.Last());
            // Diagnostic stays null when no branch of the timing step matched, and then no advice
            // section is added.
            string diagnostics = calculatedAnalyses.Last().Diagnostic != null
                                ? "Operating procedures:\n" + calculatedAnalyses.Last().Diagnostic.Diagnos
                                : string.Empty;

            // Sections are joined with a blank line after each non-empty one, so an empty section
            // leaves no gap in the text.
            DefectsTransformer = defectsDoern + (!string.IsNullOrEmpty(defectsDoern) ? "\n\n" : "") + defectsRoger
                + (!string.IsNullOrEmpty(defectsRoger) ? "\n\n" : "") + diagnostics
                + (!string.IsNullOrEmpty(diagnostics) ? "\n\n" : "") + minimalTime;

            #endregion

            // The caller receives the same collection that the Rogers step may have updated.
            attitudes = attitude;
            return calculatedAnalyses;
        }

        /// <summary>
        /// Gets the minimal time.
        /// </summary>
        private string GetMinimalTime(CalculationAnalyse orgg)
        {
            // Resource prefix followed by the interval the timing step stored, such as "3 " plus
            // the month word. If no interval was stored, only the prefix remains.
            return Resources.Calculation_MinimalTimeInDefect_MinimalTimeEqually + orgg.MinimalTime;
        }

        /// <summary>
        /// Chooses advice and the next sampling interval for the last row only, from that row's
        /// level and its change per day. The other rows only decide whether the level switch runs
        /// at all.
        /// </summary>
        private void GetMinimalTimeByTdcg(ObservableCollection<CalculationAnalyse> calculatedAnalyses)
        {
            // Counts rows whose level key is above 1; an empty key, as for gases without limits,
            // counts as 1. Only whether the count is zero matters.
            int level = 0;
            foreach (CalculationAnalyse cA in calculatedAnalyses)
            {
                if ((string.IsNullOrEmpty(cA.Characteristic.Key) ? 1 : int.Parse(cA.Characteristic.Key)) > 1)
                    level++;
            }

            if (level > 0)
            {
                // This is always the TDCG or TCG (%) row, since that row is added last.
                CalculationAnalyse orgg = calculatedAnalyses.Last();
                // With at least one row above level 1, this row's own level picks the branch, even
                // when this row itself is at level 1.
                switch (orgg.Characteristic.Key)
                {
                    case "1":
                        {
                            // Speed limits are 30 and 10 per day for the TDCG row and 0.03 and
                            // 0.01 for any other name, such as TCG (%). For TDCG at level 1, a
                            // speed of 40 gives one month, 20 gives three months and 5 gives
                            // twelve months. All tests are strict, so a speed of exactly 10 or 30
                            // matches no branch and the row keeps no advice or interval.
                            if (orgg.AbsSpeed > (orgg.Name.Equals("TDCG") ? 30 : 0.03))
                            {
                                orgg.Diagnostic =
                                    new Diagnostics
                                        {
                                            Diagnos = "Exercise caution.\nAnalyze for individual gases.\nDetermine load dependence."
                                        };
                                orgg.MinimalTime = "1 " + Resources.Calculation_MinimalTimeInDefect_Month;
                                break;
                            }
                            if ((orgg.AbsSpeed > (orgg.Name.Equals("TDCG") ? 10 : 0.01)) && (orgg.AbsSpeed < (orgg.Name.Equals("TDCG") ? 30 : 0.03)))
                            {
                                orgg.Diagnostic = new Diagnostics { Diagnos = "Continue normal operation." };
                                orgg.MinimalTime = "3 " + Resources.Calculation_MinimalTimeInDefect_Month;
                                break;
                            }
                            if (orgg.AbsSpeed < (orgg.Name.Equals("TDCG") ? 10 : 0.01))
                            {
                                orgg.Diagnostic = new Diagnostics { Diagnos = "Continue normal operation." };
                                orgg.MinimalTime = "12 " + Resources.Calculation_MinimalTimeInDefect_Month;
                                break;
                            }
                            break;
                        }
                    // At level 2 every matching branch gives the caution advice. A speed above the
                    // low limit gives one month; a speed below it gives three months.
                    case "2":
                        {
                            if (orgg.AbsSpeed > (orgg.Name.Equals("TDCG") ? 30 : 0.03))
                            {
                                orgg.Diagnostic =
                                    new Diagnostics
                                        {
                                            Diagnos = "Exercise caution.\nAnalyze for individual gases.\nDetermine load dependence."
                                        };
                                orgg.MinimalTime = "1 " + Resources.Calculation_MinimalTimeInDefect_Month;
                                break;
                            }
                            if ((orgg.AbsSpeed > (orgg.Name.Equals("TDCG") ? 10 : 0.01)) && (orgg.AbsSpeed < (orgg.Name.Equals("TDCG") ? 30 : 0.03)))
                            {
                                orgg.Diagnostic =
                                    new Diagnostics
                                        {
                                            Diagnos = "Exercise caution.\nAnalyze for individual gases.\nDetermine load dependence."
                                        };
                                orgg.MinimalTime = "1 " + Resources.Calculation_MinimalTimeInDefect_Month;
                                break;
                            }
                            if (orgg.AbsSpeed < (orgg.Name.Equals("TDCG") ? 10 : 0.01))
                            {
                                orgg.Diagnostic = new Diagnostics { Diagnos = "Exercise caution.\nAnalyze for individual gases.\nDetermine load dependence." };
                                orgg.MinimalTime = "3 " + Resources.Calculation_MinimalTimeInDefect_Month;
                                break;
                            }
                            break;
                        }
                    // At level 3 every branch gives the stronger caution advice. Speeds above the
                    // low limit give seven days; a speed below it gives one month.
                    case "3":
                        {
                            if (orgg.AbsSpeed > (orgg.Name.Equals("TDCG") ? 30 : 0.03))
                            {
                                orgg.Diagnostic =
                                    new Diagnostics
                                        {
                                            Diagnos =
                                                "Exercise extreme caution.\nAnalyze for individual gases.\nPlan outage.\nAdvise manufacturer."
                                        };
                                orgg.MinimalTime = "7 " + Resources.Calculation_MinimalTimeInDefect_Day;
                                break;
                            }
                            if ((orgg.AbsSpeed > (orgg.Name.Equals("TDCG") ? 10 : 0.01)) && (orgg.AbsSpeed < (orgg.Name.Equals("TDCG") ? 30 : 0.03)))
                            {
                                orgg.Diagnostic =
                                    new Diagnostics
                                        {
                                            Diagnos =
                                                "Exercise extreme caution.\nAnalyze for individual gases.\nPlan outage.\nAdvise manufacturer."
                                        };
                                orgg.MinimalTime = "7 " + Resources.Calculation_MinimalTimeInDefect_Day;
                                break;
                            }
                            if (orgg.AbsSpeed < (orgg.Name.Equals("TDCG") ? 10 : 0.01))
                            {
                                orgg.Diagnostic =
                                    new Diagnostics
                                        {
                                            Diagnos =
                                                "Exercise extreme caution.\nAnalyze for individual gases.\nPlan outage.\nAdvise manufacturer."
                                        };
                                orgg.MinimalTime = "1 " + Resources.Calculation_MinimalTimeInDefect_Month;
                                break;
                            }
                            break;
                        }
                    // At level 4, speeds above the low limit give removal advice and one day. A
                    // speed below it gives the level-3 advice and seven days.
                    case "4":
                        {
                            if (orgg.AbsSpeed > (orgg.Name.Equals("TDCG") ? 30 : 0.03))
                            {
                                orgg.Diagnostic = new Diagnostics { Diagnos = "Consider removal from service.\nAdvise manufacturer." };
                                orgg.MinimalTime = "1 " + Resources.Calculation_MinimalTimeInDefect_Day;
                                break;
                            }
                            if ((orgg.AbsSpeed > (orgg.Name.Equals("TDCG") ? 10 : 0.01)) && (orgg.AbsSpeed < (orgg.Name.Equals("TDCG") ? 30 : 0.03)))
                            {
                                orgg.Diagnostic = new Diagnostics { Diagnos = "Consider removal from service.\nAdvise manufacturer." };
                                orgg.MinimalTime = "1 " + Resources.Calculation_MinimalTimeInDefect_Day;
                                break;
                            }
                            if (orgg.AbsSpeed < (orgg.Name.Equals("TDCG") ? 10 : 0.01))
                            {
                                orgg.Diagnostic =
                                    new Diagnostics
                                        {
                                            Diagnos =
                                                "Exercise extreme caution.\nAnalyze for individual gases.\nPlan outage.\nAdvise manufacturer."
                                        };
                                orgg.MinimalTime = "7 " + Resources.Calculation_MinimalTimeInDefect_Day;
                                break;
                            }
                            break;
                        }
                }
            }
            else
            {
                // No row is above level 1, so the interval is twelve months and the advice is
                // normal operation, whatever the speed.
                calculatedAnalyses.Last().MinimalTime = "12 " + Resources.Calculation_MinimalTimeInDefect_Month;
                calculatedAnalyses.Last().Diagnostic = new Diagnostics() { Diagnos = "Continue normal operation." };
            }
        }

        /// <summary>
        /// Builds one row from two readings. Only the text before the first '+' is parsed, after
        /// dots become commas. The change per day is the difference divided by the days between the
        /// dates, and the relative speed is that change as a percent of the first reading. For 100
        /// then 130, thirty days apart, AbsSpeed is 1 and RelativeSpeed is 1.
        /// </summary>
        private CalculationAnalyse GetCalcAnalyse(string name, string first, string second, string date1, string date2, List<SetupTable> levelsLimit, double level1)
        {
            CalculationAnalyse calculationAnalyse = new CalculationAnalyse { Name = name };
            double concentrationOne = double.Parse(first.Split('+')[0].Replace(".", ","), _culture);
            double concentrationTwo = double.Parse(second.Split('+')[0].Replace(".", ","), _culture);

            double diffDate = GetDateDifference(date1, date2);
            // Equal dates give zero days, and double division then yields infinity or NaN rather
            // than an exception. A first reading of zero does the same to RelativeSpeed.
            double abs = (concentrationTwo - concentrationOne) / diffDate;
            // Both concentrations carry the same limit, written in the round-trip "R" format under
            // ru-RU, so parsing it later with _culture gives back the exact double.
            calculationAnalyse.AbsValueOne = new Concentration { Header = date1, Value = concentrationOne, LimitValue = level1.ToString("R", _culture) };
            calculationAnalyse.AbsValueTwo = new Concentration { Header = date2, Value = concentrationTwo, LimitValue = level1.ToString("R", _culture) };
            // The level is judged on the later reading only.
            calculationAnalyse.Characteristic = GetComponentLevel(name, concentrationTwo, levelsLimit);
            calculationAnalyse.AbsSpeed = abs;
            calculationAnalyse.RelativeSpeed = abs / concentrationOne * 100;
            return calculationAnalyse;
        }

        /// <summary>
        /// Fractional days from the first date to the second, both parsed with _culture. The result
        /// is negative when the second date is earlier, which flips the sign of every speed.
        /// </summary>
        private double GetDateDifference(string dt1, string dt2)
        {
            DateTime date1 = DateTime.Parse(dt1, _culture);
            DateTime date2 = DateTime.Parse(dt2, _culture);
            return (date2 - date1).TotalDays;
        }

        /// <summary>
        /// Share of the six gases H2, CH4, C2H2, C2H4, C2H6 and CO in the sum of nine gases, in
        /// percent, after each reading is divided by its B coefficient from the settings. The
        /// factor 10^4 is common to every term and cancels out. With all coefficients equal, H2 at
        /// 100, CO2 at 900 and the rest at 0, the result is 100 / 1000 * 100 = 10.
        /// </summary>
        private double GetTcg(Analyse analyse)
        {
            double h2 = double.Parse(analyse.H2.MeasuredValue.Split('+')[0].Replace(".", ","), _culture) * Math.Pow(10, 4) / BH2;
            double ch4 = double.Parse(analyse.CH4.MeasuredValue.Split('+')[0].Replace(".", ","), _culture) * Math.Pow(10, 4) / BCH4;
            double c2h2 = double.Parse(analyse.C2H2.MeasuredValue.Split('+')[0].Replace(".", ","), _culture) * Math.Pow(10, 4) / BC2H2;
            double c2h4 = double.Parse(analyse.C2H4.MeasuredValue.Split('+')[0].Replace(".", ","), _culture) * Math.Pow(10, 4) / BC2H4;
            double c2h6 = double.Parse(analyse.C2H6.MeasuredValue.Split('+')[0].Replace(".", ","), _culture) * Math.Pow(10, 4) / BC2H6;
            double co = double.Parse(analyse.CO.MeasuredValue.Split('+')[0].Replace(".", ","), _culture) * Math.Pow(10, 4) / BCO;
            double co2 = double.Parse(analyse.CO2.MeasuredValue.Split('+')[0].Replace(".", ","), _culture) * Math.Pow(10, 4) / BCO2;
            double o2 = double.Parse(analyse.O2.MeasuredValue.Split('+')[0].Replace(".", ","), _culture) * Math.Pow(10, 4) / BO2;
            double n2 = double.Parse(analyse.N2.MeasuredValue.Split('+')[0].Replace(".", ","), _culture) * Math.Pow(10, 4) / BN2;

            // H2O and ionol are not part of the total. If every term is zero the division gives
            // NaN.
            double total = h2 + ch4 + c2h2 + c2h4 + c2h6 + co + co2 + o2 + n2;

            // CO2, O2 and N2 count only in the total, so with non-negative terms the result lies
            // between 0 and 100.
            return (h2 / total + ch4 / total + c2h2 / total + c2h4 / total + c2h6 / total + co / total) * 100;
        }

        /// <summary>
        /// Maps a reading to a level from 1 to 4 using the limit rows. A reading up to row 0 is
        /// level 1, up to row 1 is level 2, up to row 2 is level 3, and above row 2 is level 4;
        /// each upper bound is inclusive. With H2 limits of 100, 200 and 300, a reading of 250
        /// gives key 3. The label shows the bound multiplied by 10^4, and the rows must be in
        /// ascending order for the bands to be meaningful.
        /// </summary>
        private KeyValuePair<string, string> GetComponentLevel(string name, double concentration, List<SetupTable> levelsLimit)
        {
            switch (name)
            {
                case "H2":
                    {
                        if (concentration <= levelsLimit[0].H2)
                            return new KeyValuePair<string, string>("1", "Уровень 1 - Граничное значение=" + (levelsLimit[0].H2 * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[0].H2 && concentration <= levelsLimit[1].H2)
                            return new KeyValuePair<string, string>("2", "Уровень 2 - Граничное значение=" + (levelsLimit[1].H2 * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[1].H2 && concentration <= levelsLimit[2].H2)
                            return new KeyValuePair<string, string>("3", "Уровень 3 - Граничное значение=" + (levelsLimit[2].H2 * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[2].H2)
                            return new KeyValuePair<string, string>("4", "Уровень 4 - Граничное значение>" + (levelsLimit[2].H2 * Math.Pow(10, 4)));
                        break;
                    }
                case "CH4":
                    {
                        if (concentration <= levelsLimit[0].Ch4)
                            return new KeyValuePair<string, string>("1", "Уровень 1 - Граничное значение=" + (levelsLimit[0].Ch4 * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[0].Ch4 && concentration <= levelsLimit[1].Ch4)
                            return new KeyValuePair<string, string>("2", "Уровень 2 - Граничное значение=" + (levelsLimit[1].Ch4 * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[1].Ch4 && concentration <= levelsLimit[2].Ch4)
                            return new KeyValuePair<string, string>("3", "Уровень 3 - Граничное значение=" + (levelsLimit[2].Ch4 * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[2].Ch4)
                            return new KeyValuePair<string, string>("4", "Уровень 4 - Граничное значение>" + (levelsLimit[2].Ch4 * Math.Pow(10, 4)));
                        break;
                    }
                case "C2H2":
                    {
                        if (concentration <= levelsLimit[0].C2H2)
                            return new KeyValuePair<string, string>("1", "Уровень 1 - Граничное значение=" + (levelsLimit[0].C2H2 * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[0].C2H2 && concentration <= levelsLimit[1].C2H2)
                            return new KeyValuePair<string, string>("2", "Уровень 2 - Граничное значение=" + (levelsLimit[1].C2H2 * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[1].C2H2 && concentration <= levelsLimit[2].C2H2)
                            return new KeyValuePair<string, string>("3", "Уровень 3 - Граничное значение=" + (levelsLimit[2].C2H2 * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[2].C2H2)
                            return new KeyValuePair<string, string>("4", "Уровень 4 - Граничное значение>" + (levelsLimit[2].C2H2 * Math.Pow(10, 4)));
                        break;
                    }
                case "C2H4":
                    {
                        if (concentration <= levelsLimit[0].C2H4)
                            return new KeyValuePair<string, string>("1", "Уровень 1 - Граничное значение=" + (levelsLimit[0].C2H4 * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[0].C2H4 && concentration <= levelsLimit[1].C2H4)
                            return new KeyValuePair<string, string>("2", "Уровень 2 - Граничное значение=" + (levelsLimit[1].C2H4 * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[1].C2H4 && concentration <= levelsLimit[2].C2H4)
                            return new KeyValuePair<string, string>("3", "Уровень 3 - Граничное значение=" + (levelsLimit[2].C2H4 * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[2].C2H4)
                            return new KeyValuePair<string, string>("4", "Уровень 4 - Граничное значение>" + (levelsLimit[2].C2H4 * Math.Pow(10, 4)));
                        break;
                    }
                case "C2H6":
                    {
                        if (concentration <= levelsLimit[0].C2H6)
                            return new KeyValuePair<string, string>("1", "Уровень 1 - Граничное значение=" + (levelsLimit[0].C2H6 * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[0].C2H6 && concentration <= levelsLimit[1].C2H6)
                            return new KeyValuePair<string, string>("2", "Уровень 2 - Граничное значение=" + (levelsLimit[1].C2H6 * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[1].C2H6 && concentration <= levelsLimit[2].C2H6)
                            return new KeyValuePair<string, string>("3", "Уровень 3 - Граничное значение=" + (levelsLimit[2].C2H6 * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[2].C2H6)
                            return new KeyValuePair<string, string>("4", "Уровень 4 - Граничное значение>" + (levelsLimit[2].C2H6 * Math.Pow(10, 4)));
                        break;
                    }
                case "CO":
                    {
                        if (concentration <= levelsLimit[0].CO)
                            return new KeyValuePair<string, string>("1", "Уровень 1 - Граничное значение=" + (levelsLimit[0].CO * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[0].CO && concentration <= levelsLimit[1].CO)
                            return new KeyValuePair<string, string>("2", "Уровень 2 - Граничное значение=" + (levelsLimit[1].CO * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[1].CO && concentration <= levelsLimit[2].CO)
                            return new KeyValuePair<string, string>("3", "Уровень 3 - Граничное значение=" + (levelsLimit[2].CO * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[2].CO)
                            return new KeyValuePair<string, string>("4", "Уровень 4 - Граничное значение>" + (levelsLimit[2].CO * Math.Pow(10, 4)));
                        break;
                    }
                case "CO2":
                    {
                        if (concentration <= levelsLimit[0].Co2)
                            return new KeyValuePair<string, string>("1", "Уровень 1 - Граничное значение=" + (levelsLimit[0].Co2 * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[0].Co2 && concentration <= levelsLimit[1].Co2)
                            return new KeyValuePair<string, string>("2", "Уровень 2 - Граничное значение=" + (levelsLimit[1].Co2 * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[1].Co2 && concentration <= levelsLimit[2].Co2)
                            return new KeyValuePair<string, string>("3", "Уровень 3 - Граничное значение=" + (levelsLimit[2].Co2 * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[2].Co2)
                            return new KeyValuePair<string, string>("4", "Уровень 4 - Граничное значение>" + (levelsLimit[2].Co2 * Math.Pow(10, 4)));
                        break;
                    }
                // The TDCG row uses the ECxHy column of the limit rows.
                case "TDCG":
                    {
                        if (concentration <= levelsLimit[0].ECxHy)
                            return new KeyValuePair<string, string>("1", "Уровень 1 - Граничное значение=" + (levelsLimit[0].ECxHy * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[0].ECxHy && concentration <= levelsLimit[1].ECxHy)
                            return new KeyValuePair<string, string>("2", "Уровень 2 - Граничное значение=" + (levelsLimit[1].ECxHy * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[1].ECxHy && concentration <= levelsLimit[2].ECxHy)
                            return new KeyValuePair<string, string>("3", "Уровень 3 - Граничное значение=" + (levelsLimit[2].ECxHy * Math.Pow(10, 4)));
                        if (concentration > levelsLimit[2].ECxHy)
                            return new KeyValuePair<string, string>("4", "Уровень 4 - Граничное значение>" + (levelsLimit[2].ECxHy * Math.Pow(10, 4)));
                        break;
                    }
                // TCG (%) ignores the limit rows and uses fixed bounds of 0.5, 2 and 5 percent.
                // Here the lower bound of each band is inclusive, so a value of exactly 2 is level
                // 3.
                case "TCG (%)":
                    {
                        if (concentration < 0.5)
                            return new KeyValuePair<string, string>("1", "Уровень 1 - Граничное значение=0,5%");
                        if (concentration >= 0.5 && concentration < 2)
                            return new KeyValuePair<string, string>("2", "Уровень 2 - Граничное значение=2%");
                        if (concentration >= 2 && concentration < 5)
                            return new KeyValuePair<string, string>("3", "Уровень 3 - Граничное значение=5%");
                        if (concentration >= 5)
                            return new KeyValuePair<string, string>("4", "Уровень 4 - Граничное значение>5%");
                        break;
                    }
            }
            // Reached for names without a case (O2, N2, H2O, ionol) and for a NaN reading, which
            // fails every comparison. The timing step treats the empty key as level 1.
            return new KeyValuePair<string, string>("", "");
        }

        /// <summary>
        /// Runs only when the first-date readings pass a screening test, and then reads three or
        /// four ratios from the first Attitude. Returns an empty string when screening fails;
        /// otherwise it returns one of five messages under a heading.
        /// </summary>
        private string GetDefectsByDoernenburg(ObservableCollection<Attitude> attitudes, ObservableCollection<CalculationAnalyse> calculatedAnalyses)
        {
            StringBuilder str = new StringBuilder();

            // Screening passes when at least one of H2, CH4, C2H2 or C2H4 is above twice its
            // limit, and C2H6 or CO is above its limit. With an H2 limit of 100 and a C2H6 limit
            // of 65, H2 at 250 and C2H6 at 70 pass. These are first-analysis readings, while the
            // ratios come from the last analysis.
            bool doernCheck = ((calculatedAnalyses[0].AbsValueOne.Value > 2 * double.Parse(calculatedAnalyses[0].AbsValueOne.LimitValue, _culture)
                || calculatedAnalyses[1].AbsValueOne.Value > 2 * double.Parse(calculatedAnalyses[1].AbsValueOne.LimitValue, _culture)
                || calculatedAnalyses[2].AbsValueOne.Value > 2 * double.Parse(calculatedAnalyses[2].AbsValueOne.LimitValue, _culture)
                || calculatedAnalyses[3].AbsValueOne.Value > 2 * double.Parse(calculatedAnalyses[3].AbsValueOne.LimitValue, _culture))
               && (calculatedAnalyses[4].AbsValueOne.Value > double.Parse(calculatedAnalyses[4].AbsValueOne.LimitValue, _culture)
                   || calculatedAnalyses[5].AbsValueOne.Value > double.Parse(calculatedAnalyses[5].AbsValueOne.LimitValue, _culture)));
            if (doernCheck)
            {
                // RatioTest decides whether the ratios are used at all; when it fails, the message
                // asks for a repeat analysis instead.
                if (RatioTest(calculatedAnalyses.ToList()))
                {
                    // The three fault patterns are tested in order and the first match wins. The
                    // bounds at 0.1 and 0.4 are strict, so a CH4/H2 ratio of exactly 0.1 or a
                    // C2H6/C2H2 ratio of exactly 0.4 fits no pattern and falls to the unidentified
                    // message.
                    if ((attitudes.First().CH4DivH2Doernenburg < 0.1)
                        && (attitudes.First().C2H2DivCH4Doernenburg < 0.3)
                        && (attitudes.First().C2H6DivC2H2Doernenburg > 0.4))
                    {
                        str.Append("Частичные разряды");
                    }
                    else if ((attitudes.First().CH4DivH2Doernenburg > 0.1)
                             && (attitudes.First().CH4DivH2Doernenburg <= 1)
                             && (attitudes.First().C2H2DivC2H4Doernenburg > 0.75)
                             && (attitudes.First().C2H2DivCH4Doernenburg > 0.3)
                             && (attitudes.First().C2H6DivC2H2Doernenburg < 0.4))
                    {
                        str.Append("Искрение");
                    }
                    else if ((attitudes.First().CH4DivH2Doernenburg > 1)
                             && (attitudes.First().C2H2DivC2H4Doernenburg < 0.75)
                             && (attitudes.First().C2H2DivCH4Doernenburg < 0.3)
                             && (attitudes.First().C2H6DivC2H2Doernenburg > 0.4))
                    {
                        str.Append("Термический дефект");
                    }
                    else
                    {
                        str.Append("Неисправность не идентифицируется. Произведите повторный ХАРГ.");
                    }
                }
                else
                {
                    str.Append("Отношения пар газов являются незначительными. Рекомендуется повторный ХАРГ и/или иследованние альтернативными методиками.");
                }
            }
            // The heading is only put in front of an existing message, so an unscreened result
            // stays empty and Calculate skips the section.
            if (str.Length > 0)
            {
                str.Insert(0, str.Length > 0 ? "Оценка возможного типа неисправности методом Дорненбурга:\n" : "Not Data!");
            }
            return str.ToString();
        }

        /// <summary>
        /// Returns true only when all four nested pairs pass, and each pair needs at least one of
        /// its two first-date readings above its own limit. The pairs are H2 or CH4, then C2H2 or
        /// C2H4, then C2H2 or CH4, then C2H6 or C2H2. For example, having only CH4 and C2H2 above
        /// their limits is enough.
        /// </summary>
        private bool RatioTest(List<CalculationAnalyse> calculatedAnalyses)
        {
            if (calculatedAnalyses[0].AbsValueOne.Value > double.Parse(calculatedAnalyses[0].AbsValueOne.LimitValue, _culture) ||
                calculatedAnalyses[1].AbsValueOne.Value > double.Parse(calculatedAnalyses[1].AbsValueOne.LimitValue, _culture))
            {
                if (calculatedAnalyses[2].AbsValueOne.Value > double.Parse(calculatedAnalyses[2].AbsValueOne.LimitValue, _culture) ||
                    calculatedAnalyses[3].AbsValueOne.Value > double.Parse(calculatedAnalyses[3].AbsValueOne.LimitValue, _culture))
                {
                    if (calculatedAnalyses[2].AbsValueOne.Value > double.Parse(calculatedAnalyses[2].AbsValueOne.LimitValue, _culture) ||
                        calculatedAnalyses[1].AbsValueOne.Value > double.Parse(calculatedAnalyses[1].AbsValueOne.LimitValue, _culture))
                    {
                        if (calculatedAnalyses[4].AbsValueOne.Value > double.Parse(calculatedAnalyses[4].AbsValueOne.LimitValue, _culture) ||
                            calculatedAnalyses[2].AbsValueOne.Value > double.Parse(calculatedAnalyses[2].AbsValueOne.LimitValue, _culture))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the defects in attitudes gas by Rogers.
        /// </summary>
        private string GetDefectsByRogers(ObservableCollection<Attitude> attitudes)
        {
            // Unlike the Doernenburg step, every rule is checked independently. Each match appends
            // its resource text with no separator and overwrites AttitudeDefect, so the last match
            // decides the stored code. With C2H2/C2H4 at 0.05, CH4/H2 at 0.5 and C2H4/C2H6 at
            // exactly 1, both the first rule and the rule coded 10 match, two texts are appended
            // and the code ends as 10.
            StringBuilder str = new StringBuilder();

            // A C2H2/C2H4 ratio of exactly 0.1 matches no rule, because every rule tests it with a
            // strict < or >; the result is then empty.
            if (attitudes[0].C2H2DivC2H4 < 0.1 && attitudes[0].CH4DivH2 >= 0.1 && attitudes[0].CH4DivH2 <= 1 && attitudes[0].C2H4DivC2H6 <= 1)
            {
                str.Append(Resources.Calculation_GetDefectsInAttitudeGas_Normal);
                attitudes[0].AttitudeDefect = 14;
            }
            if (attitudes[0].C2H2DivC2H4 < 0.1 && attitudes[0].CH4DivH2 < 0.1 && attitudes[0].C2H4DivC2H6 <= 1)
            {
                str.Append(Resources.Calculation_GetDefectsInAttitudeGas_PartialDischargesLow);
                attitudes[0].AttitudeDefect = 6;
            }
            if (attitudes[0].C2H2DivC2H4 > 0.1 && attitudes[0].C2H2DivC2H4 < 3 && attitudes[0].CH4DivH2 < 0.1 && attitudes[0].C2H4DivC2H6 <= 1)
            {
                str.Append(Resources.Calculation_GetDefectsInAttitudeGas_PartialDischargesHigh);
                attitudes[0].AttitudeDefect = 7;
            }
            if (attitudes[0].C2H2DivC2H4 > 0.1 && attitudes[0].CH4DivH2 >= 0.1 && attitudes[0].CH4DivH2 <= 1 && attitudes[0].C2H4DivC2H6 >= 1 &&
                attitudes[0].C2H4DivC2H6 <= 3)
            {
                str.Append(Resources.Calculation_GetDefectsInAttitudeGas_LowPowerDischarges);
                attitudes[0].AttitudeDefect = 8;
            }
            if (attitudes[0].C2H2DivC2H4 > 0.1 && attitudes[0].C2H2DivC2H4 < 3 && attitudes[0].CH4DivH2 >= 0.1 && attitudes[0].CH4DivH2 <= 1 &&
                attitudes[0].C2H4DivC2H6 >= 3)
            {
                str.Append(Resources.Calculation_GetDefectsInAttitudeGas_HighPowerDischarges);
                attitudes[0].AttitudeDefect = 9;
            }
            if (attitudes[0].C2H2DivC2H4 < 0.1 && attitudes[0].CH4DivH2 >= 0.1 && attitudes[0].CH4DivH2 <= 1 &&
                attitudes[0].C2H4DivC2H6 >= 1 && attitudes[0].C2H4DivC2H6 <= 3)
            {
                str.Append(Resources.Calculation_GetDefectsInAttitudeGas_TermalDefectLowT);
                attitudes[0].AttitudeDefect = 10;
            }
            if (attitudes[0].C2H2DivC2H4 < 0.1 && attitudes[0].CH4DivH2 >= 1 && attitudes[0].C2H4DivC2H6 < 1)
            {
                str.Append(Resources.Calculation_GetDefectsInAttitudeGas_TermalDefectLowTRange);
                attitudes[0].AttitudeDefect = 11;
            }
            if (attitudes[0].C2H2DivC2H4 < 0.1 && attitudes[0].CH4DivH2 >= 1 && attitudes[0].C2H4DivC2H6 >= 1 &&
                attitudes[0].C2H4DivC2H6 <= 3)
            {
                str.Append(Resources.Calculation_GetDefectsInAttitudeGas_TermalDefectAverageTRange);
                attitudes[0].AttitudeDefect = 12;
            }
            if (attitudes[0].C2H2DivC2H4 < 0.1 && attitudes[0].CH4DivH2 >= 1 && attitudes[0].C2H4DivC2H6 >= 3)
            {
                str.Append(Resources.Calculation_GetDefectsInAttitudeGas_TermalDefectHighT);
                attitudes[0].AttitudeDefect = 13;
            }

            // The heading is added only when at least one rule matched; otherwise the empty string
            // lets Calculate leave this section out.
            if (str.Length > 0)
            {
                str.Insert(0, "Оценка возможного типа неисправности по методу Роджерса:\n");
            }
            return str.ToString();
        }

        /// <summary>
        /// Gets or sets the B H2.
        /// </summary>
        /// <value>The B H2.</value>
        public double BH2
        {
            // The B coefficients live in the application settings, so every instance shares them
            // and GetTcg reads their current values on each call.
            get { return Settings.Default.BH2; }
            set
            {
                // Each assignment saves the settings immediately, so the value persists beyond
                // this instance.
                Settings.Default.BH2 = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Gets or sets the B O2.
        /// </summary>
        /// <value>The B O2.</value>
        public double BO2
        {
            get { return Settings.Default.BO2; }
            set
            {
                // BO2 divides only the O2 term, which appears in the GetTcg total but not in the
                // share, so a larger BO2 raises the TCG percent when O2 is present.
                Settings.Default.BO2 = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Gets or sets the B N2.
        /// </summary>
        /// <value>The B N2.</value>
        public double BN2
        {
            get { return Settings.Default.BN2; }
            set
            {
                // BN2 works the same way as BO2: it affects only the total, so a larger value
                // raises the TCG percent when N2 is present.
                Settings.Default.BN2 = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Gets or sets the B CO.
        /// </summary>
        /// <value>The B CO.</value>
        public double BCO
        {
            get { return Settings.Default.BCO; }
            set
            {
                // CO is in both the share and the total of GetTcg, so BCO changes both parts.
                Settings.Default.BCO = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Gets or sets the B CO2.
        /// </summary>
        /// <value>The B CO2.</value>
        public double BCO2
        {
            get { return Settings.Default.BCO2; }
            set
            {
                // BCO2, like BO2 and BN2, changes only the GetTcg total.
                Settings.Default.BCO2 = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Gets or sets the B CH4.
        /// </summary>
        /// <value>The B CH4.</value>
        public double BCH4
        {
            get { return Settings.Default.BCH4; }
            set
            {
                Settings.Default.BCH4 = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Gets or sets the B C2H2.
        /// </summary>
        /// <value>The B C2H2.</value>
        public double BC2H2
        {
            get { return Settings.Default.BC2H2; }
            set
            {
                Settings.Default.BC2H2 = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Gets or sets the B C2H4.
        /// </summary>
        /// <value>The B C2H4.</value>
        public double BC2H4
        {
            get { return Settings.Default.BC2H4; }
            set
            {
                Settings.Default.BC2H4 = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Gets or sets the B C2H6.
        /// </summary>
        /// <value>The B C2H6.</value>
        public double BC2H6
        {
            get { return Settings.Default.BC2H6; }
            set
            {
                Settings.Default.BC2H6 = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show component not analysed].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show component not analysed]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowNotAnalysedComponent { get; set; }

        /// <summary>
        /// Gets or sets the accuracy.
        /// </summary>
        /// <value>
        /// The accuracy.
        /// </value>
        public int Accuracy { get; set; }

        /// <summary>
        /// Gets or sets the abs value header one.
        /// </summary>
        /// <value>
        /// The abs value header one.
        /// </value>
        public DateTime AbsValueHeaderOne { get; set; }

        /// <summary>
        /// Gets or sets the abs value two header.
        /// </summary>
        /// <value>
        /// The abs value two header.
        /// </value>
        public DateTime AbsValueHeaderTwo { get; set; }

        /// <summary>
        /// Gets or sets the defects transformer.
        /// </summary>
        /// <value>
        /// The defects transformer.
        /// </value>
        public string DefectsTransformer { get; set; }
    }
}
