using System;
using System.Collections.Generic;

namespace Rennodex.Chromatogram.Model
{
    [Serializable]
    public class PercentValue
    {
        public double Percent { get; set; }
        public double Value { get; set; }
    }

    /// <summary>A point of the signal: time (min) and response.</summary>
    [Serializable]
    public class TimeResponse
    {
        public double Time { get; set; }
        public double Response { get; set; }
    }

    /// <summary>Start, apex and end of a peak.</summary>
    [Serializable]
    public class PeakPoints
    {
        public TimeResponse Begin { get; set; } = new TimeResponse();
        public TimeResponse Top { get; set; } = new TimeResponse();
        public TimeResponse End { get; set; } = new TimeResponse();
    }

    [Serializable]
    public class PeakRetention
    {
        public double BeginTime { get; set; }
        public double EndTime { get; set; }
        public PercentValue Index { get; set; } = new PercentValue();
        public PercentValue Time { get; set; } = new PercentValue();
    }

    /// <summary>Values computed for a peak by integration and quantitation.</summary>
    [Serializable]
    public class PeakCalculation
    {
        public double Accuracy { get; set; }
        public double AccuracyPercent { get; set; }
        public double Area { get; set; }
        public double AreaPercent { get; set; }
        public double Asymmetry { get; set; }
        /// <summary>Concentration found by quantitation.</summary>
        public DeltaValue Concentration { get; set; } = new DeltaValue();
        public double Height { get; set; }
        public double HeightPercent { get; set; }
        public double Index { get; set; }
        public double Plates { get; set; }
        public double PlatesPerMeter { get; set; }
        public double Resolution { get; set; }
        public double Time { get; set; }
        public DeltaValue Volume { get; set; } = new DeltaValue();
        public double Width { get; set; }
    }

    /// <summary>Calculation averaged over repeated runs.</summary>
    [Serializable]
    public class PeakCalculation2 : PeakCalculation
    {
        public double Amplitude { get; set; }
        public double AmplitudePercent { get; set; }
        public int Count { get; set; }
    }

    /// <summary>Concentration of the component in the standard (calibration), with its limits.</summary>
    [Serializable]
    public class PeakConcentration : DeltaValue
    {
        public PeakConcentration()
        {
        }

        public PeakConcentration(double value, double delta = 0) : base(value, delta)
        {
        }

        public double MinLimit { get; set; }
        public double MaxLimit { get; set; }
        public double Multiplier { get; set; } = 1;
        public string Unit { get; set; }
    }

    /// <summary>A detected peak with its identification and quantitation.</summary>
    [Serializable]
    public class Peak
    {
        public string Name { get; set; }
        public string Group { get; set; }
        /// <summary>Name of the peak this one is quantified against.</summary>
        public string Standard { get; set; }
        public PeakIdentification Identification { get; set; }
        public PeakResponse Response { get; set; }
        /// <summary>The peak is kept by every reprocessing (set by hand).</summary>
        public bool IsPermanent { get; set; }
        public PeakConcentration Concentration { get; set; } = new PeakConcentration();
        public PeakRetention Retention { get; set; } = new PeakRetention();
        public PeakCalculation Calculation { get; set; } = new PeakCalculation();
        public PeakCalculation2 Calculation2 { get; set; } = new PeakCalculation2();
        public CalibrationFunction CalibrationFunc { get; set; }
        public PeakPoints Points { get; set; }
        public Extras Extras { get; set; } = new Extras();
    }

    public static class PeakExtension
    {
        /// <summary>The peak's response of the given kind: its area, otherwise its height.</summary>
        public static double Response(Peak peak, PeakResponse response)
        {
            return response == PeakResponse.Area ? peak.Calculation.Area : peak.Calculation.Height;
        }
    }

    [Serializable]
    public class Peaks : List<Peak>
    {
    }
}
