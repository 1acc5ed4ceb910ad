using System;

namespace Rennodex.Chromatogram.Model
{
    /// <summary>A calibration point: X the amount injected, Y the response, Concentration the certified value.</summary>
    [Serializable]
    public class CalPoint
    {
        public CalPoint(double x, double y, DeltaValue concentration)
        {
            X = x;
            Y = y;
            Concentration = concentration;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public DeltaValue Concentration { get; set; }
    }

    /// <summary>Weighting of the calibration points in the least-squares fit.</summary>
    public enum PeakWeight
    {
        /// <summary>All points weigh the same.</summary>
        None
    }

    /// <summary>How a peak was identified and is quantified.</summary>
    public enum PeakIdentification
    {
        /// <summary>Identified by retention and quantified by its own calibration.</summary>
        Standard,
        /// <summary>Quantified by normalisation: its concentration is kept when the rest is scaled to 100 %.</summary>
        Normalization1
    }
}
