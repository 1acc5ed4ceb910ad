/*
 * Tests the natural gas algorithms against the example reference data: gas properties of a fixed
 * mixture, middle analyses, repeatability and graduation control. Options writes the reference set
 * to a fixed temp path and initializes the process-wide Reference, so every test calls it first.
 * Analyse builds runs from name and concentration pairs. The shared collection stops these tests
 * from running in parallel with other tests that initialize Reference.
 */
using System;
using System.IO;
using System.Linq;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Example;
using Xunit;

namespace Rennodex.Tests.Net48.NaturalGas
{
    /// <summary>
    /// 045 algorithms on the example's reference data (Reference is process-wide, so one collection).
    /// </summary>
    [Collection("NaturalGas")]
    public class AlgorithmsTests
    {
        /// <summary>
        /// The fixed file name is rewritten on every call, which only stays consistent because the
        /// collection runs these tests one at a time.
        /// </summary>
        internal static CalculationOptions Options()
        {
            string path = Path.Combine(Path.GetTempPath(), "ng-tests-references.igc");
            ReferenceData.Write(path);
            var options = new CalculationOptions { ReferenceSetPath = path };
            Reference.Initialize(options);
            return options;
        }

        /// <summary>
        /// The number is static and rises with each Analyse built, so every run in the process gets
        /// a distinct injection number.
        /// </summary>
        private static int injectionNumber;

        /// <summary>
        /// Arguments alternate between a name and a concentration, for example ("Метан", 95.0,
        /// "Этан", 3.0); an odd count throws at nameConc[i + 1]. The response is set to 100 times
        /// the concentration, the identity method to Usual, and the uncertainties to NaN.
        /// </summary>
        internal static Analyse Analyse(params object[] nameConc)
        {
            var a = new Analyse(new InjectionInfo("i", DateTime.Now, 1, ++injectionNumber, "", "", "", DateTime.Now, 1.0, false, ""));
            for (int i = 0; i < nameConc.Length; i += 2)
            {
                double c = Convert.ToDouble(nameConc[i + 1]);
                a.Components.Add(new AnalyseComponent((string)nameConc[i], "", c, double.NaN, double.NaN, double.NaN,
                    GraduationFunction.Linear, null, double.NaN, 100 * c, IdentityMethod.Usual));
            }
            return a;
        }

        [Fact]
        public void GasProperties_MolarMassAndHeatOfCombustionOfKnownMixture()
        {
            Options(); // 20 °C measurement, 25 °C combustion
            var gas = new GasProperties(Analyse("Метан", 95.0, "Этан", 3.0, "Азот", 2.0));

            // The molar mass is the mole-fraction weighted sum: 95 % becomes 0.95 and so on;
            // nitrogen adds nothing to the superior heat of combustion.
            Assert.Equal(0.95 * 16.043 + 0.03 * 30.070 + 0.02 * 28.0135, gas.MolarMass, 9);
            Assert.Equal(0.95 * 890.58 + 0.03 * 1560.69, gas.CalorificMolarSuperior, 9);
            double s = 0.95 * 0.0436 + 0.03 * 0.0894 + 0.02 * 0.0148;
            // The compression factor is 1 minus the square of s, the fraction-weighted sum of the
            // component factors.
            Assert.Equal(1 - s * s, gas.CompressFactor, 12);
            // The molar heat is turned into a volumetric one by the ideal gas law at 101.325 kPa
            // and 293.15 K, then divided by Z and by the square root of the relative density to
            // give the real Wobbe index.
            double hv = gas.CalorificMolarSuperior * 101.325 / (8.31451 * 293.15);
            Assert.Equal(hv / gas.CompressFactor / Math.Sqrt(gas.MolarMass / 28.9626 * (1 - 0.0192 * 0.0192) / gas.CompressFactor), gas.WobbeIndexReal, 9);
        }

        [Fact]
        public void MiddleAnalyse_UndetectedWithUncertaintyButNoPredefinedConcentration()
        {
            Options();
            var amounts = new AnalyseList();
            foreach (double c in new[] { 1.0, 1.2 })
            {
                var a = new Analyse(new InjectionInfo("i", DateTime.Now, 1, ++injectionNumber, "", "", "", DateTime.Now, 1.0, false, ""));
                a.Components.Add(new AnalyseComponent("Азот", "", c, double.NaN, double.NaN, double.NaN,
                    GraduationFunction.Linear, null, 0.1, 100 * c, IdentityMethod.Undetected));
                amounts.Add(a);
            }

            // Both runs mark nitrogen Undetected with an uncertainty of 0.1, and the middle
            // analysis gives NaN instead of averaging 1.0 and 1.2.
            var middle = new AnalyseComponentMatrix(amounts).ToMiddleAnalyse();

            Assert.True(double.IsNaN(middle.Components.Single().Concentration));
        }

        [Fact]
        public void Convergence_RepeatabilityLimitExceeded()
        {
            var options = Options();
            var amounts = new AnalyseList();
            amounts.Add(Analyse("Метан", 95.0, "Этан", 3.0, "Азот", 2.0));
            amounts.Add(Analyse("Метан", 94.6, "Этан", 3.5, "Азот", 1.9));
            var calibration = new Calibration();
            calibration.Components.Add(new CalibrationComponent("Этан", "", 3.0, 0.01));

            var calc = new Calculation31371(options, amounts, calibration);
            calc.Calculate();

            var ethane = calc.Convergence.First(i => i.Name == "Этан");
            // Ethane reads 3.0 and 3.5, so the divergence is 0.5.
            Assert.Equal(0.5, ethane.Divergence, 9);
            double u = 0.04 * 3.0 + 0.00026; // UncertaintyCalculator factors of ethane
            // u = 0.12026, so the limit is 1.4 × sqrt(0.0144625 − 0.0002) ≈ 0.1672; 0.5 exceeds
            // it, hence not conforming.
            Assert.Equal(1.4 * Math.Sqrt(u * u - 2 * 0.01 * 0.01), ethane.DivergenceQuota, 9);
            Assert.False(ethane.IsDivergenceConform());
            Assert.True(calc.Convergence.First(i => i.Name == "Азот").IsDivergenceConform()); // no mixture: no limit
        }

        [Fact]
        public void GraduationControl_FactorSpreadAgainstRk()
        {
            var options = Options();
            var analyses = new AnalyseList();
            foreach (double response in new[] { 300.0, 306.0, 312.0 })
            {
                var a = Analyse("Этан", 3.0);
                a.Components[0].Response = response;
                a.Components[0].ConcentrationPredefined = 3.0;
                analyses.Add(a);
            }
            var calibration = new Calibration();
            calibration.Components.Add(new CalibrationComponent("Этан", "", 3.0, 0.01));

            var control = new CalculationGraduationControl { Options = options, Analyses = analyses, Calibration = calibration };
            control.Calculate();

            var ethane = control.Components.Single();
            // The factors are concentration divided by response: 0.01, 0.009804 and 0.009615, a
            // spread of about 3.92 % of their mean.
            double[] k = { 3.0 / 300, 3.0 / 306, 3.0 / 312 };
            Assert.Equal((k.Max() - k.Min()) / k.Average() * 100, ethane.Divergence, 9);
            double a1 = (0.04 * 3.0 + 0.00026) / 3.0 * 100, b1 = 0.01 / 3.0 * 100;
            // a1 ≈ 4.0087 % and b1 ≈ 0.3333 %, so the limit is 0.8 × sqrt(16.0696 − 0.2222) ≈
            // 3.185 %; 3.92 is above it, so the control fails.
            Assert.Equal(0.8 * Math.Sqrt(a1 * a1 - 2 * b1 * b1), ethane.DivergenceLimit, 9);
            Assert.False(control.IsAcceptable());
        }
    }
}
