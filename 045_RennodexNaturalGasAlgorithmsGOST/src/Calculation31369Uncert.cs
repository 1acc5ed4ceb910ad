/*
 * Computes the uncertainties of gas properties from the uncertainties of component concentrations,
 * all within the constructor. For each normalized component it finds the matching raw component,
 * takes its uncertainty, and accumulates squared sensitivity terms for molar mass, compressibility
 * and molar calorific values. Those sums become uncertainties, which are then carried to mass,
 * volume, density and Wobbe values by combining relative uncertainties in quadrature. When methane
 * is not measured by the chromatogram, a second set of quota values comes from
 * Reference.GasUncertainty; otherwise the quotas are NaN.
 */
using System;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    public class Calculation31369Uncert
    {
        public CalculationOptions Options { get; private set; }
        public double UMolarMass { get; private set; }
        public double UCompressFactor { get; private set; }
        public double UQMolarInferior { get; private set; }
        public double UQMolarSuperior { get; private set; }
        public double UQVolumeIdealInferior { get; private set; }
        public double UQVolumeRealInferior { get; private set; }
        public double UQVolumeIdealSuperior { get; private set; }
        public double UQVolumeRealSuperior { get; private set; }
        public double UQMassInferior { get; private set; }
        public double UQMassSuperior { get; private set; }
        public double UAbsoluteDensityIdeal { get; private set; }
        public double UAbsoluteDensityReal { get; private set; }
        public double URelativeDensityIdeal { get; private set; }
        public double URelativeDensityReal { get; private set; }
        public double UWobbeIndexIdeal { get; private set; }
        public double UWobbeIndexReal { get; private set; }

        public double UQMolarInferiorQuota { get; private set; }
        public double UQMolarSuperiorQuota { get; private set; }
        public double UQVolumeInferiorQuota { get; private set; }
        public double UQVolumeInferiorRealQuota { get; private set; }
        public double UQVolumeSuperiorQuota { get; private set; }
        public double UQVolumeSuperiorRealQuota { get; private set; }
        public double UAbsoluteDensityQuota { get; private set; }
        public double UAbsoluteDensityRealQuota { get; private set; }

        public Calculation31369Uncert(GasProperties gasProps, Analyse denorm, Analyse normal, CalculationOptions options)
        {
            // With methane obtained by difference, every sensitivity term is measured against
            // methane's property; otherwise it is measured against the property of the whole gas
            // from gasProps.
            DetectionWay methan = AnalyseOperations.MethanDetection(denorm);
            Reference RMethan = Reference.Ready.Methan;
            Options = options;
            foreach (AnalyseComponent ac in normal.Components)
            {
                AnalyseComponent acr = denorm.Components.Find(ac.Reference);
                // The helper's value is used only for a bounded component whose amount lies within
                // bounds; otherwise the component's own Uncertainty is taken. A NaN result leaves
                // the component out of every sum.
                double acrU = AnalyseUncertaintyHelper.IsBounded(acr) && AnalyseUncertaintyHelper.IsAmountInbound(acr) ? AnalyseUncertaintyHelper.Uncertainty(acr) : acr.Uncertainty;
                if (!Double.IsNaN(acrU))
                {
                    // The calorific terms add a second part for the tabulated relative uncertainty
                    // of the component's own heat value, weighted by its normalized concentration.
                    double u = __ExtendedRelativeUncertainty(ac.Reference);
                    UMolarMass += __DensityUncertainty(ac.Reference.MolarMass, (methan == DetectionWay.ByDifference) ? RMethan.MolarMass : gasProps.MolarMass, acrU);
                    UCompressFactor += __DensityUncertainty(ac.Reference.SummationFactor, (methan == DetectionWay.ByDifference) ? RMethan.SummationFactor : Math.Sqrt(1 - gasProps.CompressFactor), acrU);
                    UQMolarSuperior += __CalorificUncertainty(ac.Reference.CalorificMolarSuperior, (methan == DetectionWay.ByDifference) ? RMethan.CalorificMolarSuperior : gasProps.CalorificMolarSuperior, acrU, ac.Concentration, u);
                    UQMolarInferior += __CalorificUncertainty(ac.Reference.CalorificMolarInferior, (methan == DetectionWay.ByDifference) ? RMethan.CalorificMolarInferior : gasProps.CalorificMolarInferior, acrU, ac.Concentration, u);
                }
            }
            // Each sum is square-rooted, multiplied by 100 and divided by the raw total; a sum of
            // 0.0784 with a raw total of 100 gives 0.28.
            double prc = AnalyseOperations.GetConcentration(denorm);
            UMolarMass = Math.Sqrt(UMolarMass) * 100 / prc;
            // The gas reference value sqrt(1 − Z) marks s = sqrt(1 − Z) as the summed quantity.
            // Since Z = 1 − s², the uncertainty of s is multiplied by 2s to give that of Z.
            UCompressFactor = 2 * Math.Sqrt(1 - gasProps.CompressFactor) * Math.Sqrt(UCompressFactor) * 100 / prc;
            UQMolarSuperior = Math.Sqrt(UQMolarSuperior) * 100 / prc;
            UQMolarInferior = Math.Sqrt(UQMolarInferior) * 100 / prc;
            // Mass heat is molar heat divided by molar mass, so their relative uncertainties add
            // in quadrature and are scaled by the mass value.
            UQMassSuperior = gasProps.CalorificMassSuperior * Math.Sqrt(Math.Pow(UQMolarSuperior / gasProps.CalorificMolarSuperior, 2) + Math.Pow(UMolarMass / gasProps.MolarMass, 2));
            UQMassInferior = gasProps.CalorificMassInferior * Math.Sqrt(Math.Pow(UQMolarInferior / gasProps.CalorificMolarInferior, 2) + Math.Pow(UMolarMass / gasProps.MolarMass, 2));

            // The measurement temperature is converted to kelvin; p/(RT) is the molar density of
            // an ideal gas and carries molar uncertainties over to ideal volume-based values.
            double T = Reference.TemperatureMeasure + 273.15;
            double p = Reference.PressureMeasure;
            double R = Reference.UniversalGasConstant;

            UQVolumeIdealSuperior = p / (R * T) * UQMolarSuperior;
            UQVolumeIdealInferior = p / (R * T) * UQMolarInferior;
            // Real values divide an ideal value by Z, so the ideal relative uncertainty and that
            // of Z add in quadrature.
            UQVolumeRealSuperior = gasProps.CalorificVolumeRealSuperior * Math.Sqrt(Math.Pow(UQVolumeIdealSuperior / gasProps.CalorificVolumeIdealSuperior, 2) + Math.Pow(UCompressFactor / gasProps.CompressFactor, 2));
            UQVolumeRealInferior = gasProps.CalorificVolumeRealInferior * Math.Sqrt(Math.Pow(UQVolumeIdealInferior / gasProps.CalorificVolumeIdealInferior, 2) + Math.Pow(UCompressFactor / gasProps.CompressFactor, 2));
            UAbsoluteDensityIdeal = p / (R * T) * UMolarMass;
            UAbsoluteDensityReal = gasProps.AbsoluteDensityReal * Math.Sqrt(Math.Pow(UAbsoluteDensityIdeal / gasProps.AbsoluteDensityIdeal, 2) + Math.Pow(UCompressFactor / gasProps.CompressFactor, 2));
            URelativeDensityIdeal = UMolarMass / Reference.Ready.Air.MolarMass;
            URelativeDensityReal = gasProps.RelativeDensityReal * Math.Sqrt(Math.Pow(URelativeDensityIdeal / gasProps.RelativeDensityIdeal, 2) + Math.Pow(UCompressFactor / gasProps.CompressFactor, 2));
            // The Wobbe index divides heat by the square root of relative density, so the
            // density's relative uncertainty enters halved.
            UWobbeIndexIdeal = gasProps.WobbeIndexIdeal * Math.Sqrt(Math.Pow(UQVolumeIdealSuperior / gasProps.CalorificVolumeIdealSuperior, 2) + Math.Pow(URelativeDensityIdeal / (2 * gasProps.RelativeDensityIdeal), 2));
            UWobbeIndexReal = gasProps.WobbeIndexReal * Math.Sqrt(Math.Pow(UQVolumeRealSuperior / gasProps.CalorificVolumeRealSuperior, 2) + Math.Pow(URelativeDensityReal / (2 * gasProps.RelativeDensityReal), 2));
            if (AnalyseOperations.IsMethanByAnalyse(normal))
            {
                UQMolarInferiorQuota = Double.NaN;
                UQMolarSuperiorQuota = Double.NaN;
                UQVolumeInferiorQuota = Double.NaN;
                UQVolumeSuperiorQuota = Double.NaN;
                UQVolumeInferiorRealQuota = Double.NaN;
                UQVolumeSuperiorRealQuota = Double.NaN;
                UAbsoluteDensityQuota = Double.NaN;
                UAbsoluteDensityRealQuota = Double.NaN;
                return;
            }
            else
            {
                // Sums the concentrations of components with zero inferior molar heat; the flag
                // passed on is whether this sum exceeds 3.
                double acorc = 0;
                foreach (AnalyseComponent acx in normal.Components)
                {
                    acorc += acx.Reference.CalorificMolarInferior == 0 ? acx.Concentration : 0;
                }
                UQMolarInferiorQuota = Reference.GasUncertainty.CalorificMolarInferior(gasProps.CalorificMolarInferior, acorc > 3);
                UQMolarSuperiorQuota = Reference.GasUncertainty.CalorificMolarSuperior(gasProps.CalorificMolarSuperior, acorc > 3);
                double Tr = Options.GetMeasureTemperature();
                UQVolumeInferiorQuota = Reference.GasUncertainty.CalorificVolumeInferiorMulder(gasProps.CalorificVolumeIdealInferior, gasProps.CalorificVolumeIdealInferior, acorc > 3, Tr);
                UQVolumeInferiorRealQuota = Reference.GasUncertainty.CalorificVolumeInferiorMulder(gasProps.CalorificVolumeIdealInferior, gasProps.CalorificVolumeRealInferior, acorc > 3, Tr);
                UQVolumeSuperiorQuota = Reference.GasUncertainty.CalorificVolumeSuperiorMulder(gasProps.CalorificVolumeIdealSuperior, gasProps.CalorificVolumeIdealSuperior, acorc > 3, Tr);
                UQVolumeSuperiorRealQuota = Reference.GasUncertainty.CalorificVolumeSuperiorMulder(gasProps.CalorificVolumeIdealSuperior, gasProps.CalorificVolumeRealSuperior, acorc > 3, Tr);
                UAbsoluteDensityQuota = Reference.GasUncertainty.DensityMulder(gasProps.AbsoluteDensityIdeal, gasProps.CalorificMolarInferior, gasProps.CalorificVolumeIdealInferior);
                UAbsoluteDensityRealQuota = Reference.GasUncertainty.DensityMulder(gasProps.AbsoluteDensityReal, gasProps.CalorificMolarInferior, gasProps.CalorificVolumeRealInferior);
                return;
            }
        }

        private double __DensityUncertainty(double a, double b, double c)
        {
            // The squared difference between the component's property and the reference value,
            // times the squared uncertainty taken as a fraction of 100. Example: a = 30, b = 16, c
            // = 2 gives 196 × 0.0004 = 0.0784.
            return Math.Pow(a - b, 2) * Math.Pow(c / 100, 2);
        }

        private double __CalorificUncertainty(double a, double b, double c, double d, double e)
        {
            // The first term matches __DensityUncertainty. The second is (d/100)² × (e·a/100)²:
            // the concentration share times the component's own heat uncertainty, taken as e
            // percent of a.
            return Math.Pow(a - b, 2) * Math.Pow(c / 100, 2) + Math.Pow(d / 100, 2) * Math.Pow(e * a / 100, 2);
        }

        private double __ExtendedRelativeUncertainty(Reference rd)
        {
            /*
             - 0,1 для метана;
             - 0,1 для этана;
             - 0,2 для пропана;
             - 0,3 для азота, диоксида и монооксида углерода и др.
            */
            if (rd.Equals(Reference.Ready.Methan)) return 0.1;
            if (rd.Equals(Reference.Ready.Ethan)) return 0.1;
            if (rd.Equals(Reference.Ready.Propan)) return 0.2;
            return 0.3;

        }
    }
}
