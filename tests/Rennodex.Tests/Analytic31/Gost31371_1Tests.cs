using System.Collections.Generic;
using System.Linq;
using Rennodex.Analytic31.Combine.Base;
using Rennodex.Analytic31.Combine.Calculations;
using Rennodex.Chromatogram.Model;
using Rennodex.Chromatogram.Model.Helpers;
using Xunit;
using ChromatogramModel = Rennodex.Chromatogram.Model.Chromatogram;
using Calc = Rennodex.Analytic31.Combine.Calculations.Gost31371_7_2020_1ext;

namespace Rennodex.Tests.Analytic31
{
    public class Gost31371_1Tests
    {
        private static readonly Dictionary<string, string> Formulas = new Dictionary<string, string>
        {
            ["метан"] = "CH4", ["этан"] = "C2H6", ["азот"] = "N2", ["C6"] = "C6H14", ["гексан"] = "C6H14"
        };

        /// <summary>
        /// Unlike the Gost31371Tests helper, no Number is set; standards again carry 1 %
        /// uncertainty.
        /// </summary>
        private static ChromatogramModel Chrom(ChromatogramPurpose purpose, params (string Name, double Area, double Standard)[] peaks)
        {
            var chrom = new ChromatogramModel { Purpose = purpose };
            var channel = new Channel { Name = "TCD" };
            chrom.Channels.Add(channel);
            foreach (var p in peaks)
                channel.Peaks.Add(new Peak { Name = p.Name, Calculation = { Area = p.Area }, Concentration = new PeakConcentration(p.Standard, 0.01 * p.Standard) });
            return chrom;
        }

        private static List<PeakWrapper> Wrap(ChromatogramModel chrom) =>
            chrom.Channels[0].Peaks.Select(p => new PeakWrapper(chrom, chrom.Channels[0], p) { ChemFormula = new ChemFormulaInfo(Formulas[p.Name]) }).ToList();

        [Fact]
        public void MethodA_ConcentrationAveragedOverRuns_UncertaintyFromTableA()
        {
            var calibration = Chrom(ChromatogramPurpose.Calibration, ("метан", 900, 90), ("этан", 100, 5));
            // Run results: methane 920 × 0.1 = 92 and 940 × 0.1 = 94; ethane 90 × 0.05 = 4.5 and
            // 92 × 0.05 = 4.6.
            var run1 = Chrom(ChromatogramPurpose.Analysis, ("метан", 920, 0), ("этан", 90, 0));
            var run2 = Chrom(ChromatogramPurpose.Analysis, ("метан", 940, 0), ("этан", 92, 0));
            // run1 is the main chromatogram; run2 and the calibration are added to the package.
            var package = new ChromatogramPackage { Chromatogram = run1 };
            package.AddChromatogram(run2);
            package.AddChromatogram(calibration);
            var data = new CombineData { Package = package };
            var provider = new Gost31371DataProvider
            {
                AllCalibratedPeaks = Wrap(calibration),
                AllPeaks = Wrap(run1).Concat(Wrap(run2)).ToList(),
                AllControlPeaks = new List<PeakWrapper>(),
                AllCheckLinearityPeaks = new List<PeakWrapper>(),
                IsCalcMethodAuto = true
            };

            // Methods are assigned per peak before factors and concentrations are computed;
            // CalcConc2 averages the runs before the uncertainty step.
            Calc.GetPeakMethods(data, provider);
            Calc.GetCalibratedPeaksMethodAorB(data, new List<ChromatogramModel> { calibration }, provider);
            Calc.CalcConcentrationMethodAorB(data, provider, false);
            Calc.CalcConc2(provider.AllPeaks);
            Calc.CalcUncertainty(data, provider, false, 2);

            // C = A * (Cstd*V/Astd) / V, averaged over the 2 runs; U = Uk*C + Ub from table A.
            var methane = provider.AllPeaks.First(p => p.Name == "метан");
            var ethane = provider.AllPeaks.First(p => p.Name == "этан");
            Assert.Equal((92 + 94) / 2.0, methane.Conc2.Value, 9);
            Assert.Equal((4.5 + 4.6) / 2.0, ethane.Conc2.Value, 9);
            // 0.0077 × 93 + 0.11 = 0.8261; ethane gets 0.04 × 4.55 + 0.00026 = 0.18226.
            Assert.Equal(0.0077 * 93 + 0.11, methane.Conc2.Delta, 9);
            Assert.Equal(0.04 * 4.55 + 0.00026, ethane.Conc2.Delta, 9);
            // V is only the default for a missing extra; the stored method must be A.
            Assert.Equal(Gost31371Method.A, methane.Extras.GetExtraValue(Calc.Id + Calc.Method, Gost31371Method.V));
        }

        [Fact]
        public void GetMethod_ManualSelectionByComponent()
        {
            var data = new CombineData();
            var none = new List<PeakWrapper>();
            // With no calibration peaks, "C6" and nitrogen get B and "гексан" gets A.
            Assert.Equal(Gost31371Method.B, Calc.GetMethod(data, none, "C6"));
            Assert.Equal(Gost31371Method.A, Calc.GetMethod(data, none, "гексан"));
            Assert.Equal(Gost31371Method.B, Calc.GetMethod(data, none, "азот"));
            var levels = Wrap(Chrom(ChromatogramPurpose.Calibration, ("азот", 10, 1), ("азот", 20, 2)));
            // Two nitrogen levels with a trailing true give V.
            Assert.Equal(Gost31371Method.V, Calc.GetMethod(data, levels, "азот", true));
        }

        [Fact]
        public void MethaneByAnalysis_NormalisedPeakKept_RestScaledTo100()
        {
            var peaks = new List<PeakWrapper>
            {
                new PeakWrapper { ChromId = "1", Name = "азот", Conc = new DeltaValue(2), Identification = PeakIdentification.Normalization1 },
                new PeakWrapper { ChromId = "1", Name = "метан", Conc = new DeltaValue(90) },
                new PeakWrapper { ChromId = "1", Name = "этан", Conc = new DeltaValue(5) }
            };

            Calc.CalcMethaneByAnalysisIndividualConc(peaks);

            // factor = (100 - 2) / (90 + 5)
            Assert.Equal(2, peaks[0].Conc.Value, 12);
            // 90 × 98 / 95 ≈ 92.842 and 5 × 98 / 95 ≈ 5.158, so with nitrogen the total is 100.
            Assert.Equal(90 * 98 / 95.0, peaks[1].Conc.Value, 9);
            Assert.Equal(5 * 98 / 95.0, peaks[2].Conc.Value, 9);
        }

        [Fact]
        public void AnnexA_ScatterOfRunsAndGroupStandard()
        {
            // Hexane measured 0.10 and 0.12 (mean 0.11) against the hexanes group standard 0.5 ± 0.01.
            var peaks = new List<PeakWrapper>
            {
                new PeakWrapper { ChromId = "1", Name = "гексан", Conc = new DeltaValue(0.10) },
                new PeakWrapper { ChromId = "2", Name = "гексан", Conc = new DeltaValue(0.12) }
            };
            var groups = new List<Gost31371IndividualParametersInGroup>
            {
                new Gost31371IndividualParametersInGroup
                {
                    GroupName = "гексаны", GroupStandard = new DeltaValue(0.5, 0.01),
                    IndividualStandards = { ["гексан"] = new DeltaValue(0.2, 0.008) }
                }
            };

            // byGroup uses the group's relative uncertainty 0.01 / 0.5 = 0.02; the individual case
            // uses 0.008 / 0.2 = 0.04.
            var byGroup = Calc.CalcPeakUncertaintyByAppA(peaks, groups, true, "гексан", 0.11, 2);
            var individual = Calc.CalcPeakUncertaintyByAppA(peaks, groups, false, "гексан", 0.11, 2);

            // U = 2*sqrt(s + (0.5*u_st)^2*(c/100)^2/3), s = sum((c_i - c)^2)/(n - 1), u_st = U_st/C_st.
            var s = (0.01 * 0.01 + 0.01 * 0.01) / 1;
            Assert.Equal(2 * System.Math.Sqrt(s + System.Math.Pow(0.5 * 0.02, 2) * System.Math.Pow(0.0011, 2) / 3), byGroup, 12);
            Assert.Equal(2 * System.Math.Sqrt(s + System.Math.Pow(0.5 * 0.04, 2) * System.Math.Pow(0.0011, 2) / 3), individual, 12);
        }
    }
}
