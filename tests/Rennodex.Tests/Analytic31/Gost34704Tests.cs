/*
 * Exercises the GOST 34704-2020 helpers that shrink a peak list to a short composition and then
 * compute a methane number from it. SimplifyComposition returns new peaks and leaves the sum of
 * the kept concentrations in the static Psi, so each assertion on Psi reads the latest call. The
 * methane-number steps must run in the order shown. Each step reads what the previous one stored
 * in the shared mix list, and the dropped mix is recorded in the static MixNumber.
 */
using System.Collections.Generic;
using System.Linq;
using Rennodex.Analytic31.Combine.Base;
using Rennodex.Analytic31.Gost34704_2020;
using Rennodex.Chromatogram.Model;
using Rennodex.Reference;
using Xunit;

namespace Rennodex.Tests.Analytic31
{
    public class Gost34704Tests
    {
        /// <summary>
        /// Builds a calibrated peak; peaks made without ConcVolume stand for uncalibrated ones.
        /// </summary>
        private static PeakWrapper Peak(string name, string formula, double conc) =>
            new PeakWrapper { Name = name, ChromId = "1", ChemFormula = new ChemFormulaInfo(formula), ConcVolume = new DeltaValue(conc) };

        [Fact]
        public void SimplifyComposition_FoldsPentanesAndHeavierIntoButane()
        {
            var peaks = new List<PeakWrapper>
            {
                Peak("methane", "CH4", 98), Peak("n-butane", "C4H10", 0.5), Peak("n-pentane", "C5H12", 0.2),
                Peak("n-hexane", "C6H14", 0.1), Peak("nitrogen", "N2", 1.2)
            };

            var simple = Gost34704_2020ext.SimplifyComposition(peaks, "butane");

            // 0.5 + 2.3*0.2 + 5.3*0.1 = 1.49; nitrogen is left out.
            Assert.Equal(new[] { "methane", "butane" }, simple.Select(p => p.Name));
            Assert.Equal(1.49, simple[1].ConcVolume, 12);
            // Psi is the sum of what was kept: 98 + 1.49 = 99.49.
            Assert.Equal(99.49, Gost34704_2020ext.Psi, 12);
        }

        [Fact]
        public void SimplifyComposition_SkipsPeaksWithoutConcentration()
        {
            // methane and ethylene have no concentration (not calibrated)
            var peaks = new List<PeakWrapper>
            {
                new PeakWrapper { Name = "methane", ChromId = "1", ChemFormula = new ChemFormulaInfo("CH4") },
                Peak("ethane", "C2H6", 1.5),
                new PeakWrapper { Name = "ethylene", ChromId = "1", ChemFormula = new ChemFormulaInfo("C2H4") },
                Peak("n-butane", "C4H10", 0.5)
            };

            var simple = Gost34704_2020ext.SimplifyComposition(peaks, "butane");

            Assert.Equal(new[] { "ethane", "butane" }, simple.Select(p => p.Name));
            // Only ethane and butane carry concentrations, so Psi = 1.5 + 0.5.
            Assert.Equal(2.0, Gost34704_2020ext.Psi, 12);
        }

        [Fact]
        public void MethaneNumber_MixesSharedAndPolynomialEvaluated()
        {
            // Each mix table has a[1,0] = 1 only, so a mix's number is the share of its first
            // component after renormalising.
            var reference = new ReferencePackage();
            // Registers four identical tables named Mix1 to Mix4 in the reference package.
            for (var k = 1; k <= 4; k++)
            {
                var table = new TabRows();
                for (var i = 0; i < 8; i++)
                    table.Add(new TabRow(Enumerable.Range(0, 8).Select(j => i == 1 && j == 1 ? "1" : "0")));
                reference.SetTable("Mix" + k, table);
            }
            // The simplified composition, not the raw peaks, feeds the mix steps below.
            var peaks = Gost34704_2020ext.SimplifyComposition(new List<PeakWrapper>
            {
                Peak("CH4", "CH4", 90), Peak("C2H6", "C2H6", 6), Peak("C3H8", "C3H8", 3), Peak("C4H10", "C4H10", 1)
            }, "C4H10");

            var mixes = Gost34704_2020ext.GetMix(reference, peaks);
            Gost34704_2020ext.CalcWmix(mixes);
            Gost34704_2020ext.FindMixWithWmin(mixes);
            Gost34704_2020ext.CalcConcVolumeStart(mixes, peaks);
            // CalcMnStart returns the spread between the methane numbers of the kept mixes: about
            // 93.75 - 86.96 = 6.79 here.
            var spread = Gost34704_2020ext.CalcMnStart(mixes);

            // W: mix 1 (no methane) = 6/6.4 + 3/6 + 1/4.8 is the smallest and is dropped.
            Assert.Equal(6 / 6.4 + 0.5 + 1 / 4.8, mixes[0].Wmix, 12);
            // Mix 1 had the smallest W, so MixNumber names it as the dropped one.
            Assert.Equal(1, Gost34704_2020ext.MixNumber);
            // Methane 90 shared by 3 mixes (30 each); mix 2 = 30/34.5, mix 3 = 30/32 (in %).
            Assert.Equal(100 * 30 / 32.0 - 100 * 30 / 34.5, spread, 9);
            // Weighted by each mix's share of the start composition, the numbers add up to 90.
            Assert.Equal(90, Gost34704_2020ext.CalcFinalMn(mixes), 9);
        }
    }
}
