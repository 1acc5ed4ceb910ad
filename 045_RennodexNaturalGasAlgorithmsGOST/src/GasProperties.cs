/*
 * Computes the physical properties of one analysis in a single constructor pass. Concentrations in
 * percent become mole fractions and are summed against each component's reference data into molar
 * mass, a summation sum and molar calorific values. Every other property is derived from those
 * sums. The static Reference conditions must be set beforehand, as Calculation31369 does with
 * Reference.ChangeConditions, because volume conversion, air data, and measurement pressure and
 * temperature are all read from it.
 */
using System;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    /// <summary>
    /// Physical properties of a gas of one analysis (GOST 31369 / ISO 6976): sums over components of
    /// mole fraction (the concentration in percent / 100) times the reference value, at the
    /// combustion and measurement temperatures the Reference is set to.
    /// </summary>
    public class GasProperties
    {
        public double MolarMass { get; private set; }
        public double CompressFactor { get; private set; }
        public double CalorificMolarSuperior { get; private set; }
        public double CalorificMolarInferior { get; private set; }
        public double CalorificMassSuperior { get; private set; }
        public double CalorificMassInferior { get; private set; }
        public double CalorificVolumeIdealSuperior { get; private set; }
        public double CalorificVolumeIdealInferior { get; private set; }
        public double CalorificVolumeRealSuperior { get; private set; }
        public double CalorificVolumeRealInferior { get; private set; }
        public double RelativeDensityIdeal { get; private set; }
        public double RelativeDensityReal { get; private set; }
        public double AbsoluteDensityIdeal { get; private set; }
        public double AbsoluteDensityReal { get; private set; }
        public double WobbeIndexIdeal { get; private set; }
        public double WobbeIndexReal { get; private set; }

        public GasProperties(Analyse analyse)
        {
            double summation = 0;
            foreach (AnalyseComponent c in analyse.Components)
            {
                // Concentrations are percent, so 50 % methane gives x = 0.5; the sums assume a
                // total near 100 %, which Calculation31369 ensures by normalising first.
                double x = c.Concentration / 100.0;
                MolarMass += x * c.Reference.MolarMass;
                summation += x * c.Reference.SummationFactor;
                CalorificMolarSuperior += x * c.Reference.CalorificMolarSuperior;
                CalorificMolarInferior += x * c.Reference.CalorificMolarInferior;
            }
            // Z = 1 - (Σ x·s)²
            CompressFactor = 1 - summation * summation;

            // With no components MolarMass stays 0, and these divisions give NaN.
            CalorificMassSuperior = CalorificMolarSuperior / MolarMass;
            CalorificMassInferior = CalorificMolarInferior / MolarMass;

            CalorificVolumeIdealSuperior = Reference.CalorificMolarToVolume(CalorificMolarSuperior);
            CalorificVolumeIdealInferior = Reference.CalorificMolarToVolume(CalorificMolarInferior);
            CalorificVolumeRealSuperior = CalorificVolumeIdealSuperior / CompressFactor;
            CalorificVolumeRealInferior = CalorificVolumeIdealInferior / CompressFactor;

            Reference air = Reference.Ready.Air;
            RelativeDensityIdeal = MolarMass / air.MolarMass;
            // Corrects for the non-ideality of both gases: d_real = d_ideal · Z_air / Z_gas.
            RelativeDensityReal = RelativeDensityIdeal * air.CompressFactor / CompressFactor;

            double p = Reference.PressureMeasure;
            // Measurement temperature is held in °C, so 20 °C becomes 293.15 K for the ideal-gas
            // density ρ = M·p / (R·T).
            double T = Reference.TemperatureMeasure + 273.15;
            AbsoluteDensityIdeal = MolarMass * p / (Reference.UniversalGasConstant * T);
            AbsoluteDensityReal = AbsoluteDensityIdeal / CompressFactor;

            // The Wobbe index W = Hs / √d uses the superior volumetric value, pairing each ideal
            // or real value with the density of the same kind.
            WobbeIndexIdeal = CalorificVolumeIdealSuperior / Math.Sqrt(RelativeDensityIdeal);
            WobbeIndexReal = CalorificVolumeRealSuperior / Math.Sqrt(RelativeDensityReal);
        }
    }
}
