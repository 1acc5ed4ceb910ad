// Needs the plug-in assemblies (139, 001, 140), which build once SysavanPlugin (002) builds: the test
// project defines ENERGY_PLUGINS together with their project references.
#if ENERGY_PLUGINS
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IeeePlugIn;
using PlugIn;
using PlugIn.Helpers;
using Xunit;

namespace Rennodex.Tests.Net48.Energy
{
    /// <summary>
    /// The diagnostic methods of the plug-ins (IEEE 139, RD 001, STO 140) on analyses stored and read
    /// back through EnergyConnection, as the host hands them over once the licence check has passed.
    /// </summary>
    public class CalculationTests
    {
        private const string VoltageClass = "Т 110 кВ";
        private const double Month = 1;

        /// <summary>
        /// One transformer (open conservator, 3 years in service) with two checked analyses a month
        /// apart: CH4 and C2H4 rise over their limits, the rest stay under.
        /// </summary>
        private static ObservableCollection<Analyse> Analyses(EnergyDatabase db, string subclass = "-")
        {
            db.Connection.SaveVoltageClass(VoltageClass,
                new List<SetupTable> { EnergyDatabase.Limits(0.01, 0.01, 0.001, 0.01, 0.005, 0.05, 0.6) }, true);
            var key = db.AddTransformer(1, "ПС Северная", "Т-1", "АТ-1", VoltageClass, "открытый расширитель", new DateTime(DateTime.Now.Year - 3, 1, 1), subclass);
            db.Connection.InsertAnalyseToBase(new List<Analyse>
            {
                EnergyDatabase.Analyse(1, "01.01.2024 10:00:00", "0.004", "0.008", "0.00001", "0.006", "0.002", "0.02", "0.2"),
                EnergyDatabase.Analyse(2, "31.01.2024 10:00:00", "0.006", "0.014", "0.00001", "0.012", "0.003", "0.025", "0.25")
            }, key);
            var analyses = db.Connection.GetAllAnalyses(db.Connection.GetTransformersByPlaceId(1).Single());
            foreach (var analyse in analyses) analyse.IsChecked = true;
            return analyses;
        }

        private static Transformer Transformer(EnergyDatabase db)
        {
            return db.Connection.GetTransformersByPlaceId(1).Single();
        }

        [Fact]
        public void RdMethodRatesGasesAndSetsTheDefectKeys()
        {
            using (var db = new EnergyDatabase())
            {
                var analyses = Analyses(db);
                var calculation = new CalculationPlugIn.Calculation(false, 3, false, false);
                bool rowVisibility, freeVisibility;
                ObservableCollection<Attitude> attitudes;

                var rows = calculation.AnalysisCalculation(Transformer(db), analyses, db.Connection.GetSetupTables(),
                    out rowVisibility, out freeVisibility, out attitudes).ToList();

                Assert.Equal(new[] { "H2", "CH4", "C2H2", "C2H4", "C2H6", "CO", "CO2" }, rows.Select(r => r.Name));
                var ch4 = rows[1];
                Assert.Equal(0.006 / Month, ch4.AbsSpeed, 10);
                Assert.Equal(75, ch4.RelativeSpeed, 8);
                Assert.Equal(1.4, ch4.RelativeValue, 10);
                Assert.True(ch4.AbsValueTwo.Excess);
                Assert.False(ch4.AbsValueOne.Excess);
                Assert.False(rows[0].AbsValueTwo.Excess);
                // Defect keys: CH4/H2 2.3, C2H4/C2H6 4, C2H2/C2H4 below 0.1: thermal over 700 °C (13);
                // main gas CH4 (largest share of its limit), thermal kind, fast growth (75 %/month).
                Assert.Equal(13, attitudes.Single().AttitudeDefect);
                Assert.Equal(CalculationPlugIn.Calculation.ViewThermal, attitudes.Single().ViewDefect);
                Assert.Equal(0, attitudes.Single().ElaborationDefect);
                Assert.Equal(CalculationPlugIn.Calculation.MainGasH2 + 1, rows[0].Diagnostic.MainGasKey);
                Assert.Equal(CalculationPlugIn.Calculation.RapidGrowth, rows[0].Diagnostic.RelativeSpeedKey);
                // H2 and C2H6 reach their limits first: in two months.
                Assert.EndsWith("=2 мес.", calculation.MinTime);
                Assert.Equal(0, calculation.IndexFreeGas);
                Assert.False(freeVisibility);
            }
        }

        [Fact]
        public void RdMethodWithinNormLeavesTheDefectKeysUnset()
        {
            using (var db = new EnergyDatabase())
            {
                var analyses = Analyses(db);
                analyses.Last().IsChecked = false;
                var calculation = new CalculationPlugIn.Calculation(false, 3, false, false);
                bool rowVisibility, freeVisibility;
                ObservableCollection<Attitude> attitudes;

                var rows = calculation.AnalysisCalculation(Transformer(db), analyses, db.Connection.GetSetupTables(),
                    out rowVisibility, out freeVisibility, out attitudes).ToList();

                Assert.DoesNotContain(rows, r => r.AbsValueTwo.Excess);
                Assert.Equal(0, attitudes.Single().AttitudeDefect);
                Assert.Equal(0, rows[0].Diagnostic.MainGasKey);
                Assert.Equal(0, rows[0].Diagnostic.RelativeSpeedKey);
            }
        }

        [Fact]
        public void RdMethodConvertsAFreeGasSampleWithOstwaldCoefficients()
        {
            using (var db = new EnergyDatabase())
            {
                var analyses = Analyses(db);
                analyses.Last().FreeGas = true;
                var calculation = new CalculationPlugIn.Calculation(false, 3, true, false);
                bool rowVisibility, freeVisibility;
                ObservableCollection<Attitude> attitudes;

                var rows = calculation.AnalysisCalculation(Transformer(db), analyses, db.Connection.GetSetupTables(),
                    out rowVisibility, out freeVisibility, out attitudes).ToList();

                // Gas-relay sample: dissolved H2 = 0.006 x B(H2) 0.05.
                Assert.Equal(0.0003, rows[0].AbsValueTwo.Value, 12);
                Assert.Equal(1, calculation.IndexFreeGas);
                Assert.True(freeVisibility);
            }
        }

        [Fact]
        public void StoMethodTakesTheLimitsOfTheVoltageSubclass()
        {
            using (var db = new EnergyDatabase())
            {
                var analyses = Analyses(db, VoltageClass);
                // The subclass row of the standard: H2 limited to 0.005 for an open conservator in
                // the first 5 years.
                var sto = db.Connection.GetSetupTables().Single();
                sto.Guarantee = 5;
                sto.VoltageSubclass = 2;
                sto.Multiple = true;
                sto.H2FreeBefore5 = 0.005;
                sto.H2PlenBefore5 = 0.05;
                db.Connection.SavingChangesVoltageClass(sto);
                var calculation = new StoRenrilorPlugIn.Calculation(false, 3, true);
                bool rowVisibility, freeVisibility;
                ObservableCollection<Attitude> attitudes;

                var rows = calculation.AnalysisCalculation(Transformer(db), analyses, db.Connection.GetSetupTables(),
                    out rowVisibility, out freeVisibility, out attitudes).ToList();

                Assert.Equal("0,005", rows[0].AbsValueTwo.LimitValue);
                Assert.True(rows[0].AbsValueTwo.Excess);
                Assert.Equal(1.2, rows[0].RelativeValue, 10);
            }
        }

        [Fact]
        public void NotAnalysedComponentsAreListedOnlyWhenAskedFor()
        {
            using (var db = new EnergyDatabase())
            {
                var analyses = Analyses(db);
                bool rowVisibility, freeVisibility;
                ObservableCollection<Attitude> attitudes;

                var rows = new CalculationPlugIn.Calculation(false, 3, true, false).AnalysisCalculation(Transformer(db),
                    analyses, db.Connection.GetSetupTables(), out rowVisibility, out freeVisibility, out attitudes).ToList();

                Assert.Equal(new[] { "O2", "N2", "H2O" }, rows.Skip(7).Take(3).Select(r => r.Name));
                Assert.True(rowVisibility);
            }
        }

        [Fact]
        public void IeeeMethodGradesLevelsAndRatios()
        {
            using (var db = new EnergyDatabase())
            {
                var analyses = Analyses(db);
                // IEEE Std C57.104 condition limits 1 to 3 (% vol), stored as limit rows of Guarantee 4.
                var levels = new List<SetupTable>
                {
                    new SetupTable { H2 = 0.01, Ch4 = 0.012, C2H2 = 0.0001, C2H4 = 0.005, C2H6 = 0.0065, CO = 0.035, Co2 = 0.25, ECxHy = 0.072 },
                    new SetupTable { H2 = 0.07, Ch4 = 0.04, C2H2 = 0.0009, C2H4 = 0.01, C2H6 = 0.01, CO = 0.057, Co2 = 0.4, ECxHy = 0.192 },
                    new SetupTable { H2 = 0.18, Ch4 = 0.1, C2H2 = 0.0035, C2H4 = 0.02, C2H6 = 0.015, CO = 0.14, Co2 = 1, ECxHy = 0.463 }
                };
                db.Connection.SaveVoltageClass("IEEE Level", levels, false);
                foreach (var row in db.Connection.GetSetupTables().Where(t => t.Name == "IEEE Level"))
                {
                    row.Guarantee = 4;
                    db.Connection.SavingChangesVoltageClass(row);
                }
                var calculation = new IeeeCalculation(3, false);
                ObservableCollection<Attitude> attitudes;

                var rows = calculation.Calculate(analyses, db.Connection.GetSetupTables(), out attitudes).ToList();

                // CH4 0.014 is over level 1 (0.012), C2H4 0.012 over level 2 (0.01); the rest level 1.
                Assert.Equal(new[] { "1", "2", "1", "3", "1", "1", "1", "1" }, rows.Select(r => r.Characteristic.Key));
                var tdcg = rows.Last();
                Assert.Equal("TDCG", tdcg.Name);
                Assert.Equal(0.06001, tdcg.AbsValueTwo.Value, 10);
                Assert.Equal((0.06001 - 0.04001) / 30, tdcg.AbsSpeed, 10);
                // Rogers: C2H2/C2H4 < 0.1, CH4/H2 2.3 >= 1, C2H4/C2H6 4 >= 3: thermal over 700 °C (13).
                Assert.Equal(13, attitudes.Single().AttitudeDefect);
                Assert.Equal("12 мес.", tdcg.MinimalTime);
                Assert.Contains(new IeeeCalculation(3, true).Calculate(analyses, db.Connection.GetSetupTables(), out attitudes), r => r.Name == "O2");
            }
        }
    }
}
#endif
