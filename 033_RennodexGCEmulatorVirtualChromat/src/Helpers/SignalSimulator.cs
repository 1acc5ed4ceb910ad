/*
 * Builds one channel's sampled signal entirely in the constructor. Each preset peak gets a little
 * random noise on its height, retention and widths, and is scaled by the static Volume. A baseline
 * is clamp-interpolated from the channel's points. Each sample is then the sum of all peaks, the
 * baseline and fresh noise at that sample's time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    public class SignalSimulator : IEnumerable<double>, ISignalSimulator
    {
        /// <summary>
        /// This is shared by all instances and read only during construction. Heights scale
        /// linearly with it, widths by its square root.
        /// </summary>
        public static double Volume { get; set; } = 1;

        private readonly double[] _channelBuffer;
        public double[] Buffer => _channelBuffer;

        internal SignalSimulator(double frequency, double analysisTime, PresetChannel channel)
        {
            // The same generator perturbs the peak heights and adds the per-sample noise.
            var noise = new GaussNoise(channel.Noise);
            var noiseRetention = new GaussNoise(0.001);
            var noiseWidth = new GaussNoise(0.001);

            var peaks = new List<GaussPeak>();
            foreach (var peak in channel.Peaks) {
                peaks.Add(new GaussPeak {
                    Height = (peak.Height + noise.NextValue()) * Volume,
                    Retention = peak.Retention + noiseRetention.NextValue(),
                    WidthLeft = (peak.WidthLeft + noiseWidth.NextValue()) * Math.Sqrt(Volume),
                    WidthRight = peak.WidthRight.HasValue ? (peak.WidthRight + noiseWidth.NextValue()) * Math.Sqrt(Volume) : null
                });
            }

            // With no baseline points, a flat zero baseline is written back into the channel
            // object itself.
            if (channel.BaseLinePoints == null || channel.BaseLinePoints.Count == 0) {
                channel.BaseLinePoints = new List<BaseLinePoint> {
                    new BaseLinePoint { X = 0, Y = 0 },
                    new BaseLinePoint { X = double.MaxValue, Y = 0 }
                };
            }

            var baseLine = new LinearChange(channel.BaseLinePoints.Select(p => new KeyValuePair<double, double>(p.X, p.Y)), Extrapolation.Const);
            // The length is truncated. For example, analysisTime 10 at frequency 5 gives 3000
            // samples, and IndexToTime maps these to times from 0 up to just under 10.
            _channelBuffer = new double[(int)(analysisTime * 60 * frequency)];

            for (var i = 0; i < _channelBuffer.Length; i++) {
                var time = IndexToTime(i, frequency);
                _channelBuffer[i] = peaks.Sum(peak => peak.GetValue(time)) +
                                    (baseLine.Any() ? baseLine.Time2Value(time) : 0) +
                                    noise.NextValue();
            }
        }

        public double IndexToTime(int index, double frequency)
        {
            // A frequency of zero or less maps every index to time 0.
            if (frequency <= 0)
                return 0;

            return index / frequency / 60;
        }

        public IEnumerator<double> GetEnumerator() => _channelBuffer.OfType<double>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class TimeResponse
    {
        public double Time { get; set; }
        public double Response { get; set; }
    }
}
