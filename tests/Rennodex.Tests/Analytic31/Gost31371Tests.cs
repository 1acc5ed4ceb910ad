/*
 * Exercises the Gost31371_7_2020ext calculations on small hand-built chromatograms. Chrom makes a
 * run with one TCD channel whose peaks carry an area and a standard concentration. Wrap turns that
 * channel's peaks into PeakWrappers with formulas. Setup puts the analysis run in a package beside
 * the calibration run and fills a data provider. RunAorB calls the calculation steps in a fixed
 * order: calibration factors, then concentrations, then uncertainties. Each test checks
 * concentrations, uncertainties, chosen methods, extras or notes against numbers worked out by
 * hand.
 */
using System.Collections.Generic;
using System.Linq;
using Rennodex.Analytic31.Combine.Base;
using Rennodex.Analytic31.Combine.Calculations;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;
using Xunit;
using ChromatogramModel = Rennodex.Chromatogram.Model.Chromatogram;
using Calc = Rennodex.Analytic31.Combine.Calculations.Gost31371_7_2020ext;

namespace Rennodex.Tests.Analytic31
{
    public class Gost31371Tests
    {
        /// <summary>
        /// Each standard concentration gets a delta of 1 % of itself, e.g. 5 gives 5 ± 0.05.
        /// Analysis runs pass 0 because they have no standard.
        /// </summary>
        private static ChromatogramModel Chrom(int number, ChromatogramPurpose purpose, params (string Name, double Area, double Standard)[] peaks)
        {
            var chrom = new ChromatogramModel { Number = number, Purpose = purpose };
            var channel = new Channel { Name = "TCD" };
            chrom.Channels.Add(channel);
            foreach (var p in peaks)
                channel.Peaks.Add(new Peak { Name = p.Name, Calculation = { Area = p.Area }, Concentration = new PeakConcentration(p.Standard, 0.01 * p.Standard) });
            return chrom;
        }

        // The data system gives each peak the formula of its reference component.
        private static readonly Dictionary<string, string> Formulas = new Dictionary<string, string>
        {
            ["метан"] = "CH4", ["этан"] = "C2H6", ["C6+"] = "C6H14", ["азот"] = "N2"
        };

        /// <summary>
        /// Only the first channel is wrapped, and every peak name must be a key of Formulas or the
        /// indexer throws KeyNotFoundException.
        /// </summary>
        private static List<PeakWrapper> Wrap(ChromatogramModel chrom) =>
            chrom.Channels[0].Peaks.Select(p => new PeakWrapper(chrom, chrom.Channels[0], p) { ChemFormula = new ChemFormulaInfo(Formulas[p.Name]) }).ToList();

        /// <summary>
        /// The analysis becomes the package's own chromatogram and the calibration is added beside
        /// it. Control and linearity lists start empty, so only the control test has control peaks.
        /// auto defaults to true, and Round "F3" matches the three decimals in range texts such as
        /// "&amp;gt;15.000".
        /// </summary>
        private static (CombineData Data, Gost31371DataProvider Provider) Setup(ChromatogramModel calibration, ChromatogramModel analysis, bool auto = true)
        {
            var package = new ChromatogramPackage { Chromatogram = analysis };
            package.AddChromatogram(calibration);
            var provider = new Gost31371DataProvider
            {
                AllCalibratedPeaks = Wrap(calibration),
                AllPeaks = Wrap(analysis),
                AllControlPeaks = new List<PeakWrapper>(),
                AllCheckLinearityPeaks = new List<PeakWrapper>(),
                IsCalcMethodAuto = auto,
                Round = "F3"
            };
            return (new CombineData { Package = package }, provider);
        }

        /// <summary>
        /// Calibration factors come first, then concentrations, then uncertainties. The false flag
        /// works on the sample peaks; the control test repeats the last two calls with true for
        /// AllControlPeaks.
        /// </summary>
        private static void RunAorB(CombineData data, Gost31371DataProvider provider, ChromatogramModel calibration)
        {
            Calc.GetCalibratedPeaksMethodAorB(data, new List<ChromatogramModel> { calibration }, provider);
            Calc.CalcConcentrationMethodAorB(data, provider, false);
            Calc.CalcUncertainty(data, provider, false);
        }

        [Fact]
        public void MethodA_ConcentrationFromAverageFactor_UncertaintyFromTableA_SumChecked()
        {
            // Methane's factor is 90/900 = 0.1, so 920 gives 92; ethane's is 5/100 = 0.05, so 90
            // gives 4.5.
            var calibration = Chrom(1, ChromatogramPurpose.Calibration, ("метан", 900, 90), ("этан", 100, 5));
            var analysis = Chrom(2, ChromatogramPurpose.Single, ("метан", 920, 0), ("этан", 90, 0));
            var (data, provider) = Setup(calibration, analysis);

            RunAorB(data, provider, calibration);

            // factor = Cstd*V/A: 0.1 and 0.05; C = A*factor/V; U = Uk*C + Ub (table A).
            var methane = provider.AllPeaks.Single(p => p.Name == "метан");
            var ethane = provider.AllPeaks.Single(p => p.Name == "этан");
            Assert.Equal(92, methane.Conc2.Value, 9);
            Assert.Equal(4.5, ethane.Conc2.Value, 9);
            // Table A rows: methane at 92 gives −0.2116 + 0.29 = 0.0784, and ethane at 4.5 gives
            // 0.18 + 0.00026 = 0.18026.
            Assert.Equal(-0.0023 * 92 + 0.29, methane.Conc2.Delta, 9);
            Assert.Equal(0.04 * 4.5 + 0.00026, ethane.Conc2.Delta, 9);
            // 92 + 4.5 = 96.5 lies outside 98..102: the chromatogram is named in a warning.
            var note = Assert.Single(data.Notes);
            Assert.Equal(NoteType.Warning, note.Type);
            // The single item is the analysis chromatogram's Number, 2, written as text.
            Assert.Equal(new[] { "2" }, note.Items);
        }

        [Fact]
        public void GetMethod_SelectsAByV()
        {
            // same has one ethane level (two runs at 5) plus C6+. differ has two ethane levels, 5
            // and 2. The analysis also has азот, which no calibration contains.
            var same = Chrom(1, ChromatogramPurpose.Calibration, ("этан", 100, 5), ("этан", 101, 5), ("C6+", 10, 0.1));
            var differ = Chrom(1, ChromatogramPurpose.Calibration, ("этан", 100, 5), ("этан", 40, 2));
            var analysis = Chrom(2, ChromatogramPurpose.Single, ("этан", 90, 0), ("C6+", 9, 0), ("азот", 50, 0));
            var (dataSame, providerSame) = Setup(same, analysis);
            var (dataDiffer, providerDiffer) = Setup(differ, analysis);
            // This wrapper comes from providerSame, but it wraps the same analysis peak, so it is
            // also passed with dataDiffer.
            var ethane = providerSame.AllPeaks[0];

            // With the list overload, one level gives A and more than one level gives V.
            Assert.Equal(Gost31371Method.A, Calc.GetMethod(providerSame.AllCalibratedPeaks));
            Assert.Equal(Gost31371Method.V, Calc.GetMethod(providerDiffer.AllCalibratedPeaks));
            Assert.Equal(Gost31371Method.A, Calc.GetMethod(dataSame, providerSame, ethane));
            // C6+ is expected to get B and the uncalibrated азот A. With the fourth argument true,
            // ethane gets V even with one level, and turning auto off gives B.
            Assert.Equal(Gost31371Method.B, Calc.GetMethod(dataSame, providerSame, providerSame.AllPeaks[1]));
            Assert.Equal(Gost31371Method.A, Calc.GetMethod(dataSame, providerSame, providerSame.AllPeaks[2]));
            Assert.Equal(Gost31371Method.V, Calc.GetMethod(dataDiffer, providerDiffer, ethane));
            Assert.Equal(Gost31371Method.V, Calc.GetMethod(dataSame, providerSame, ethane, true));
            providerSame.IsCalcMethodAuto = false;
            Assert.Equal(Gost31371Method.B, Calc.GetMethod(dataSame, providerSame, ethane));
        }

        [Fact]
        public void MethodB_BelowTableBRange_FallsBackToTableA()
        {
            // Method B (no auto): 0.003 % is below table B's 0.005 but within table A's 0.001.
            var calibration = Chrom(1, ChromatogramPurpose.Calibration, ("этан", 100, 0.01));
            // The factor is 0.01/100 = 0.0001, so an area of 30 gives 0.003.
            var analysis = Chrom(2, ChromatogramPurpose.Single, ("этан", 30, 0));
            // auto: false keeps the peak on method B instead of the automatic choice.
            var (data, provider) = Setup(calibration, analysis, auto: false);

            RunAorB(data, provider, calibration);

            var ethane = provider.AllPeaks[0];
            Assert.Equal(0.003, ethane.Conc2.Value, 12);
            // The table A row gives 0.04·0.003 + 0.00026 = 0.00038, and the InRangeMethodA extra
            // records that table A was used.
            Assert.Equal(0.04 * 0.003 + 0.00026, ethane.Conc2.Delta, 12);
            Assert.True(ethane.Extras.GetExtraValue(Calc.Id + Calc.InRangeMethodA, false));
        }

        [Theory]
        [InlineData("ClosestLimit")]
        [InlineData("NaN")]
        public void ConcentrationAboveTable_UncertaintyBySetting(string outOfRange)
        {
            // Ethane at 20 % is above table A's 15 %.
            var calibration = Chrom(1, ChromatogramPurpose.Calibration, ("этан", 100, 5));
            // The factor is 5/100 = 0.05, so an area of 400 gives 20.
            var analysis = Chrom(2, ChromatogramPurpose.Single, ("этан", 400, 0));
            var (data, provider) = Setup(calibration, analysis);
            // UncertOutOfRange is static, so this value stays set for later tests; the control
            // test sets its own.
            Calc.UncertOutOfRange = outOfRange;

            RunAorB(data, provider, calibration);

            var ethane = provider.AllPeaks[0];
            Assert.Equal(20, ethane.Conc2.Value, 9);
            // The range text writes ">" as "&gt;" and gives the limit with three decimals.
            Assert.Equal("&gt;15.000", ethane.Extras.GetExtraValue(Calc.Id + Calc.RangeInfo, ""));
            if (outOfRange == "ClosestLimit")
            {
                // Table A row taken at its upper limit: Uk*15 + Ub.
                Assert.Equal(0.04 * 15 + 0.00026, ethane.Conc2.Delta, 9);
                // The ClosestLimit case uses the message key with suffix 2, while NaN uses the key
                // with no suffix.
                Assert.True(ethane.Extras.IsExtraExist(Calc.MsgConcOutOfRange + 2));
            }
            else
            {
                // Annex A with one run: 2*sqrt((0.5*Ustd/Cstd)^2 * (C/100)^2 / 3), Ustd = 1 % of Cstd.
                Assert.Equal(2 * System.Math.Sqrt(System.Math.Pow(0.5 * 0.05 / 5, 2) * System.Math.Pow(0.2, 2) / 3), ethane.Conc2.Delta, 12);
                Assert.True(ethane.Extras.IsExtraExist(Calc.MsgConcOutOfRange));
            }
        }

        [Fact]
        public void ControlPeakAboveTable_ClosestLimitTakesControlConcentration()
        {
            // Sample ethane 4.5 % is inside table A; the control's 20 % is above its 15 %.
            var calibration = Chrom(1, ChromatogramPurpose.Calibration, ("этан", 100, 5));
            var analysis = Chrom(2, ChromatogramPurpose.Single, ("этан", 90, 0));
            // The control is a third run, Number 3, added to both the package and the provider;
            // its ethane area of 400 again gives 20.
            var control = Chrom(3, ChromatogramPurpose.Sample, ("этан", 400, 0));
            var (data, provider) = Setup(calibration, analysis);
            data.Package.AddChromatogram(control);
            provider.AllControlPeaks = Wrap(control);
            Calc.UncertOutOfRange = "ClosestLimit";

            RunAorB(data, provider, calibration);
            // The repeated calls with true handle the control peaks after the sample peaks are
            // done.
            Calc.CalcConcentrationMethodAorB(data, provider, true);
            Calc.CalcUncertainty(data, provider, true);

            var ethane = provider.AllControlPeaks[0];
            Assert.Equal(20, ethane.Conc2.Value, 9);
            // This is table A at its 15 % limit, 0.60026, even though the sample's own 4.5 % stays
            // in range.
            Assert.Equal(0.04 * 15 + 0.00026, ethane.Conc2.Delta, 9);
        }

        [Fact]
        public void MethodV_SlopeThroughOrigin_FromCalibrationLevels()
        {
            // Two levels, one run each: b = sum(A*C*V) / sum((C*V)^2) = (36*2 + 72*4) / (4 + 16) = 18.
            var calibration = Chrom(1, ChromatogramPurpose.Calibration, ("этан", 36, 2), ("этан", 72, 4));
            // The same name at two standards makes two levels, so this calibration goes through
            // method V.
            var analysis = Chrom(2, ChromatogramPurpose.Single, ("этан", 54, 0));
            var (data, provider) = Setup(calibration, analysis);

            // Method V has its own two steps with no uncertainty call, and its concentration is
            // read from Conc, not Conc2.
            var calibrations = Calc.GetCalibratedPeaksMethodV(data, provider.AllCalibratedPeaks);
            Calc.CalcConcentrationMethodV(data, provider.AllPeaks, calibrations);

            var calibrationV = Assert.Single(calibrations);
            Assert.Equal(18, calibrationV.Factorb, 12);
            // FactorB, the intercept, is 0 for a line through the origin.
            Assert.Equal(0, calibrationV.FactorB, 12);
            Assert.True(calibrationV.IsAcceptability);
            // 54 / 18 = 3.
            Assert.Equal(3, provider.AllPeaks[0].Conc.Value, 12);
            // Fewer than 5 runs on a level is flagged on the calibration peaks.
            Assert.True(provider.AllCalibratedPeaks[0].Extras.IsExtraExist(Calc.MsgLevelsLess5));
        }
    }
}
