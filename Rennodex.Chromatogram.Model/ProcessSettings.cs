using System;

namespace Rennodex.Chromatogram.Model
{
    // Enum values are kept as the bytes the package files store; the data system's names for them are not
    // used by any code here, so none are declared.
    public enum CalibrationMethod { }
    public enum IdentificationIndex { }
    public enum IdentificationWindow { }
    public enum IntegrationTemplate { }
    public enum QuantitationMethod { }
    public enum QuantitationAverage { }

    /// <summary>What a peak's response is measured by.</summary>
    public enum PeakResponse
    {
        Area
    }

    [Serializable]
    public class ProcessIntegration
    {
        public double Width1 { get; set; }
        public double Width2 { get; set; }
        public double Threshold { get; set; }
        public double Asymmetry { get; set; }
        public double Plateau { get; set; }
        public double Base { get; set; }
        public double Rider { get; set; }
        public double MinArea { get; set; }
        public double MinHeight { get; set; }
        public double MinWidth { get; set; }
        public bool DisableEvents { get; set; }
        public IntegrationTemplate Template { get; set; }
    }

    [Serializable]
    public class ProcessIdentification
    {
        public double DeadTime { get; set; }
        public IdentificationIndex Index { get; set; }
        public bool RemoveUnknowns { get; set; }
        public IdentificationWindow Reper { get; set; }
        public IdentificationWindow Usual { get; set; }
    }

    [Serializable]
    public class ProcessCalibration
    {
        public bool CheckSignificance { get; set; }
        public CalibrationMethod Method { get; set; }
    }

    /// <summary>A mark set on a channel's signal (events, reference times).</summary>
    [Serializable]
    public class Marker
    {
        public string Group { get; set; }
        public double Time { get; set; }
        public string Type { get; set; }
        public double Value { get; set; }
    }

    [Serializable]
    public class Markers : System.Collections.Generic.List<Marker>
    {
    }

    /// <summary>A point of a piecewise calibration: quantity and response.</summary>
    [Serializable]
    public class CalibrationPoint
    {
        public double Quantity { get; set; }
        public double Response { get; set; }
    }

    /// <summary>Calibration by straight pieces between the points.</summary>
    [Serializable]
    public class PiecewiseCalibrationFunction : CalibrationFunction
    {
        public CalibrationPoint[] Points { get; set; } = new CalibrationPoint[0];

        /// <summary>Linear interpolation between the neighbouring points (extrapolation by the end pieces).</summary>
        public override DeltaValue ResponseToQuantity(double response, double multiplier)
        {
            var points = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(Points, p => p.Response));
            if (points.Length == 0) return new DeltaValue(double.NaN);
            if (points.Length == 1) return new DeltaValue(points[0].Response == 0 ? double.NaN : points[0].Quantity * response / points[0].Response * multiplier);
            var i = 1;
            while (i < points.Length - 1 && response > points[i].Response) i++;
            var a = points[i - 1];
            var b = points[i];
            var quantity = a.Quantity + (b.Quantity - a.Quantity) * (response - a.Response) / (b.Response - a.Response);
            return new DeltaValue(quantity * multiplier);
        }
    }
}
