/*
 * Writes the HTML report of a finished Calculation31369. It opens with a header: laboratory,
 * protocol, program, project, run time, the chromatograms used and the measurement conditions.
 * Then come a table of component shares in three units, a table of gas properties with their
 * convergence and uncertainty, and the calculation's warnings in red. Options and SetupData come
 * from the base builder. Calc31369 must be set before BuildReport, because every section reads it.
 */
using System;
using System.IO;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.IO.Reporting;

namespace Rennodex.NaturalGas.Calculations.GOST31371P7.IO.Reporting
{
    /// <summary>
    /// HTML report of a GOST 31369 calculation: conditions, component shares and the physical
    /// properties with their convergence and uncertainty.
    /// </summary>
    public class WebReportBuilderCalc31369 : WebReportBuilderBase<CalculationPreset71P7>
    {
        public Calculation31369 Calc31369 { get; set; }

        protected override string GetReportTitle()
        {
            return "Расчёт физико-химических показателей по ГОСТ 31369";
        }

        protected override void BuildReportBody()
        {
            WriteLineBreak("<h4>", GetReportTitle(), "</h4>");
            WriteLineBreakChecked(1, "Лаборатория: ", Options.LaboratoryName);
            WriteLineBreakChecked(1, "Протокол №", Options.ProtocolNumber);
            WriteLineBreak("Программа: Природный газ ", SetupData.ProgramVersion);
            WriteLineBreak("Проект: ", Options.RecentProjectPath);
            // The run time is the moment the report is built, formatted in the current culture's
            // default format.
            WriteLineBreak("Дата выполнения расчета: ", DateTime.Now.ToString());
            // There is one line per injection used, in InjectionsUsed order, which batch setup
            // sorts by time. Each injection prints through ToString as analysis.probe.
            foreach (var injection in SetupData.SetupResult.InjectionsUsed)
                WriteLineBreak("Хроматограмма: ", injection.InjectionTime, " №", injection);
            // The conditions come from the static Reference, so they show whatever
            // Reference.Initialize last set.
            WriteLineBreak("Температура сгорания: ", Reference.TemperatureBurn, " °C");
            WriteLineBreak("Температура измерения: ", Reference.TemperatureMeasure, " °C");
            WriteLineBreak("Давление измерения: ", Reference.PressureMeasure, " кПа");
            // A null or empty path means the standard set; otherwise only the file name is shown.
            WriteLineBreak("Набор справочных данных: ", string.IsNullOrEmpty(Calc31369.Options.ReferenceSetPath) ? "Стандартный" : Path.GetFileName(Calc31369.Options.ReferenceSetPath));

            WriteTableHeader("<p/>Концентрации компонентов");
            WriteTableHeaderRow("Название", "Мол. %", "Объем. %", "Масс. %");
            // Each component gets one row with molar, volume and mass shares, each rounded by
            // SDRoundStr with its default digits.
            foreach (PartsCalc.Component c in Calc31369.GasParts.Components)
                WriteTableDataRow(c.Name, SDRoundStr(c.AmountMolar), SDRoundStr(c.AmountVolume), SDRoundStr(c.AmountMass));
            WriteTableFooter(1);

            GasProperties p = Calc31369.GasProps;
            // Convergence and uncertainty may be null. The ?. accesses then pass null, and Row
            // prints those cells from NaN.
            GasConvergence r = Calc31369.Convergence;
            Calculation31369Uncert u = Calc31369.UncertaintyCalc;
            WriteTableHeader("Физико-химические показатели газа");
            WriteTableHeaderRow("Параметр", "Значение", "Сходимость, абс. ед.", "Неопределенность, абс. ед.");
            Row("Молярная масса, г/моль", p.MolarMass, r?.CMolarMass, u?.UMolarMass);
            Row("Фактор сжимаемости", p.CompressFactor, r?.CCompressFactor, u?.UCompressFactor);
            Row("Молярная теплота сгорания высшая, кДж/моль", p.CalorificMolarSuperior, r?.CQMolarSuperior, u?.UQMolarSuperior);
            Row("Молярная теплота сгорания низшая, кДж/моль", p.CalorificMolarInferior, r?.CQMolarInferior, u?.UQMolarInferior);
            Row("Массовая теплота сгорания высшая, МДж/кг", p.CalorificMassSuperior, r?.CQMassSuperior, u?.UQMassSuperior);
            Row("Массовая теплота сгорания низшая, МДж/кг", p.CalorificMassInferior, r?.CQMassInferior, u?.UQMassInferior);
            Row("Объемная теплота сгорания высшая (реальный газ), МДж/м³", p.CalorificVolumeRealSuperior, r?.CQVolumeRealSuperior, u?.UQVolumeRealSuperior);
            Row("Объемная теплота сгорания низшая (реальный газ), МДж/м³", p.CalorificVolumeRealInferior, r?.CQVolumeRealInferior, u?.UQVolumeRealInferior);
            Row("Плотность (реальный газ), кг/м³", p.AbsoluteDensityReal, r?.CAbsoluteDensityReal, u?.UAbsoluteDensityReal);
            Row("Плотность относительная (реальный газ)", p.RelativeDensityReal, r?.CRelativeDensityReal, u?.URelativeDensityReal);
            Row("Число Воббе высшее (реальный газ), МДж/м³", p.WobbeIndexReal, r?.CWobbeIndexReal, u?.UWobbeIndexReal);
            WriteTableFooter(1);
            // Warnings follow the two tables, one line each.
            foreach (string warning in Calc31369.Warnings)
                WriteLineBreak(Red(warning));
        }

        private void Row(string name, double value, double? convergence, double? uncertainty)
        {
            // The value is rounded with the default digits, and convergence and uncertainty with
            // 2. A missing value becomes NaN, and SDRoundStr decides how NaN is printed.
            WriteTableDataRow(name, SDRoundStr(value), SDRoundStr(convergence ?? double.NaN, 2), SDRoundStr(uncertainty ?? double.NaN, 2));
        }
    }
}
