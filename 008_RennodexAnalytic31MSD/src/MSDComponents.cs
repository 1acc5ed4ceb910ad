/*
 * Finds "support" peaks for a main peak by building extra channels at other masses around the main
 * peak's retention time. The public entry points take masses from the project's China rules or
 * from the peak's MSD identifications, then pass them to the array-based GetSupportPeaks. That
 * method builds one channel per mass with MSDChannelBuilder over a time window, then runs
 * FindSupportPeak on each channel. Support peaks the user has saved are stored as a versioned byte
 * blob on the main peak, and when present they take precedence over automatic detection. PreRun
 * re-detects the peak on custom peak-find channels before a run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Rennodex.A4MSD.ChannelBuilder;
using Rennodex.A4MSD.ChannelBuilder.BuilderClasses;
using Rennodex.A4MSD.ChannelBuilder.RuleDefs;
using Rennodex.A4MSD.Data;
using Rennodex.A4MSD.Data.Internal;
using Rennodex.A4MSD.Data.StoreUtils;
using Rennodex.A4MSD.Model.Classes.Modes;
using Rennodex.A4MSD.SearchResult.Settings;
using Rennodex.A4MSD.SearchResult.Utils;
using Rennodex.Analytic31.CommonClasses;
using Rennodex.Chromatogram.Model;
using Point = Rennodex.A4MSD.SearchResult.Utils.Point;

namespace Rennodex.Analytic31.MSD
{
    public static class MSDComponents
    {
        #region Methods
        #region Common methods
        /// <summary>
        /// Format version written first in every saved blob; LoadFromByteArray rejects blobs whose
        /// version is higher than this.
        /// </summary>
        private const int MSDMassPeakVersion = 1;

        /// <summary>
        /// Untyped adapter for callers holding msData and settings as object; a failed cast or a
        /// null yields an empty array rather than an exception.
        /// </summary>
        public static SupportPeakInfo[] GetSupportPeaks(Peak peak, object msData, object projectSettings)
        {
            var data = msData as IMSData;
            var settings = projectSettings as ProjectSettings;

            if (peak == null || data == null || settings == null)
                return new SupportPeakInfo[0];
            if (peak.MsdIdentifications.Count == 0)
                return new SupportPeakInfo[0];
            // The first identification is skipped, so it is treated as the main mass; only
            // positive masses become support masses. Null peaks are dropped before wrapping.
            return GetSupportPeaks(peak, data, peak.MsdIdentifications.Skip(1).Where(mId => mId.Mass > 0).Select(a => a.Mass).ToArray(),
                                   settings.OnlinePeakFindSettings)
                .Where(d => d != null)
                .Select(b => new SupportPeakInfo(b))
                .ToArray();
        }

        /// <summary>
        /// Works only for permanent peaks in TSIM mode, and only when a China rule's component name
        /// matches the peak name exactly; every other case returns an empty array.
        /// </summary>
        public static Peak[] GetSupportPeaks(Peak peak, IMSData msData, RulesDefinition rulesDefinition, OnlinePeakFindSettings onlinePeakFindSettings)
        {
            var empty = new Peak[0];
            if (peak == null || msData == null || msData.Settings.ModeType != ControlMode.Tsim || !peak.IsPermanent || onlinePeakFindSettings == null)
                return empty;
            if (rulesDefinition == null)
                return empty;
            var chinaRules = rulesDefinition.ChinaRules;
            if (chinaRules == null)
                return empty;

            ChinaRuleDef chinaRule = chinaRules.FirstOrDefault(a => a.Component.Name == peak.Name);
            if (chinaRule == null)
                return empty;

            // The rule's own main mass is removed so that it is not searched again as its own
            // support.
            double[] masses = chinaRule.Component.SupportMass.Where(a => a != chinaRule.Component.Mass).ToArray();
            return GetSupportPeaks(peak, msData, masses, onlinePeakFindSettings);
        }

        /// <summary>
        /// Needs a retention time or peak points; the window is a percentage of the retention time,
        /// so a zero percent gives a zero-width window.
        /// </summary>
        public static Peak[] GetSupportPeaks(Peak peak, IMSData msData, double[] masses, OnlinePeakFindSettings onlinePeakFindSettings)
        {
            if (!(masses.Any()))
                return new Peak[0];
            if (peak.Retention.Time.Value == null && peak.Points == null)
                return new Peak[0];
            // Example: retTime 10 and Percent 4 give a window of 0.4, so scans run from 588 to 612
            // after the ×60 conversion below.
            double retTime = peak.Retention.Time.Value ?? peak.Points.Top.Time;
            double window = peak.Retention.Time.Percent*retTime/100;

            var rules = new List<ChinaRule>();
            foreach (double mass in masses)
            {
                // Each synthetic rule tracks one mass across the whole window; the Tik/Tic choice
                // comes from the data's TSIM settings, so all masses share the same mode.
                var lmode = msData.Settings.TSimChinaMode.UseTik ? TsimModeType.Tik : TsimModeType.Tic;
                rules.Add(new ChinaRule(
                              new ChinaComponent(mass)
                              {
                                  Name = "Fake",
                                  RetentionTime = retTime,
                                  WindowWidth = window,
                                  SupportMass = new double[0],
                              }, mass, (short) lmode));
            }
            var builder = new MSDChannelBuilder();
            builder.Init(rules.ToArray());

            var leftTime = (retTime - window/2)*60;
            var rightTime = (retTime + window/2)*60;
            builder.ProcessAll(msData.EnumerateScansByTime((float) leftTime, (float) rightTime));
            // GetChannels(true) output is converted to Chromatogram channels; the loop below reads
            // each channel's mass back from the Tag of its first peak.
            Channel[] channels = builder.GetChannels(true).Select(MsdWork.ToChannel).ToArray();

            var peakList = new List<Peak>();
            foreach (Channel channel in channels)
            {
                // The cast requires that Tag holds a boxed double and that every channel has at
                // least one peak.
                var mass = (double) channel.Peaks[0].Tag;
                Samples samples = channel.Samples;
                // The sample index is mapped to time by the channel's own Samples, so peak times
                // share units with retTime.
                Peak foundPeak = FindSupportPeak(peak, mass, retTime, samples.Data, i => samples.IndexToTime(i, false), samples.Frequency, onlinePeakFindSettings);
                if (foundPeak != null)
                    peakList.Add(foundPeak);
            }
            return peakList.ToArray();
        }

        /// <summary>
        /// Builds one channel per positive identification mass after the first, named by the mass
        /// in invariant culture, for display next to an MSD channel. A non-MSD owner or null data
        /// gives an empty array.
        /// </summary>
        public static Channel[] GetAddChannels(Peak peak, IMSData msData)
        {
            Channel channelOwner = peak.FindOwner<Channel>();
            if (channelOwner != null && channelOwner.IsMsdChannel() && msData != null)
            {
                var builder = new MSDChannelBuilder();
                var rules = new List<BuilderRule>();
                TsimModeType modeType = msData.Settings.TSimChinaMode.UseTik ? TsimModeType.Tik : TsimModeType.Tic;
                double retTime = peak.Retention.Time.Value ?? Double.NaN;
                double window = peak.Retention.Time.Percent*retTime/100;
                // Rules are added only when a retention time is known.
                if (!Double.IsNaN(retTime))
                {
                    foreach (MsdIdentification sp in peak.MsdIdentifications.Skip(1).Where(a => a.Mass > 0))
                    {
                        double mass = sp.Mass;
                        var name = string.Format(CultureInfo.InvariantCulture, "{0}", mass);
                        rules.Add(new ChinaRule(
                                      new ChinaComponent(mass)
                                      {
                                          Name = name,
                                          SupportMass = new double[0],
                                          RetentionTime = retTime,
                                          WindowWidth = window
                                      }, mass, (short) modeType));
                    }
                }
                builder.Init(rules.ToArray());
                var leftTime = (retTime - window/2)*60;
                var rightTime = (retTime + window/2)*60;
                builder.ProcessAll(msData.EnumerateScansByTime((float) leftTime, (float) rightTime));
                return builder.GetChannels(true).Select(MsdWork.ToChannel).ToArray();
            }
            return new Channel[0];
        }

        /// <summary>
        /// A support peak saved by the user for this mass wins; automatic detection runs only when
        /// none is stored.
        /// </summary>
        public static Peak FindSupportPeak(Peak component, double mass, double time, IList<double> y, Func<int, double> indexToTime, double freq,
                                           OnlinePeakFindSettings settings)
        {
            return GetUserSupportPeak(component, mass) ?? FindSupportPeak(mass, time, y, indexToTime, freq, settings);
        }

        public static Peak FindSupportPeak(double mass, double time, IList<double> y, Func<int, double> indexToTime, double freq,
                                           OnlinePeakFindSettings settings)
        {
            // UseFastMethod selects the MSD integration routine with FindPeakParams; otherwise the
            // classic Integration pipeline with ClassicSettings is used.
            Peak peak = (settings.UseFastMethod)
                            ? FindSupportPeak(y, indexToTime, freq, time, settings.FindPeakParams)
                            : FindSupportPeak(y, indexToTime, freq, time, settings.ClassicSettings);
            // The mass is stored in Tag, which ToMSDMassPeak and GetSupportPeaks later read back.
            if (peak != null)
                peak.Tag = mass;
            return peak;
        }

        /// <summary>
        /// Recomputes peak parameters from the owning channel's samples; a peak with no Channel
        /// owner is left unchanged.
        /// </summary>
        public static void RecalcArea(Peak peak)
        {
            Channel channelOwner = peak.FindOwner<Channel>();
            if (channelOwner != null)
            {
                Integration.CalcPeaksParams(new[] {peak}, channelOwner.Samples, -1, -1);
            }
        }

        /// <summary>
        /// Areas are recomputed first, so the stored areas match the current points. An empty array
        /// stores null, which clears any saved support peaks.
        /// </summary>
        public static void SaveUserSupportPeaks(Peak storage, Peak mainPeakPoints, Peak[] peaks)
        {
            RecalcArea(mainPeakPoints);
            foreach (Peak peak in peaks)
            {
                RecalcArea(peak);
            }
            storage.SetUserSupportPeaks(peaks.Any() ? SaveToByteArray(peaks.Select(ToMSDMassPeak).ToArray()) : null);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Decodes the blob kept on the peak; a missing or unreadable blob yields an empty array.
        /// </summary>
        private static MSDMassPeak[] GetUserSupportPeaks(Peak peak)
        {
            return LoadFromByteArray(peak.GetUserSupportPeaks());
        }

        private static Peak GetUserSupportPeak(Peak peak, double mass)
        {
            MSDMassPeak[] peaks = GetUserSupportPeaks(peak);
            // Masses are matched with a 1e-06 tolerance. The restored peak is flagged as edited so
            // that it is treated as user-set.
            Peak p = ToPeak(peaks.FirstOrDefault(a => Utils.IsSame(a.Mass, mass, 1e-06)));
            if (p != null) p.IsPointsEdited = true;
            return p;
        }

        private static Peak FindSupportPeak(IList<double> y, Func<int, double> indexToTime, double freq, double time, FindPeakParams param)
        {
            // FindPeaks receives freq×60 while CalcArea receives freq; of the peaks found, only
            // the one whose top is nearest the expected time is kept and integrated.
            MSDMassPeak peak = FindMin(MSDIntegrationUtils.FindPeaks(y, indexToTime, freq*60, param), time);
            if (peak == null)
                return null;
            MSDIntegrationUtils.CalcArea(peak, y, indexToTime, freq);
            return ToPeak(peak);
        }

        /// <summary>
        /// Wraps the raw series for the classic Integration API; the start time is the time of
        /// index 0.
        /// </summary>
        private static Samples ToSamples(IList<double> y, Func<int, double> indexToTime, double freq)
        {
            return new Samples
                   {
                       StartTime = indexToTime(0),
                       Frequency = freq,
                       Data = y
                   };
        }

        private static Peak FindSupportPeak(IList<double> y, Func<int, double> indexToTime, double freq, double time, IntegrationSettings settings)
        {
            Samples samples = ToSamples(y, indexToTime, freq);
            // The cancel callbacks always return false, so threshold calculation and detection
            // always run to completion.
            double threshold = Integration.CalcThreshold(samples, settings, () => false);
            Peaks peaks = Integration.DetectPeaks(samples, settings, threshold, () => false);
            Integration.FinishPeaks(peaks, samples);
            return FindMin(peaks, time);
        }

        /// <summary>
        /// Picks the peak whose top is closest to time; ties keep the earlier peak because the
        /// comparison is strict, and an empty input returns null. Every peak must have Points.Top.
        /// </summary>
        private static Peak FindMin(IEnumerable<Peak> peaks, double time)
        {
            Peak resultPeak = null;
            double currMin = 0;
            foreach (Peak peak in peaks)
            {
                double dist = Math.Abs(peak.Points.Top.Time - time);
                if (resultPeak == null || dist < currMin)
                {
                    currMin = dist;
                    resultPeak = peak;
                }
            }
            return resultPeak;
        }

        /// <summary>
        /// Same nearest-top selection as the Peak overload, for MSD integration results, using
        /// Top.X as the time.
        /// </summary>
        private static MSDMassPeak FindMin(IEnumerable<MSDMassPeak> peaks, double time)
        {
            MSDMassPeak resultPeak = null;
            double currMin = 0;
            foreach (MSDMassPeak peak in peaks)
            {
                double dist = Math.Abs(peak.Top.X - time);
                if (resultPeak == null || dist < currMin)
                {
                    currMin = dist;
                    resultPeak = peak;
                }
            }
            return resultPeak;
        }

        /// <summary>
        /// Copies only the area, mass and the three boundary points; other Peak fields keep their
        /// defaults.
        /// </summary>
        private static Peak ToPeak(MSDMassPeak peak)
        {
            if (peak == null)
                return null;
            var result = new Peak
                         {
                             Points = new PeakPoints()
                         };
            result.Calculation.Area = peak.Area;
            result.Tag = peak.Mass;
            result.Points.Begin = ToTimeResponce(peak.Begin);
            result.Points.Top = ToTimeResponce(peak.Top);
            result.Points.End = ToTimeResponce(peak.End);
            return result;
        }

        /// <summary>
        /// Reading Tag as a double requires that the peak was tagged with its mass, as
        /// FindSupportPeak and ToPeak do.
        /// </summary>
        private static MSDMassPeak ToMSDMassPeak(Peak peak)
        {
            if (peak == null || peak.Points == null)
                return null;
            return new MSDMassPeak
                   {
                       Mass = (double) peak.Tag,
                       Area = peak.Calculation.Area,
                       Begin = ToPoint(peak.Points.Begin),
                       Top = ToPoint(peak.Points.Top),
                       End = ToPoint(peak.Points.End)
                   };
        }

        private static TimeResponse ToTimeResponce(Point point)
        {
            return new TimeResponse
                   {
                       Time = point.X,
                       Response = point.Y
                   };
        }

        private static Point ToPoint(TimeResponse timeResponse)
        {
            return new Point(timeResponse.Time, timeResponse.Response);
        }

        private static Channel IncreaseFreq(Channel channel, int mult)
        {
            var newData = new List<double>(channel.Samples.Data.Count*mult);
            var rnd = new Random(mult*12345);
            double x2 = 0;
            foreach (double x in channel.Samples.Data)
            {
                for (int i = 1; i < mult; i++)
                {
                    newData.Add(GetRandom(rnd, Math.Min(x2, x), Math.Max(x2, x)));
                }
                newData.Add(x);
                x2 = x;
            }
            channel.Samples.Data = newData;
            channel.Samples.Frequency *= mult;
            return channel;
        }

        private static double GetRandom(Random rnd, double min, double max)
        {
            return rnd.NextDouble()*(max - min) + min;
        }

        /// <summary>
        /// Layout: an Int32 version, then the array as written by WriteArray, with each peak as
        /// eight doubles (mass, area, then X and Y for begin, top and end).
        /// </summary>
        private static byte[] SaveToByteArray(MSDMassPeak[] peak)
        {
            var ms = new MemoryStream();
            using (MSBinaryWriter binWriter = MSUtilsCommon.GetWriter(ms))
            {
                binWriter.Write(MSDMassPeakVersion);
                MSUtilsCommon.WriteArray(binWriter, peak, a => WriteMSDMassPeak(binWriter, a));
            }
            // ToArray copies the whole buffer whatever the position, so resetting it does not
            // change the result.
            ms.Position = 0;
            byte[] result = ms.ToArray();
            return result;
        }

        /// <summary>
        /// A version newer than MSDMassPeakVersion throws, and the catch turns it into an empty
        /// result. Any read failure also leaves res empty, because AddRange runs only after the
        /// whole array has been read.
        /// </summary>
        private static MSDMassPeak[] LoadFromByteArray(byte[] ar)
        {
            var res = new List<MSDMassPeak>();
            try
            {
                if (ar != null)
                {
                    var ms = new MemoryStream(ar);
                    using (MSBinaryReader reader = MSUtilsCommon.GetReader(ms))
                    {
                        if (reader.ReadInt32() > MSDMassPeakVersion)
                            throw new Exception();
                        res.AddRange(MSUtilsCommon.ReadArray(reader,
                                                             () => ReadMSDMassPeak(reader)));
                    }
                }
            }
            catch (Exception)
            {
            }
            MSDMassPeak[] result = res.ToArray();
            return result;
        }

        /// <summary>
        /// The field order must match WriteMSDMassPeak exactly, or every value after the mismatch
        /// is misread.
        /// </summary>
        private static MSDMassPeak ReadMSDMassPeak(BinaryReader binReader)
        {
            return new MSDMassPeak
                   {
                       Mass = binReader.ReadDouble(),
                       Area = binReader.ReadDouble(),
                       Begin = ReadPoint(binReader),
                       Top = ReadPoint(binReader),
                       End = ReadPoint(binReader)
                   };
        }

        private static void WriteMSDMassPeak(BinaryWriter binWriter, MSDMassPeak peak)
        {
            binWriter.Write(peak.Mass);
            binWriter.Write(peak.Area);
            WritePoint(binWriter, peak.Begin);
            WritePoint(binWriter, peak.Top);
            WritePoint(binWriter, peak.End);
        }

        /// <summary>
        /// X is read before Y, matching WritePoint.
        /// </summary>
        private static Point ReadPoint(BinaryReader binReader)
        {
            return new Point(binReader.ReadDouble(), binReader.ReadDouble());
        }

        private static void WritePoint(BinaryWriter binWriter, Point point)
        {
            binWriter.Write(point.X);
            binWriter.Write(point.Y);
        }
        #endregion

        /// <summary>
        /// Handles only channels with custom peak find whose points the user has not edited. Each
        /// permanent peak is kept but its points are cleared, and non-permanent peaks are dropped.
        /// </summary>
        public static void PreRun(PluginData data, ProjectSettings projectSettings)
        {
            foreach (Channel channel in data.Package.Chromatogram.Channels.Where(a => a.IsCustomPeakFind && !a.IsPeakPointsEdited))
            {
                Peak mainPeak=null;
                var peaks=new Peaks();
                foreach (Peak peak in channel.Peaks.Where(a=>a.IsPermanent))
                {
                    // The first permanent peak with a retention time becomes the anchor for
                    // re-detection.
                    if (mainPeak == null && peak.Retention.Time.Value!=null)
                    {
                        mainPeak = peak;
                    }
                    peak.Points = null;
                    peaks.Add(peak);
                }
                if (mainPeak != null)
                {
                    // Mass 0 is passed only as the Tag of the new peak; the search targets the
                    // main retention time over the channel's own samples.
                    Peak newPeak = FindSupportPeak(0, (double) mainPeak.Retention.Time.Value,
                                                   channel.Samples.Data, a => channel.Samples.IndexToTime(a, false),
                                                   channel.Samples.Frequency, projectSettings.OnlinePeakFindSettings);
                    if (newPeak != null)
                    {
                        peaks.Add(newPeak);
                    }
                }
                // Replaces the channel's peak list, so peaks that were not kept above are gone
                // from the channel.
                channel.Peaks = peaks;

            }
        }
        #endregion
    }
}
