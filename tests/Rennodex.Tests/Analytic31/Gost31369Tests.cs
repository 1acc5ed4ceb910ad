using System.Collections.Generic;
using Rennodex.Analytic31.Combine.Base;
using Rennodex.Analytic31.Combine.Calculations;
using Rennodex.Analytic31.Gost31369_2021;
using Rennodex.Chromatogram.Model;
using Xunit;

namespace Rennodex.Tests.Analytic31
{
    public class Gost31369Tests
    {
        private const string Id = Gost31369_2021ext.Id;

        // A peak as the data system hands it: concentration of the run and averaged, molar mass and
        // summation factor at 20 °C from the reference (or, with a negative summation factor, a
        // compression factor of its own).
        private static PeakWrapper Peak(string name, double conc, double molarMass, double sumFactor, double compressFactor = double.NaN)
        {
            var peak = new PeakWrapper { Name = name, ChromId = "1", Conc = new DeltaValue(conc, 0.2), Conc2 = new DeltaValue(conc, 0.2) };
            peak.AddExtra(Id + PeakPropertiesExtension.MolarMassKey, molarMass);
            peak.AddExtra(PeakPropertiesExtension.TemperatureKey(Id, PeakPropertiesExtension.SumFactorKey, 20), new DeltaValue(sumFactor));
            peak.AddExtra(PeakPropertiesExtension.TemperatureKey(Id, PeakPropertiesExtension.CompressFactorKey, 20), new DeltaValue(compressFactor));
            return peak;
        }

        [Fact]
        public void MolarComposition_ConvertedToMassAndVolumeFractions()
        {
            var methane = Peak("methane", 90, 16, 0.05);
            var ethane = Peak("ethane", 10, 30, -1, 0.99);
            var settings = new Gost31369Settings
            {
                ConcType = Gost31369_2021ext.Molar, ConcUnit = ConcUnit.Percent, MeasurementTemperature = 20, Pressure = 101.325
            };

            Gost31369_2021ext.GetMolarMassVolumeConc(new List<PeakWrapper> { methane, ethane }, settings);

            // z = 1 - s^2 * p/101.325 (0.9975 for methane); a negative s takes the peak's own z (0.99).
            Assert.Equal(0.9975, Gost31369_2021ext.CalcCompressFactor(methane, 101.325, 20), 12);
            Assert.Equal(0.99, Gost31369_2021ext.CalcCompressFactor(ethane, 101.325, 20), 12);
            // w_i = x_i*M_i / sum(x*M); phi_i = x_i*z_i / sum(x*z).
            Assert.Equal(0.9, methane.ConcMolar2.Value, 12);
            Assert.Equal(0.1 * 30 / (0.9 * 16 + 0.1 * 30), ethane.ConcMass2.Value, 12);
            Assert.Equal(0.1 * 0.99 / (0.9 * 0.9975 + 0.1 * 0.99), ethane.ConcVolume2.Value, 12);
            // The sum is 100 %, so the fraction's uncertainty is the concentration's, scaled to a fraction.
            Assert.Equal(0.002, methane.ConcMolar.Delta, 12);
            Assert.Equal(0.002 * (16 / (0.9 * 16 + 0.1 * 30)) / 1.0, methane.ConcMass.Delta, 12);
        }

        [Fact]
        public void CorrelationMatrix_HasARowForAComponentOfTheSecondChromatogram()
        {
            // Nitrogen is measured on a second run; methane is found by difference from it.
            var methane = Peak("methane", 95, 16, 0.05);
            var nitrogen = Peak("nitrogen", 5, 28, 0.02);
            nitrogen.ChromId = "2";
            var peaks = new List<PeakWrapper> { methane, nitrogen };
            var settings = new Gost31369Settings
            {
                ConcType = Gost31369_2021ext.Molar, ConcUnit = ConcUnit.Percent, MeasurementTemperature = 20, Pressure = 101.325,
                MainComponent = "methane"
            };

            Gost31369_2021ext.GetMolarMassVolumeConc(peaks, settings);
            Gost31369_2021ext.CalcCorellationMatrixComponents(peaks, settings);

            // One row per component, as SetComponents lists them; the only other component is fully anti-correlated.
            Assert.Equal(2, settings.Rxx.GetLength(0));
            Assert.Equal(-1, settings.Rxx[0, 1], 12);
        }

        [Fact]
        public void CorrelationMatrix_IdentityWhenPercentsAddUpTo100()
        {
            var methane = Peak("methane", 95, 16, 0.05);
            var ethane = Peak("ethane", 5, 30, 0.1);
            var peaks = new List<PeakWrapper> { methane, ethane };
            var settings = new Gost31369Settings
            {
                ConcType = Gost31369_2021ext.Molar, ConcUnit = ConcUnit.Percent, MeasurementTemperature = 20, Pressure = 101.325
            };

            Gost31369_2021ext.GetMolarMassVolumeConc(peaks, settings);
            Gost31369_2021ext.CalcCorellationMatrixComponents(peaks, settings);

            // The measured 95 % + 5 % need no normalization, so the fractions are not correlated by it.
            Assert.Equal(0, settings.Rxx[0, 1], 12);
        }

        [Fact]
        public void DensityInPoundsPerCubicFoot_DividedBy16_018()
        {
            // 1 lb/ft³ is 16.018 kg/m³, so 0.7 kg/m³ is 0.0437 lb/ft³ (rounded by the 0.01 delta).
            var param = new Gost31369Param(0.7, 0.01, "lb/ft³", Gost31369ParamsRounding.None);

            Assert.Equal(0.0437, param.Result.Value, 4);
        }
    }
}
