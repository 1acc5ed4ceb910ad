/*
 * Estimates how closely repeated analyses of a gas agree. Each analysis becomes a GasProperties,
 * and for every property the spread across them is reduced to one convergence value. Calculate
 * needs at least two analyses, since the spread divides by the count minus one.
 */
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Auxiliary.Collections;
using System;
using System.Collections.Generic;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    public sealed class GasConvergence
    {
        public double CMolarMass { get; private set; }

        public double CQMolarInferior { get; private set; }

        public double CQMolarSuperior { get; private set; }

        public double CQMassInferior { get; private set; }

        public double CQMassSuperior { get; private set; }

        public double CQVolumeIdealInferior { get; private set; }

        public double CQVolumeRealInferior { get; private set; }

        public double CQVolumeIdealSuperior { get; private set; }

        public double CQVolumeRealSuperior { get; private set; }

        public double CRelativeDensityIdeal { get; private set; }

        public double CRelativeDensityReal { get; private set; }

        public double CAbsoluteDensityIdeal { get; private set; }

        public double CAbsoluteDensityReal { get; private set; }

        public double CWobbeIndexIdeal { get; private set; }

        public double CWobbeIndexReal { get; private set; }

        public double CCompressFactor { get; private set; }

        internal static GasConvergence Calculate(AnalyseList analyses)
        {
            // With fewer than two analyses the n − 1 divisor would be zero or less, so such input
            // is rejected up front.
            if (analyses.Count < 2)
            {
                throw new AlgorithmException("Расчет сходимости параметров природного газа может быть выполнен по двум или более хроматограммам.");
            }
            //--Конвертор хроматограммы в список свойств.
            List<GasProperties> gases = analyses.ConvertAll<GasProperties>((Analyse a) => { return new GasProperties(a); });
            // Each GasProperties is built once per analysis and reused by all sixteen selectors;
            // every property goes through the same ProcessParameter formula, and only the selector
            // differs.
            return new GasConvergence
            {
                CMolarMass = ProcessParameter(gases, (GasProperties p) => { return p.MolarMass; }),
                CCompressFactor = ProcessParameter(gases, (GasProperties p) => { return p.CompressFactor; }),
                CQMolarInferior = ProcessParameter(gases, (GasProperties p) => { return p.CalorificMolarInferior; }),
                CQMolarSuperior = ProcessParameter(gases, (GasProperties p) => { return p.CalorificMolarSuperior; }),
                CQMassInferior = ProcessParameter(gases, (GasProperties p) => { return p.CalorificMassInferior; }),
                CQMassSuperior = ProcessParameter(gases, (GasProperties p) => { return p.CalorificMassSuperior; }),
                CQVolumeIdealInferior = ProcessParameter(gases, (GasProperties p) => { return p.CalorificVolumeIdealInferior; }),
                CQVolumeRealInferior = ProcessParameter(gases, (GasProperties p) => { return p.CalorificVolumeRealInferior; }),
                CQVolumeIdealSuperior = ProcessParameter(gases, (GasProperties p) => { return p.CalorificVolumeIdealSuperior; }),
                CQVolumeRealSuperior = ProcessParameter(gases, (GasProperties p) => { return p.CalorificVolumeRealSuperior; }),
                CRelativeDensityIdeal = ProcessParameter(gases, (GasProperties p) => { return p.RelativeDensityIdeal; }),
                CRelativeDensityReal = ProcessParameter(gases, (GasProperties p) => { return p.RelativeDensityReal; }),
                CAbsoluteDensityIdeal = ProcessParameter(gases, (GasProperties p) => { return p.AbsoluteDensityIdeal; }),
                CAbsoluteDensityReal = ProcessParameter(gases, (GasProperties p) => { return p.AbsoluteDensityReal; }),
                CWobbeIndexIdeal = ProcessParameter(gases, (GasProperties p) => { return p.WobbeIndexIdeal; }),
                CWobbeIndexReal = ProcessParameter(gases, (GasProperties p) => { return p.WobbeIndexReal; }),
            };
        }

        /// <summary>
        /// Takes the sample standard deviation (divisor n − 1) of the selected value and multiplies
        /// it by 2√2. Example with two gases at 10 and 12: mean 11, squared deviations sum to 2,
        /// deviation √2, result 4. For two values this always equals twice their absolute
        /// difference. A NaN property in any gas makes the result NaN.
        /// </summary>
        private static double ProcessParameter(List<GasProperties> proplist, Converter<GasProperties, double> propsel)
        {
            double midval = AuxCont.Compute(proplist, (double r, GasProperties s) => { return r + propsel(s); }, 0.0) / proplist.Count;
            // Sum of squared deviations from the mean, not yet divided by n − 1.
            double additverage = AuxCont.Compute(proplist, (double r, GasProperties s) => { return r + Math.Pow(propsel(s) - midval, 2); }, 0.0);
            double additsqrdev = Math.Sqrt(additverage / (proplist.Count - 1));
            return 2 * Math.Sqrt(2) * additsqrdev;
        }
    }
}
