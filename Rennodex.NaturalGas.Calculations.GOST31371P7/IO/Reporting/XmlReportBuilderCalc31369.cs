/*
 * Turns a finished Calculation31369 into two report tables: the molar, volume and mass shares of
 * each component, then the gas properties with an ideal and a real column. The base builder calls
 * GetReportToken and BuildReportBody. Each table is opened with SelectTable, its columns are
 * declared, and then rows are added whose values follow the column order.
 */
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.IO.Reporting;

namespace Rennodex.NaturalGas.Calculations.GOST31371P7.IO.Reporting
{
    /// <summary>
    /// XML report of a GOST 31369 calculation: component shares and physical properties.
    /// </summary>
    public class XmlReportBuilderCalc31369 : XmlReportBuilderBase<CalculationPreset71P7>
    {
        /// <summary>
        /// Must hold a completed calculation before the body is built, because BuildReportBody
        /// reads GasParts and GasProps from it without a null check.
        /// </summary>
        public Calculation31369 Calc31369 { get; set; }

        protected override string GetReportToken()
        {
            return "NaturalGas2.Calc31369";
        }

        protected override void BuildReportBody()
        {
            SelectTable("Концентрации компонентов");
            AddColumn("Название", typeof(string), true, true);
            AddColumn("Мол. %", typeof(double));
            AddColumn("Объем. %", typeof(double));
            AddColumn("Масс. %", typeof(double));
            // One row per component, in the order GasParts lists them, with values matching the
            // three numeric columns just declared.
            foreach (PartsCalc.Component c in Calc31369.GasParts.Components)
                AddRow(c.Name, c.AmountMolar, c.AmountVolume, c.AmountMass);

            GasProperties p = Calc31369.GasProps;
            SelectTable("Свойства газа");
            AddColumn("Название", typeof(string), true, true);
            AddColumn("Значение идеального", typeof(double));
            AddColumn("Значение реального", typeof(double));
            // A null cell marks a property with only one form: molar mass and the molar and mass
            // heats fill only the ideal column, and the compressibility factor fills only the real
            // one.
            AddRow("Молярная масса, г/моль", p.MolarMass, null);
            AddRow("Фактор сжимаемости", null, p.CompressFactor);
            AddRow("Молярная теплота сгорания высшая, кДж/моль", p.CalorificMolarSuperior, null);
            AddRow("Молярная теплота сгорания низшая, кДж/моль", p.CalorificMolarInferior, null);
            AddRow("Массовая теплота сгорания высшая, МДж/кг", p.CalorificMassSuperior, null);
            AddRow("Массовая теплота сгорания низшая, МДж/кг", p.CalorificMassInferior, null);
            AddRow("Объемная теплота сгорания высшая, МДж/м³", p.CalorificVolumeIdealSuperior, p.CalorificVolumeRealSuperior);
            AddRow("Объемная теплота сгорания низшая, МДж/м³", p.CalorificVolumeIdealInferior, p.CalorificVolumeRealInferior);
            AddRow("Плотность относительная", p.RelativeDensityIdeal, p.RelativeDensityReal);
            AddRow("Плотность, кг/м³", p.AbsoluteDensityIdeal, p.AbsoluteDensityReal);
            AddRow("Число Воббе высшее, МДж/м³", p.WobbeIndexIdeal, p.WobbeIndexReal);
        }
    }
}
