using System;
using System.Collections.Generic;

namespace Rennodex.Chromatogram.Model
{
    /// <summary>The signal of one detector with the peaks found on it.</summary>
    [Serializable]
    public class Channel
    {
        /// <summary>Detector name.</summary>
        public string Name { get; set; }
        public string ResponseUnit { get; set; }
        /// <summary>Peaks are searched on this channel.</summary>
        public bool IsIntegrable { get; set; } = true;
        /// <summary>The channel is always recorded (not a derived one).</summary>
        public bool IsPermanent { get; set; }
        public Samples Samples { get; set; } = new Samples();
        public Peaks Peaks { get; set; } = new Peaks();
        public Extras Extras { get; set; } = new Extras();
        public Markers Markers { get; set; } = new Markers();
    }

    [Serializable]
    public class Channels : List<Channel>
    {
    }

    [Serializable]
    public class Doubles : List<double>
    {
    }

    /// <summary>Baseline noise and drift of a signal over StartTime..EndTime.</summary>
    [Serializable]
    public class SamplesCalculation
    {
        public double DriftAmperage { get; set; }
        public double DriftVoltage { get; set; }
        public double NoiseAmperage { get; set; }
        public double NoiseVoltage { get; set; }
        public double StartTime { get; set; }
        public double EndTime { get; set; }
    }

    /// <summary>Detector signal sampled at Frequency (Hz) from StartTime (min).</summary>
    [Serializable]
    public class Samples
    {
        public SamplesCalculation Calculation { get; set; } = new SamplesCalculation();
        public double StartTime { get; set; }
        public double Frequency { get; set; } = 1;
        public IList<double> Data { get; set; } = new Doubles();

        public double EndTime
        {
            get { return IndexToTime(Data.Count - 1, false); }
        }

        /// <summary>Time (min) of the sample at index; a time span from the start when ignoreStartTime.</summary>
        public double IndexToTime(int index, bool ignoreStartTime)
        {
            return (ignoreStartTime ? 0 : StartTime) + index / (Frequency * 60);
        }

        /// <summary>Index of the sample nearest to time (min); time is a span from the start when ignoreStartTime.</summary>
        public int TimeToIndex(double time, bool ignoreStartTime)
        {
            return (int)Math.Round((time - (ignoreStartTime ? 0 : StartTime)) * Frequency * 60);
        }
    }
}
