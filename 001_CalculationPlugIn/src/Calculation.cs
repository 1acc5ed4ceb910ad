using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using PlugIn;
using PlugIn.Helpers;
using SysavanPlugin.Properties;

namespace CalculationPlugIn
{
    /// <summary>
    /// Dissolved-gas analysis of the first and last checked analyses after RD 153-34.0-46.302-00:
    /// each gas against its limit (the LimitValue the analyses carry), the absolute and relative
    /// growth per month, the time left until the limit is reached, the gas ratios of the last
    /// analysis and the defect keys the plug-in writes to the passport.
    /// </summary>
    public class Calculation
    {
        /// <summary>
        /// Keys of the defect tables (Defects, ViewDefects, ElaborationDefects, MainGasDefects,
        /// RelativeSpeedDefects) as the method sets them; 0 means "no defect", which the caller
        /// stores as the table's "no defect" row.
        /// </summary>
        public const int ViewElectrical = 1, ViewThermal = 2, ViewSolidInsulation = 3;
        public const int ElaborationInsulationOverheat = 15, ElaborationInsulationAgeing = 16;
        public const int MainGasH2 = 18, RapidGrowth = 30;

        /// <summary>
        /// Growth above this many percent per month marks a fast-developing defect.
        /// </summary>
        public const double RapidRelativeSpeed = 10;

        private const double DaysInMonth = 30;
        protected readonly IFormatProvider Culture = new CultureInfo("ru-RU", true);

        /// <summary>
        /// Gas rows in their order: H2, CH4, C2H2, C2H4, C2H6, CO, CO2 are always shown; O2, N2, H2O
        /// and Ionol follow only when ShowNotAnalysedComponent is on.
        /// </summary>
        protected static readonly string[] MainGases = { "H2", "CH4", "C2H2", "C2H4", "C2H6", "CO", "CO2" };

        public Calculation(bool recommendedOneAndHalf, int accuracy, bool showNotUsed, bool showMainGasDefectWithoutExceeding)
        {
            RecommendedOneAndHalf = recommendedOneAndHalf;
            Accuracy = accuracy;
            ShowNotAnalysedComponent = showNotUsed;
            ShowMainGasDefectWithoutExceeding = showMainGasDefectWithoutExceeding;
        }

        /// <summary>
        /// When set, the time left is counted to 1.5 times the limit instead of the limit.
        /// </summary>
        public bool RecommendedOneAndHalf { get; set; }
        public int Accuracy { get; set; }
        public bool ShowNotAnalysedComponent { get; set; }
        /// <summary>
        /// When set, the main gas and the kind of defect are named even with no gas over its limit.
        /// </summary>
        public bool ShowMainGasDefectWithoutExceeding { get; set; }

        public DateTime AbsValueHeaderOne { get; set; }
        public DateTime AbsValueHeaderTwo { get; set; }
        /// <summary>
        /// 1 when the last analysis is a free-gas sample converted to dissolved gas, 2 when the first
        /// one is, 0 otherwise.
        /// </summary>
        public int IndexFreeGas { get; set; }
        public string DefectsTransformer { get; set; }
        /// <summary>
        /// Shortest time left over the gases, as "…=N мес." or "…=N дн.".
        /// </summary>
        public string MinTime { get; set; }

        public IEnumerable<CalculationAnalyse> AnalysisCalculation(Transformer transformer, ObservableCollection<Analyse> analyses,
            ObservableCollection<SetupTable> setupTables, out bool rowVisibility, out bool freeVisibility, out ObservableCollection<Attitude> attitudes)
        {
            var used = analyses.Where(analyse => analyse.IsChecked).ToList();
            var first = used.First();
            var last = used.Last();
            AbsValueHeaderOne = DateTime.Parse(first.AnalyseDate, Culture);
            AbsValueHeaderTwo = DateTime.Parse(last.AnalyseDate, Culture);
            IndexFreeGas = last.FreeGas ? 1 : first.FreeGas ? 2 : 0;
            freeVisibility = first.FreeGas || last.FreeGas;
            rowVisibility = ShowNotAnalysedComponent;
            var months = (AbsValueHeaderTwo - AbsValueHeaderOne).TotalDays / DaysInMonth;

            var names = ShowNotAnalysedComponent
                ? MainGases.Concat(new[] { "O2", "N2", "H2O", Resources.Calculation_AnalysisCalculation_Ionol }).ToArray()
                : MainGases;
            var rows = new List<CalculationAnalyse>();
            var times = new List<double>();
            foreach (var name in names)
            {
                var c1 = Value(first, name);
                var c2 = Value(last, name);
                var limit = Limit(name, transformer, last, setupTables);
                var absSpeed = (c2 - c1) / months;
                var target = RecommendedOneAndHalf ? 1.5 * limit : limit;
                var time = (target - c2) / absSpeed;
                if (rows.Count < MainGases.Length) times.Add(Months(time));
                rows.Add(new CalculationAnalyse
                {
                    Name = name,
                    AbsValueOne = new Concentration { Header = first.AnalyseDate, Value = c1, LimitValue = limit.ToString(Culture), Excess = limit > 0 && c1 > limit },
                    AbsValueTwo = new Concentration { Header = last.AnalyseDate, Value = c2, LimitValue = limit.ToString(Culture), Excess = limit > 0 && c2 > limit },
                    RelativeValue = c2 / limit,
                    AbsSpeed = absSpeed,
                    RelativeSpeed = absSpeed / c1 * 100,
                    MinimalTime = time.ToString(Culture),
                    Characteristic = limit > 0 && c2 > limit
                        ? new KeyValuePair<string, string>("2", "Превышение граничной концентрации")
                        : new KeyValuePair<string, string>("1", "Норма")
                });
            }

            var attitude = new Attitude(Value(last, "H2"), Value(last, "CH4"), Value(last, "C2H2"), Value(last, "C2H4"),
                Value(last, "C2H6"), Value(last, "CO"), Value(last, "CO2"), transformer.DeviceType == DeviceType.Transformer);
            var text = new StringBuilder();
            var gasRows = rows.Take(MainGases.Length).ToList();
            var exceeded = gasRows.Where(row => row.AbsValueTwo.Excess).ToList();
            var diagnostic = new Diagnostics();

            if (exceeded.Count > 0)
                text.AppendLine("Превышение граничных концентраций: " + string.Join(", ", exceeded.Select(row => row.Name)) + ".");
            // The main gas is the one with the largest share of its limit (gases without a limit
            // take no part).
            var main = gasRows.Where(row => !double.IsNaN(row.RelativeValue) && !double.IsInfinity(row.RelativeValue))
                              .OrderByDescending(row => row.RelativeValue).FirstOrDefault();
            if (main != null && (exceeded.Count > 0 || ShowMainGasDefectWithoutExceeding))
            {
                var mainIndex = Array.IndexOf(MainGases, main.Name);
                diagnostic.MainGasKey = MainGasH2 + mainIndex;
                attitude.ViewDefect = mainIndex == 0 || mainIndex == 2 ? ViewElectrical : mainIndex >= 5 ? ViewSolidInsulation : ViewThermal;
                text.AppendLine("Основной газ: " + main.Name + ".");
            }
            if (exceeded.Count > 0)
            {
                attitude.AttitudeDefect = RatioDefect(attitude, text);
                if (exceeded.Any(row => row.Name == "CO" || row.Name == "CO2"))
                {
                    if (attitude.CO2DivCO < 5) attitude.ElaborationDefect = ElaborationInsulationOverheat;
                    else if (attitude.CO2DivCO > 13) attitude.ElaborationDefect = ElaborationInsulationAgeing;
                }
                if (exceeded.Any(row => row.RelativeSpeed > RapidRelativeSpeed))
                {
                    diagnostic.RelativeSpeedKey = RapidGrowth;
                    text.AppendLine("Относительная скорость нарастания газов более " + RapidRelativeSpeed + " % в месяц: быстроразвивающийся дефект.");
                }
            }
            if (text.Length == 0)
                text.AppendLine(Resources.Calculation_GetDefectsInAttitudeGas_Normal);
            rows[0].Diagnostic = diagnostic;

            MinTime = Resources.Calculation_MinimalTimeInDefect_MinimalTimeEqually + FormatTime(times.Min());
            DefectsTransformer = text.ToString().TrimEnd() + "\n" + MinTime;
            attitudes = new ObservableCollection<Attitude> { attitude };
            return rows;
        }

        /// <summary>
        /// Limit of the gas: the one the analysis was read with (GetAllAnalyses sets it from the
        /// voltage class, the oil protection and the age of the equipment).
        /// </summary>
        protected virtual double Limit(string name, Transformer transformer, Analyse analyse, ObservableCollection<SetupTable> setupTables)
        {
            var limit = Element(analyse, name).LimitValue;
            return string.IsNullOrEmpty(limit) ? 0 : double.Parse(limit.Replace('.', ','), Culture);
        }

        /// <summary>
        /// Concentration of the gas (the part before the first '+'); a free-gas sample is converted
        /// to the dissolved concentration with the gas's Ostwald coefficient.
        /// </summary>
        protected double Value(Analyse analyse, string name)
        {
            var value = double.Parse(Element(analyse, name).MeasuredValue.Split('+')[0].Replace('.', ','), Culture);
            return analyse.FreeGas ? value * Ostwald(name) : value;
        }

        protected static Element Element(Analyse analyse, string name)
        {
            switch (name)
            {
                case "H2": return analyse.H2;
                case "CH4": return analyse.CH4;
                case "C2H2": return analyse.C2H2;
                case "C2H4": return analyse.C2H4;
                case "C2H6": return analyse.C2H6;
                case "CO": return analyse.CO;
                case "CO2": return analyse.CO2;
                case "O2": return analyse.O2;
                case "N2": return analyse.N2;
                case "H2O": return analyse.H2O;
                default: return analyse.Ionol;
            }
        }

        private static double Ostwald(string name)
        {
            var settings = Settings.Default;
            switch (name)
            {
                case "H2": return settings.BH2;
                case "CH4": return settings.BCH4;
                case "C2H2": return settings.BC2H2;
                case "C2H4": return settings.BC2H4;
                case "C2H6": return settings.BC2H6;
                case "CO": return settings.BCO;
                case "CO2": return settings.BCO2;
                case "O2": return settings.BO2;
                case "N2": return settings.BN2;
                default: return 1;
            }
        }

        /// <summary>
        /// Character of the defect by CH4/H2, C2H2/C2H4 and C2H4/C2H6 (the ratio table of the
        /// method); the keys are the rows of table Defects, 14 being normal.
        /// </summary>
        private static int RatioDefect(Attitude a, StringBuilder text)
        {
            int key;
            string name;
            if (a.C2H2DivC2H4 < 0.1 && a.CH4DivH2 < 0.1 && a.C2H4DivC2H6 <= 1) { key = 6; name = Resources.Calculation_GetDefectsInAttitudeGas_PartialDischargesLow; }
            else if (a.C2H2DivC2H4 >= 0.1 && a.C2H2DivC2H4 <= 3 && a.CH4DivH2 < 0.1 && a.C2H4DivC2H6 <= 1) { key = 7; name = Resources.Calculation_GetDefectsInAttitudeGas_PartialDischargesHigh; }
            else if (a.C2H2DivC2H4 > 0.1 && a.CH4DivH2 >= 0.1 && a.CH4DivH2 <= 1 && a.C2H4DivC2H6 >= 1 && a.C2H4DivC2H6 <= 3) { key = 8; name = Resources.Calculation_GetDefectsInAttitudeGas_LowPowerDischarges; }
            else if (a.C2H2DivC2H4 >= 0.1 && a.C2H2DivC2H4 <= 3 && a.CH4DivH2 >= 0.1 && a.CH4DivH2 <= 1 && a.C2H4DivC2H6 > 3) { key = 9; name = Resources.Calculation_GetDefectsInAttitudeGas_HighPowerDischarges; }
            else if (a.C2H2DivC2H4 < 0.1 && a.CH4DivH2 >= 0.1 && a.CH4DivH2 <= 1 && a.C2H4DivC2H6 >= 1 && a.C2H4DivC2H6 <= 3) { key = 10; name = Resources.Calculation_GetDefectsInAttitudeGas_TermalDefectLowT; }
            else if (a.C2H2DivC2H4 < 0.1 && a.CH4DivH2 > 1 && a.C2H4DivC2H6 < 1) { key = 11; name = Resources.Calculation_GetDefectsInAttitudeGas_TermalDefectLowTRange; }
            else if (a.C2H2DivC2H4 < 0.1 && a.CH4DivH2 > 1 && a.C2H4DivC2H6 >= 1 && a.C2H4DivC2H6 <= 3) { key = 12; name = Resources.Calculation_GetDefectsInAttitudeGas_TermalDefectAverageTRange; }
            else if (a.C2H2DivC2H4 < 0.1 && a.CH4DivH2 > 1 && a.C2H4DivC2H6 > 3) { key = 13; name = Resources.Calculation_GetDefectsInAttitudeGas_TermalDefectHighT; }
            else return 0;
            text.AppendLine("Характер дефекта по отношениям газов: " + name);
            return key;
        }

        /// <summary>
        /// Months of a row's time left as the passport shows it: infinite, negative or undefined
        /// times and anything over six months count as six.
        /// </summary>
        private static double Months(double time)
        {
            return double.IsNaN(time) || double.IsInfinity(time) || time < 0 || time > 6 ? 6 : time;
        }

        private static string FormatTime(double months)
        {
            return months < 1
                ? Math.Round(months * DaysInMonth) + " " + Resources.Calculation_MinimalTimeInDefect_Day
                : Math.Round(months) + " " + Resources.Calculation_MinimalTimeInDefect_Month;
        }
    }
}
