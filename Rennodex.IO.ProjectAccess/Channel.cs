using System;
using System.Collections.Generic;

namespace Rennodex.IO.ProjectAccess
{
    /// <summary>
    /// One detector signal of an injection: samples at Frequency (Hz) from time 0, and its peaks.
    /// </summary>
    public class Channel : List<double>
    {
        public string Name { get; set; }
        public string SensorId { get; set; }
        public double Frequency { get; set; }
        public List<Peak> Peaks { get; private set; }

        public Channel()
        {
            Peaks = new List<Peak>();
        }

        /// <summary>
        /// Time of sample i, minutes.
        /// </summary>
        public double X(int i)
        {
            return i / Frequency / 60;
        }

        /// <summary>
        /// Signal of sample i.
        /// </summary>
        public double Y(int i)
        {
            return this[i];
        }

        /// <summary>
        /// Sample index of a time in minutes.
        /// </summary>
        public int TimeToIndex(double time)
        {
            return (int)Math.Round(time * 60 * Frequency, MidpointRounding.AwayFromZero);
        }
    }

    /// <summary>
    /// A peak of a channel: its bounds and top (minutes), height and baseline signal at the bounds.
    /// </summary>
    public class Peak
    {
        public string ComponentName { get; set; }
        public double BeginTime { get; set; }
        public double TopTime { get; set; }
        public double EndTime { get; set; }
        public double Height { get; set; }
        public double BeginResponse { get; set; }
        public double EndResponse { get; set; }
    }
}
