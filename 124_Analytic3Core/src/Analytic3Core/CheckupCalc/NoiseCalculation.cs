/*
 * Computes per-channel baseline noise, zero level (gauge) and drift for a chromatogram and writes
 * the values and pass/fail flags onto each channel. Run fixes the time interval and processes
 * integrable, named channels in parallel; each channel's slice is copied, smoothed with a
 * three-point median, cut into overlapping windows whose noise is measured around a least-squares
 * trend, and reduced to one DataBundle. That bundle is the loudest window of the slice or, when
 * searching, the quietest candidate interval, optionally limited to ones with acceptable drift.
 * StoreChannelParams converts volts to amperes by detector type and checks the Tables limits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Analytic3Core.CheckupCalc.Helpers;
using Rennodex.Chromatogram.Model;

namespace Analytic3Core.CheckupCalc
{
    public class NoiseCalculation
    {
        public const int NOISE_WINDOW_WIDTH = 20;
        internal static void Run(ChromatogramWrapper chromatogram, NoiseSettings settings, Action checkCancel)
        {
            // The graphic interval overrides the stored one, using the graph's X range divided by
            // 60, so a range of 120 to 600 becomes 2 to 10.
            if (settings.UseGraphicInterval)
            {
                settings.BeginNoiseInterval = chromatogram.GraphMinX / 60;
                settings.EndNoiseInterval = chromatogram.GraphMaxX / 60;
            }

            // Each parallel call writes only to its own channel, and settings is read but not
            // written inside CalcChannel; checkCancel runs before each channel, so cancellation is
            // checked between channels, not within one.
            Parallel.ForEach(chromatogram.Channels.Where(channel => channel.IsIntegrable && !string.IsNullOrEmpty(channel.Name)), channel =>
                {
                    checkCancel();
                    CalcChannel(channel, settings);
                }
                );
        }

        /// <summary>
        /// Calculate Median of source array by window width = <paramref name="halfWidth"/>
        /// </summary>
        /// <param name="samples"></param>
        /// <param name="halfWidth"></param>
        public static void Median(IList<double> samples, int halfWidth)
        {
            // A zero or negative half-width and an empty list leave the data untouched; a list
            // shorter than 2 × halfWidth + 1 is also left as is, since the loop below does not
            // run.
            if (halfWidth <= 0 || samples.Count <= 0)
            {
                return;
            }

            var windowWidth = halfWidth*2 + 1;
            var swap = new double[windowWidth];
            // The window is shifted by one before each read, so it starts one sample ahead of the
            // data: the first read sees samples 0 .. windowWidth - 1. It holds the unfiltered
            // values, as each new sample is taken before its position is written.
            var win = new[] { 0.0 }.Concat(samples.Take(windowWidth - 1)).ToArray();
            // Only positions halfWidth through Count - halfWidth - 1 are rewritten; the first and
            // last halfWidth samples keep their raw values. With halfWidth 1, [1, 9, 2, 3] becomes
            // [1, 2, 3, 3]: position 1 takes median(1, 9, 2) = 2 and position 2 takes median(9, 2,
            // 3) = 3, still using the raw 9.
            for (var i = 0; i <= samples.Count - windowWidth; ++i)
            {
                Array.Copy(win, 1, win, 0, windowWidth - 1);
                win[windowWidth - 1] = samples[i + windowWidth - 1];
                Array.Copy(win, swap, windowWidth);
                Array.Sort(swap);
                samples[i + halfWidth] = swap[halfWidth];
            }
        }

        private static void CalcChannel(ChannelWrapperBase channel, NoiseSettings settings)
        {
            // Clear is called before any early return, so a channel with no usable data leaves
            // this method right after that reset.
            channel.Clear(typeof(NoiseClearableAttribute));
            channel.BeginNoiseInterval = settings.BeginNoiseInterval;
            channel.EndNoiseInterval = settings.EndNoiseInterval;
            // In search mode the whole record is taken and the interval is chosen later; otherwise
            // the configured times are mapped to sample indices, with negatives clamped to 0.
            var startInterval = settings.FindIntervalWithMinNoise ? 0 : channel.TimeToIndex(settings.BeginNoiseInterval, false);
            if (startInterval < 0)
            {
                startInterval = 0;
            }

            var endInterval = settings.FindIntervalWithMinNoise ? channel.Data.Count : channel.TimeToIndex(settings.EndNoiseInterval, false);
            if (endInterval < 0)
            {
                endInterval = 0;
            }

            // An end index of 0, including a clamped negative, is replaced by Count - 1; an end
            // past the data is limited to Count, the exclusive bound used by the copy below.
            if (endInterval == 0)
            {
                endInterval = channel.Data.Count - 1;
            }

            if (endInterval > channel.Data.Count)
            {
                endInterval = channel.Data.Count;
            }

            if (startInterval > endInterval)
            {
                return;
            }

            var array = new double[endInterval - startInterval];

            // An empty slice (start equal to end) stores no results on the channel, as does a
            // start past the end.
            if (!array.Any())
            {
                return;
            }

            Array.Copy(channel.Data.ToArray(), startInterval, array, 0, endInterval - startInterval);
            // Three-point median smoothing removes single-sample spikes before any noise is
            // measured.
            Median(array, 1);

            var detectorType = GetDetectorType(channel.Name);
            var dataBundle = new DataBundle();
            if (settings.FindIntervalWithMinNoise)
            {
                // The search runs only when the requested interval is shorter than the record;
                // otherwise the whole record is measured and the channel interval is reset to the
                // samples' start and end times.
                if (settings.IntervalLength < channel.IndexToTime(channel.Channel.Samples.Data.Count))
                {
                    FindMinNoiseOnInterval(ref dataBundle, channel, array, detectorType, settings);
                }
                else
                {
                    channel.BeginNoiseInterval = channel.Channel.Samples.StartTime;
                    channel.EndNoiseInterval = channel.Channel.Samples.EndTime;
                    CalcChannelNoise(ref dataBundle, channel, array, detectorType);
                }
            }
            else
            {
                CalcChannelNoise(ref dataBundle, channel, array, detectorType);
            }
             

            StoreChannelParams(channel, dataBundle, detectorType);
        }

        private static void StoreChannelParams(ChannelWrapperBase channel, DataBundle dataBundle, DetectorType detectorType)
        {
            channel.NoiseInVolts = dataBundle.Noise;
            // Channels of type None use a coefficient of 1 instead of a table lookup.
            var k = detectorType == DetectorType.None ? 1 : Tables.DetCoefs[detectorType];

            channel.GaugeInVolts = dataBundle.Gauge;
            channel.DriftInVolts = dataBundle.Drift;
            // Dtp and Dtx keep only volt values; every other type also gets ampere values. Ezd
            // multiplies by the coefficient, its noise also divided by the gauge, while the rest
            // divide by it: with k = 10, a noise of 0.5 V gives 0.05 A.
            switch (detectorType)
            {
                case DetectorType.Dtp:
                    break;
                case DetectorType.Dtx:
                    break;
                default:
                    var noiseInAmpers = detectorType == DetectorType.Ezd ? (dataBundle.Noise * k) / dataBundle.Gauge : (dataBundle.Noise / k);
                    channel.NoiseInAmpers = noiseInAmpers;

                    var gaugeInAmpers = detectorType == DetectorType.Ezd ? dataBundle.Gauge * k : dataBundle.Gauge / k;
                    channel.GaugeInAmpers = gaugeInAmpers;

                    // This reads DriftInVolts, so it relies on the assignment from the bundle
                    // above.
                    channel.DriftInAmpers = detectorType == DetectorType.Ezd ? channel.DriftInVolts * k : channel.DriftInVolts / k;
                    break;
            }

            // Dtp, Dtx and Pdd are judged in volts and the rest in amperes; Pdd still gets ampere
            // values from the default branch above, but these checks do not use them.
            switch (detectorType)
            {
                case DetectorType.Dtp:
                case DetectorType.Dtx:
                case DetectorType.Pdd:
                    channel.IsNoiseNormal = channel.NoiseInVolts < Tables.DetNoises[detectorType];
                    break;
                default:
                    channel.IsNoiseNormal = channel.NoiseInAmpers < Tables.DetNoises[detectorType];
                    break;
            }

            switch (detectorType)
            {
                case DetectorType.Dtp:
                case DetectorType.Dtx:
                case DetectorType.Pdd:
                    channel.IsDriftNormal = channel.DriftInVolts < Tables.DetDrifts[detectorType];
                    break;
                default:
                    channel.IsDriftNormal = channel.DriftInAmpers < Tables.DetDrifts[detectorType];
                    break;
            }
        }

        private static void CalcChannelNoise(ref DataBundle dataBundle, ChannelWrapperBase channel, double[] data, DetectorType detectorType)
        {
            CalcNoiseOnInterval(ref dataBundle, data, channel, detectorType);
            CalcChannelDrift(ref dataBundle, channel, data);
        }

        /// <summary>
        /// Производит расчет шума Лтр по окну данных.
        /// <param name="windowData">Данные в окне.</param>
        /// <param name="detectorType">Тип детектора.</param>
        /// </summary>
        internal static DataBundle CalcWindowNoise(IList<double> windowData, DetectorType detectorType)
        {
            double min;
            double max;

            // The gauge is the midpoint of the raw window and the noise its full range, both
            // divided by 1000; the trend is removed afterwards for a second range.
            DoubleIEnumerableExtension.MinMax(windowData, out min, out max);

            var gauge = CalcGauge(min, max);
            var noise = CalcNoise(min, max);

            double k;
            double b;

            CalcLinear(windowData, out k, out b);

            // The fitted line is subtracted in place, so the caller's buffer holds residuals
            // afterwards; GetNoises refills it before each window.
            for (var i = 0; i < windowData.Count; i++)
            {
                windowData[i] -= k * i + b;
            }

            DoubleIEnumerableExtension.MinMax(windowData, out min, out max);

            // The detrended range replaces the raw one only when it is smaller. For [0, 2, 4, 6]
            // the raw range gives 0.006 and the gauge 0.003, the fit is y = 2x with all residuals
            // 0, so Noise is 0.
            var volna = CalcNoise(min, max);

            switch (detectorType)
            {
                case DetectorType.Dtp:
                case DetectorType.Dtx:
                case DetectorType.Pdd:
                    // For these detectors only the detrended value is divided by the table
                    // coefficient before it is compared with the raw range.
                    volna /= Tables.DetCoefs[detectorType];
                    break;
            }

            return new DataBundle
                       {
                           Noise = volna < noise ? volna : noise,
                           Gauge = gauge
                       };
        }

        /// <summary>
        /// Расчитывает шум на заданном интервале.
        /// </summary>
        /// <param name="dataBundle">Класс - связка данных.</param>
        /// <param name="intervaldata">Интервал данных.</param>
        /// <param name="channel">Канал.</param>
        /// <param name="detectorType">Тип детектора.</param>
        public static void CalcNoiseOnInterval(ref DataBundle dataBundle, double[] intervaldata, ChannelWrapperBase channel, DetectorType detectorType)
        {
            var noises = GetNoises(intervaldata, channel, detectorType);

            // With no windows the incoming bundle is left as it was.
            if (noises.Any() == false)
            {
                return;
            }

            // The loudest window stands for the whole interval, so the reported noise is the worst
            // case inside it; on equal noise the later window is kept.
            var maxNoiseData = noises.Aggregate((maxBundle, currentBundle) => maxBundle.Noise > currentBundle.Noise ? maxBundle : currentBundle);
            
            dataBundle = maxNoiseData;
        }

        private static List<DataBundle> GetNoises(double[] intervaldata, ChannelWrapperBase channel, DetectorType detectorType)
        {
            // Windows span the sample count for 10/30 = 1/3 time unit and advance by the count for
            // 2/120 = 1/60; data shorter than one window is measured as a single window of its
            // full length.
            var width = channel.TimeToIndex(10.0 / 30.0, true);
            var noises = new List<DataBundle>();
            if (intervaldata.Length < width)
            {
                width = intervaldata.Length;
            }

            // One buffer is reused for all windows; CalcWindowNoise returns a new bundle each
            // time, so no result keeps a reference to it.
            var data = new double[width];
            var step = channel.TimeToIndex(2.0 / 120.0, true);
            for (var i = 0; i <= intervaldata.Length - width; i += step)
            {
                Array.Copy(intervaldata, i, data, 0, width);
                noises.Add(CalcWindowNoise(data, detectorType));
            }

            return noises;
        }

        /// <summary>
        /// Подсчет шума.
        /// </summary>
        /// <param name="minN">Минимальное значение сигнала.</param>
        /// <param name="maxN">Максимальное значение сигнала.</param>
        /// <returns></returns>
        static double CalcNoise(double minN, double maxN)
        {
            // Range of the signal divided by 1000; min 100 and max 600 give 0.5.
            return (maxN - minN) / 1000;
        }

        /// <summary>
        /// Подсчет величины нуля.
        /// </summary>
        /// <param name="minG">Минимальное значение сигнала.</param>
        /// <param name="maxG">Максимальное значение сигнала.</param>
        /// <returns></returns>
        static double CalcGauge(double minG, double maxG)
        {
            // Midpoint divided by 1000; min 100 and max 600 give 0.35.
            return (maxG + minG) / 2 / 1000;
        }

        /// <summary>
        /// Расчитывает линию тренда по значениям.
        /// </summary>
        /// <param name="y">Ряд данных.</param>
        /// <param name="k">Угловой коэффициент.</param>
        /// <param name="b">Смещение.</param>
        static void CalcLinear(IList<double> y, out double k, out double b)
        {
            // Ordinary least squares over x = 0 .. n-1: for y = [1, 3, 5], n = 3, Σx = 3, Σx² = 5,
            // Σy = 9, Σxy = 13, so k = (39 - 27) / (15 - 9) = 2 and b = (45 - 39) / 6 = 1.
            var new_y = y.Count;
            double mamx, sysy = 0, sysx = 0, sysxx = 0, summa = 0;

            var flatline = true;
            for (var i = 0; i < new_y; i++)
            {
                mamx = y[i];
                flatline &= Equals(mamx, y[0]);
                sysy += i * mamx;
                sysx += i;
                summa += mamx;
                sysxx += i * i;
            }

            // A constant series is given slope 0. For a single sample the shared denominator is 0,
            // so b comes out as NaN.
            k = flatline ? 0.0 : (new_y * sysy - sysx * summa) / (new_y * sysxx - sysx * sysx);
            b = (summa * sysxx - sysx * sysy) / (new_y * sysxx - sysx * sysx);
        }

        /// <summary>
        /// Расчитыввает дрейф нуля.
        /// </summary>
        /// <param name="dataBundle">Класс - связка данных.</param>
        /// <param name="channel">Канал.</param>
        /// <param name="data">Данные канала.</param>
        private static void CalcChannelDrift(ref DataBundle dataBundle, ChannelWrapperBase channel, ICollection<double> data)
        {
            var detectorType = GetDetectorType(channel.Name);

            // Half the noise is taken off each extreme so that noise alone does not count as
            // drift; for Dtp and Dtx this half-noise is multiplied by 1000 before it is applied.
            var pp = dataBundle.Noise / 2;
            if (detectorType == DetectorType.Dtp || detectorType == DetectorType.Dtx)
            {
                pp *= 1000;
            }

            var min = data.Min() / 1000 + pp;
            var max = data.Max() / 1000 - pp;
            var bb = channel.IndexToTime(data.Count);
            // Drift is the corrected range per sample times Frequency × 3600; a range of 2 over
            // 3600 samples at Frequency 10 gives 20. A zero duration gives 0.
            var drift = Math.Abs(bb) < Double.Epsilon ? 0.0 : Math.Abs((max - min) / data.Count * channel.Frequency * 3600);
            if (detectorType == DetectorType.Dtp || detectorType == DetectorType.Dtx)
            {
                drift /= 1000;
            }

            dataBundle.Drift = drift;
            // The limit is looked up for the type derived from the channel name, not for a
            // detector type passed by the caller.
            dataBundle.IsDriftInNorm = drift < Tables.DetDrifts[detectorType];
            if (dataBundle.IsDriftInNorm)
            {
                dataBundle.IsDriftInNorm = true;
            }
        }

        /// <summary>
        /// Получает тип детектора из его имени.
        /// </summary>
        /// <param name="detectorName"></param>
        internal static DetectorType GetDetectorType(string detectorName)
        {
            if (string.IsNullOrEmpty(detectorName))
            {
                return DetectorType.None;
            }

            // Returns the first enum value whose converter text is a prefix of the channel name,
            // so enum order decides between names that are prefixes of each other; with no match
            // the enum's default (zero) value is returned.
            return Enum.GetValues(typeof(DetectorType))
                .Cast<DetectorType>()
                .Select(det => new { det, detName = TypeDescriptor.GetConverter(det).ConvertToString(det) })
                .Where(a => a.detName != null && detectorName.StartsWith(a.detName))
                .Select(a => a.det).FirstOrDefault();
        }

        /// <summary>
        /// Поиск интервала с минимальным шумом.
        /// </summary>
        /// <param name="dataBundle">Класс - связка данных.</param>
        /// <param name="channel">Канал.</param>
        /// <param name="data">Данные канала.</param>
        /// <param name="detectorType">Тип детектора.</param>
        /// <param name="settings"></param>
        private static void FindMinNoiseOnInterval(ref DataBundle dataBundle, ChannelWrapperBase channel, double[] data, DetectorType detectorType, NoiseSettings settings)
        {
            if (dataBundle == null)
            {
                throw new ArgumentNullException("dataBundle");
            }

            var noises = GetNoises(data, channel, detectorType);

            // IntervalLength × 60 consecutive windows form one candidate, capped at the window
            // count; since windows start 1/60 time unit apart, window i begins i/60 after the
            // channel start, as used below.
            var intervalLen = Math.Min((int)(settings.IntervalLength * 60.0), noises.Count);
            var eachotherList = new List<DataBundle>();
            for (var i = 0; i <= noises.Count - intervalLen; i++)
            {
                var arraydata = new DataBundle[intervalLen];
                noises.CopyTo(i, arraydata, 0, intervalLen);
                // Each candidate is represented by its loudest window. That bundle is the same
                // object stored in noises, so when it is loudest in several overlapping runs,
                // later runs overwrite its interval and drift and the list holds it more than
                // once.
                var eachother = arraydata.OrderBy(db => db.Noise).Last();
                eachother.BeginInterval = (double)i / 60 + channel.StartTime;
                eachother.EndInterval = (double)(i + intervalLen) / 60 + channel.StartTime;

                // Drift is measured on the smoothed data from the candidate's start index, over as
                // many samples as the candidate's duration maps to.
                var indexofchannel = channel.TimeToIndex((double)intervalLen / 60 + channel.StartTime, false);
                var ap = new double[indexofchannel - 0];
                Array.Copy(data, channel.TimeToIndex(eachother.BeginInterval, false), ap, 0, indexofchannel);

                CalcChannelDrift(ref eachother, channel, ap);

                eachotherList.Add(eachother);
            }

            // Only candidates with a positive drift under the limit qualify for the
            // drift-restricted choice.
            var eachotherWithNormalDrift = eachotherList.Where(db => db.IsDriftInNorm && db.Drift > 0).ToList();

            // If that option is off or no candidate qualifies, the quietest candidate overall is
            // taken; on equal noise the earlier one wins.
            dataBundle = settings.FindWithSatisfactoryDrift && eachotherWithNormalDrift.Any()
                             ? eachotherWithNormalDrift.Aggregate((minBundle, currentBundle) => minBundle.Noise > currentBundle.Noise ? currentBundle : minBundle)
                             : eachotherList.Aggregate((minBundle, currentBundle) => minBundle.Noise > currentBundle.Noise ? currentBundle : minBundle);

            // The chosen interval is written back to the channel, replacing the one set from
            // settings in CalcChannel.
            channel.BeginNoiseInterval = dataBundle.BeginInterval;
            channel.EndNoiseInterval = dataBundle.EndInterval;
        }
    }
}
