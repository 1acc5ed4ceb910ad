using System;

namespace Rennodex.Chromatogram.Model
{
    /// <summary>Calibration function of a component: concentration from the response.</summary>
    [Serializable]
    public abstract class CalibrationFunction
    {
        /// <summary>Quantity for a response, times multiplier (e.g. 1/volume), with its uncertainty where known.</summary>
        public abstract DeltaValue ResponseToQuantity(double response, double multiplier);
    }

    /// <summary>Polynomial c = K[0] + K[1]·x + ...; Delta holds the coefficients' uncertainties.</summary>
    [Serializable]
    public class PolynomialCalibrationFunction : CalibrationFunction
    {
        public int Degree { get; set; }
        public double Determination { get; set; }
        public int Freedom { get; set; }
        public bool IsAddition { get; set; }
        public bool IsAverage { get; set; }
        public bool IsK0Zero { get; set; }
        public bool IsLogarithmic { get; set; }
        public double RelativeStandardDeviation { get; set; }
        public double ResidualStandardDeviation { get; set; }
        public double StandardDeviation { get; set; }
        public Doubles Delta { get; set; } = new Doubles();
        public Doubles K { get; set; } = new Doubles();

        /// <summary>Sum of K[i]·x^i over the response x (its decimal logarithm for a logarithmic function, the result then 10^sum).</summary>
        public override DeltaValue ResponseToQuantity(double response, double multiplier)
        {
            var x = IsLogarithmic ? Math.Log10(response) : response;
            double sum = 0;
            for (var i = 0; i < K.Count; i++) sum += K[i] * Math.Pow(x, i);
            var quantity = IsLogarithmic ? Math.Pow(10, sum) : sum;
            return new DeltaValue(quantity * multiplier);
        }
    }

    /// <summary>Single factor averaged over the calibration runs.</summary>
    [Serializable]
    public class AverageCalibrationFunction : CalibrationFunction
    {
        public double K { get; set; }

        public override DeltaValue ResponseToQuantity(double response, double multiplier)
        {
            return new DeltaValue(K * response * multiplier);
        }
    }

    /// <summary>Factor taken from a table.</summary>
    [Serializable]
    public class TabularCalibrationFunction : CalibrationFunction
    {
        public double K { get; set; }

        public override DeltaValue ResponseToQuantity(double response, double multiplier)
        {
            return new DeltaValue(K * response * multiplier);
        }
    }
}
