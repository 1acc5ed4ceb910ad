/*
 * Feeds hand-built centroid scans into MSDChannelBuilder and checks the chromatogram channels it
 * builds: total-ion sums per classic scan, a main mass range with a sub-range cut out, and a China
 * SIM component channel limited to its retention window. Each test sets the settings' scans, calls
 * Init with rules, then Process or ProcessAll, and reads the result with GetChannels. Scan times
 * go in as seconds, while channel start times come out in minutes.
 */
using Rennodex.A4MSD.ChannelBuilder;
using Rennodex.A4MSD.ChannelBuilder.RuleDefs;
using Rennodex.A4MSD.ChannelBuilder.Utils;
using Rennodex.A4MSD.Data.Scans;
using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Model.Classes.Modes;
using Rennodex.A4MSD.Model.Utils;
using Xunit;
using Range = Rennodex.A4MSD.ChannelBuilder.RangeClasses.Range;

namespace Rennodex.Tests.Msd
{
    public class ChannelBuilderTests
    {
        /// <summary>
        /// Builds one scan of the first segment; NumScanInClassicMode is always one more than
        /// NumScanInGroup, so group index 0 is classic scan 1. Count follows the x array, so x and
        /// y must have the same length.
        /// </summary>
        private static CentroidScan Scan(float seconds, ushort numScanInGroup, float[] x, float[] y) => new CentroidScan
        {
            BeginTime = seconds, NumSegment = 0, NumScanInGroup = numScanInGroup, NumScanInClassicMode = (short)(numScanInGroup + 1),
            Count = x.Length, ArX = x, ArY = y
        };

        [Fact]
        public void ClassicMethodGivesOneTotalIonChannelPerScanNamedByItsMasses()
        {
            // Two full scans in one segment, as the panel's default rules build them for a run.
            var settings = MSDSettingsHelper.DefaultSettings();
            settings.ClassicMode.Segments[0].Scans = new[]
            {
                new SetupScan { Type = ScanType.Range, ElementaryScans = new[] { new ElementaryScan { Mass = 50, MassOrSimWidth = 300 } } },
                new SetupScan { Type = ScanType.Range, ElementaryScans = new[] { new ElementaryScan { Mass = 300, MassOrSimWidth = 500 } } },
            };
            // With classic-settings names, each channel is named from the Mass and MassOrSimWidth
            // of its scan, giving "50-300" and "300-500" below.
            var builder = new MSDChannelBuilder { GenerateChannelNameByClassicSettings = true };
            builder.Init(RuleDefsUtils.Default(settings, settings.ToDeviceMethod()), settings);

            // Scans with group index 0 go to the first channel and those with index 1 to the
            // second, at 60, 120 and 180 s and at 61 and 121 s.
            builder.ProcessAll(new[]
            {
                Scan(60, 0, new[] { 51f, 69f }, new[] { 10f, 5f }),
                Scan(61, 1, new[] { 301f }, new[] { 7f }),
                Scan(120, 0, new[] { 51f }, new[] { 20f }),
                Scan(121, 1, new[] { 301f }, new[] { 8f }),
                Scan(180, 0, new float[0], new float[0]),
            });

            // Ordered by Id so that channel 0 is the first setup scan regardless of the order
            // GetChannels returns them in.
            var channels = builder.GetChannels(true).OrderBy(c => c.Id).ToArray();
            Assert.Equal(2, channels.Length);
            Assert.Equal("50-300", channels[0].Name);
            // Each point sums its scan's intensities: 10 + 5 = 15 at 60 s, 20 at 120 s, and 0 for
            // the empty scan at 180 s.
            Assert.Equal(new double[] { 15, 20, 0 }, channels[0].Y);
            // The first point's scan began at 60 s, which is 1.0 minute.
            Assert.Equal(1.0, channels[0].StartTime, 6);
            Assert.Equal(1.0, channels[0].Freq, 6); // 3 points over 2 minutes
            Assert.False(channels[0].IsFreqFloat);
            Assert.Equal("300-500", channels[1].Name);
            // Only the two scans with group index 1 reach this channel, so it has two points to
            // the first channel's three.
            Assert.Equal(new double[] { 7, 8 }, channels[1].Y);
        }

        [Fact]
        public void SubtractedRangeIsCutFromTheMainRangeBeforeSumming()
        {
            var rule = new ClassicRuleDef
            {
                MainRanges = new[] { new Range(10, 50) },
                AdditionRanges = new[] { new Range(20, 30) },
                RangeOperation = RangeOperations.Sub
            };
            // Subtracting 20-30 from 10-50 splits the main range into two pieces, which the
            // channel then uses as its name.
            var ranges = RangeUtils.GetResult(rule.MainRanges, rule.AdditionRanges, rule.RangeOperation);
            Assert.Equal("10-20 30-50", RangeUtils.ToString(ranges));

            var settings = MSDSettingsHelper.DefaultSettings();
            settings.ClassicMode.Segments[0].Scans = new[]
            {
                new SetupScan { Type = ScanType.Range, ElementaryScans = new[] { new ElementaryScan { Mass = 10, MassOrSimWidth = 50 } } },
            };
            var builder = new MSDChannelBuilder();
            builder.Init(new RulesDefinition { ClassicRules = new[] { rule } }, settings);
            // Of 15, 25, 40 and 60, only 15 (in 10-20) and 40 (in 30-50) count: 1 + 2 = 3; the 100
            // at 25 and the 1000 at 60 are left out.
            builder.Process(Scan(60, 0, new[] { 15f, 25f, 40f, 60f }, new[] { 1f, 100f, 2f, 1000f }));
            // 12 lies in 10-20 and 35 in 30-50, so this point is 3 + 4 = 7.
            builder.Process(Scan(120, 0, new[] { 12f, 35f }, new[] { 3f, 4f }));

            var channel = Assert.Single(builder.GetChannels(false));
            Assert.Equal("10-20 30-50", channel.Name);
            Assert.Equal(new double[] { 3, 7 }, channel.Y);
        }

        [Fact]
        public void APointPastARangeWithoutPointsIsNotSummed()
        {
            var settings = MSDSettingsHelper.DefaultSettings();
            settings.ClassicMode.Segments[0].Scans = new[]
            {
                new SetupScan { Type = ScanType.Range, ElementaryScans = new[] { new ElementaryScan { Mass = 10, MassOrSimWidth = 50 } } },
            };
            var builder = new MSDChannelBuilder();
            builder.Init(new RulesDefinition { ClassicRules = new[] { new ClassicRuleDef
            {
                MainRanges = new[] { new Range(10, 50) }, AdditionRanges = new[] { new Range(20, 30) }, RangeOperation = RangeOperations.Sub
            } } }, settings);

            // 12 lies in 10-20; 60 lies past 30-50, which has no point of its own.
            builder.Process(Scan(60, 0, new[] { 12f, 60f }, new[] { 3f, 1000f }));
            builder.Process(Scan(120, 0, new[] { 35f }, new[] { 4f }));

            // The first point is 3, not 1003: the 1000 at mass 60 is dropped; the second scan's 35
            // gives 4.
            Assert.Equal(new double[] { 3, 4 }, Assert.Single(builder.GetChannels(false)).Y);
        }

        [Fact]
        public void ChinaComponentChannelTakesItsMassFromScansInsideItsRetentionWindow()
        {
            var settings = MSDSettingsHelper.DefaultSettings();
            // Switches the mode to TSimChina, so the channels come from the component list below
            // rather than the classic segments.
            settings.ModeType = ModeType.TSimChina;
            settings.TSimChinaMode.SimLength = 0.1;
            // One component at retention time 1 minute with a window width of 0.2 and masses 91
            // and 92.
            settings.TSimChinaMode.Scans = new[] { new TSimChinaScan { Name = "Toluene", RetentionTime = 1, WindowWidth = 0.2, Masses = new[] { 91.0, 92.0 } } };
            var builder = new MSDChannelBuilder();
            builder.Init(RuleDefsUtils.Default(settings, settings.ToDeviceMethod()), settings);

            // The SIM scan is the first (and only) scan of its segment: no TIC scan is set.
            CentroidScan Sim(float seconds, float y91) => new CentroidScan
            {
                BeginTime = seconds, NumScanInClassicMode = 1, Count = 2, ArX = new[] { 91f, 92.2f }, ArY = new[] { y91, 3f }
            };
            // Scans at 50, 55, 60, 65 and 70 s, that is from about 0.83 to about 1.17 minutes;
            // only the three middle ones end up in the channel.
            builder.ProcessAll(new[] { Sim(50, 1), Sim(55, 10), Sim(60, 40), Sim(65, 20), Sim(70, 1) });

            var channel = Assert.Single(builder.GetChannels(true));
            Assert.Equal("Toluene", channel.Name);
            // The values are the intensities at mass 91 of the scans at 55, 60 and 65 s; the 3 at
            // 92.2 is not added to any of them.
            Assert.Equal(new double[] { 10, 40, 20 }, channel.Y);
            // The channel starts at its first scan inside the window, 55 s, given in minutes.
            Assert.Equal(55 / 60.0, channel.StartTime, 6);
        }
    }
}
