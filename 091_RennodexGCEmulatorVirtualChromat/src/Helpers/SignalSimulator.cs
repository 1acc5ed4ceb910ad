/*
 * Generates a synthetic signal once, at construction, into a buffer that callers read through
 * Buffer or by enumeration. The constructor jitters each preset peak's height, retention and
 * width. Then, for every sample, it sums the peaks at that sample's time, a constant baseline at
 * YZero, and fresh noise. ISignalSimulator lets this class and SawSignalSimulator be used in the
 * same way.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    public interface ISignalSimulator
    {
        double[] Buffer { get; }
    }

    public class SignalSimulator : IEnumerable<double>, ISignalSimulator
    {
        /// <summary>
        /// Static, so it scales every simulator built afterwards: heights multiply by Volume and
        /// widths by its square root.
        /// </summary>
        public static double Volume { get; set; } = 1;

        private readonly double[] _channelBuffer;

        internal SignalSimulator(double frequency, double analysisTime, PresetChannel channel)
        {

            // One noise source supplies both the peak height jitter and the per-sample noise, each
            // within ±channel.Noise.
            var noise = new GaussNoise(channel.Noise);
            var retNoise = new GaussNoise(0.001);
            var widthNoise = new GaussNoise(0.001);

            var peaks = new List<GaussPeak>();

            foreach (var peak in channel.Peaks)
            {
                peaks.Add(
                    new GaussPeak
                    {
                        Height = (peak.Height + noise.NextValue()) * Volume,
                        Retention = peak.Retention + retNoise.NextValue(),
                        Width = (peak.Width + widthNoise.NextValue()) * System.Math.Sqrt(Volume)
                    }
                    );
            }

            var exp = analysisTime * 60 * frequency;

            // Two points with equal values and Const extrapolation, so the baseline is YZero at
            // every time.
            var line = new LinearChange(
                new[]
                    {
                        new KeyValuePair<double, double>(0, channel.YZero),
                        new KeyValuePair<double, double>(exp, channel.YZero)
                    }, Extrapolation.Const);

            _channelBuffer = new double[(int)(analysisTime * 60 * frequency)];

            for (int index = 0; index < _channelBuffer.Length; index++)
            {
                // Sample time is index / frequency / 60, so index 300 at frequency 10 gives 0.5.
                var time = IndexToTime(index, frequency);

                _channelBuffer[index] = peaks.Sum(peak => peak.GetValue(time)) +
                                        (line.Any() ? line.Time2Value(time) : 0) +
                                        noise.NextValue();
            }
        }

        public double[] Buffer => _channelBuffer;

        public double IndexToTime(int index, double frequency)
        {
            // A non-positive frequency maps every index to time 0.
            return frequency <= 0 ? 0 : index/frequency/60;
        }

        public IEnumerator<double> GetEnumerator()
        {
            return _channelBuffer.OfType<double>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
