/*
 * Saves chromatogram packages through BinPackage's fast file and loads them back, and checks that
 * the loader gives null on a missing or damaged file; it also runs CheckupSettings and the noise
 * plugin on made-up signals. Each test builds its package with Package: one integrable channel
 * whose samples come from a function of the sample index. The file tests use a fresh temporary
 * name and remove the fast file in a finally block, so a failed assertion leaves nothing behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Analytic3Core.CheckupCalc;
using Rennodex.Analytic3;
using Rennodex.Chromatogram.Model;
using Xunit;
using ChromatogramModel = Rennodex.Chromatogram.Model.Chromatogram;

namespace Rennodex.Tests.Net48.Analytic31
{
    public class Analytic3CoreTests
    {
        /// <summary>
        /// Sample i is signal(i) for i from 0 to count - 1, taken at frequency samples per second.
        /// The name, number and analysis time are fixed so that a loaded package can be compared
        /// with the saved one.
        /// </summary>
        private static ChromatogramPackage Package(Func<int, double> signal, int count, double frequency)
        {
            var channel = new Channel { Name = "Fid", IsIntegrable = true };
            channel.Samples.Frequency = frequency;
            channel.Samples.Data = Enumerable.Range(0, count).Select(signal).ToArray();
            var chromatogram = new ChromatogramModel { Name = "run 7", Number = 7, AnalyseDate = new DateTime(2024, 5, 6, 7, 8, 9) };
            chromatogram.Channels.Add(channel);
            return new ChromatogramPackage { Chromatogram = chromatogram };
        }

        [Fact]
        public void FastPackage_SavedZlibCompressed_LoadsBack()
        {
            // 600 samples that cycle through 1000 to 1006 at 5 Hz. The pattern repeats often
            // enough that the compressed file stays well under the 4800 bytes of raw doubles,
            // which the size check below relies on.
            var package = Package(i => 1000 + i % 7, 600, 5);
            var peak = new Peak { Name = "methane", Concentration = new PeakConcentration(92.5, 0.3) { Unit = "%" } };
            peak.CalibrationFunc = new PolynomialCalibrationFunction { Degree = 1, K = { 0, 0.075 } };
            peak.Calculation.Area = 1234.5;
            package.Chromatogram.Channels[0].Peaks.Add(peak);
            package.Chromatogram.Channels[0].Extras.Add(new Extra { Key = "K", Group = "G", Value = 2.5 });
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".chr");
            try
            {
                // The fast file's name is derived from the given path by GetFastFileName, so its
                // bytes are read and deleted under that derived name rather than under file
                // itself.
                BinPackage.SavePackageEx(package, file);
                var bytes = File.ReadAllBytes(BinPackage.GetFastFileName(file));
                var loaded = BinPackage.LoadPackageEx(file);

                // A zlib stream with the usual deflate settings starts with 0x78, while gzip
                // starts with 0x1F. This byte therefore shows which of Zipper's two formats the
                // fast file holds.
                Assert.Equal(0x78, bytes[0]);
                Assert.True(bytes.Length < 600 * 8);
                var chromatogram = loaded.Chromatogram;
                Assert.Equal("run 7", chromatogram.Name);
                Assert.Equal(package.Chromatogram.AnalyseDate, chromatogram.AnalyseDate);
                var channel = chromatogram.Channels.Single();
                Assert.Equal(package.Chromatogram.Channels[0].Samples.Data, channel.Samples.Data);
                var loadedPeak = channel.Peaks.Single();
                Assert.Equal(1234.5, loadedPeak.Calculation.Area);
                Assert.Equal(92.5, loadedPeak.Concentration.Value);
                Assert.Equal("%", loadedPeak.Concentration.Unit);
                // The calibration coefficients, the concentration unit and the channel extras all
                // survive the round trip, so the format stores more than the raw samples.
                Assert.Equal(new[] { 0, 0.075 }, ((PolynomialCalibrationFunction)loadedPeak.CalibrationFunc).K);
                Assert.Equal(2.5, channel.Extras["K"].Value);
            }
            finally
            {
                File.Delete(BinPackage.GetFastFileName(file));
            }
        }

        [Fact]
        public void FastPackage_PeakWithoutCalibration_LoadsBack()
        {
            var package = Package(i => 1000 + i % 7, 600, 5);
            package.Chromatogram.Channels[0].Peaks.Add(new Peak { Name = "unknown" });
            package.Chromatogram.Channels[0].Peaks.Add(new Peak { Name = "methane", CalibrationFunc = new AverageCalibrationFunction { K = 0.075 } });
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".chr");
            try
            {
                BinPackage.SavePackageEx(package, file);
                var loaded = BinPackage.LoadPackageEx(file);

                var peaks = loaded.Chromatogram.Channels.Single().Peaks;
                Assert.Equal(new[] { "unknown", "methane" }, peaks.Select(p => p.Name));
                // A peak saved without calibration has to come back with null rather than a
                // default function, and the peaks keep their order.
                Assert.Null(peaks[0].CalibrationFunc);
                Assert.Equal(0.075, ((AverageCalibrationFunction)peaks[1].CalibrationFunc).K);
            }
            finally
            {
                File.Delete(BinPackage.GetFastFileName(file));
            }
        }

        [Fact]
        public void FastPackage_MissingFile_GivesNull()
        {
            Assert.Null(BinPackage.LoadPackageEx(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".chr")));
        }

        [Fact]
        public void FastPackage_DamagedFile_GivesNull_DecompressorsThrow()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".chr");
            // Four arbitrary bytes are not a valid compressed stream. LoadPackageEx answers null
            // on them while both Zipper decompressors throw on the same bytes, so the loader
            // catches the failure itself.
            File.WriteAllBytes(BinPackage.GetFastFileName(file), new byte[] { 1, 2, 3, 4 });
            try
            {
                Assert.Null(BinPackage.LoadPackageEx(file));
                Assert.ThrowsAny<Exception>(() => Zipper.DecompressStream(new MemoryStream(new byte[] { 1, 2, 3, 4 })));
                Assert.ThrowsAny<Exception>(() => Zipper.GzipDecompressStream(new MemoryStream(new byte[] { 1, 2, 3, 4 })));
            }
            finally
            {
                File.Delete(BinPackage.GetFastFileName(file));
            }
        }

        [Fact]
        public void CheckupSettings_ExtraNames_HoldNoResourceKey()
        {
            var processExtras = new Extras();
            // The constructor fills processExtras as a side effect. The check is that each name is
            // readable text and not a resource key path.
            new CheckupSettings(processExtras, Package(i => 1000, 10, 5).Chromatogram);

            Assert.NotEmpty(processExtras);
            Assert.All(processExtras, extra => Assert.DoesNotContain("Properties.Resources", extra.Name));
        }

        [Fact]
        public void NoisePlugin_LinearDriftHasNoNoise_DriftFromEnds()
        {
            // 2 min at 10 Hz of a pure ramp 1000 + 0.5·i (mV). The interval is the whole record but the
            // last sample; detrending leaves no noise, and the drift is (max - min)/n · f · 3600 in V/h.
            var package = Package(i => 1000 + 0.5 * i, 1200, 10);
            // Init runs first, on the same settings object that Run then receives. The last
            // assertion checks that settings was filled.
            var plugin = (IProcessPlugin)new NoiseProcess();
            var settings = new Extras();
            ((IPluginInit)plugin).Init(new PluginData { Package = package }, settings);

            plugin.Run(new PluginData { Package = package }, settings, new Messages(), new ParallelOptions());

            var calculation = package.Chromatogram.Channels[0].Samples.Calculation;
            Assert.True(Math.Abs(calculation.NoiseVoltage) < 1e-9);
            // Worked example: the interval stops one sample short, at index 1198. That gives a max
            // of 1000 + 0.5·1198 = 1599 mV = 1.599 V and a min of 1.0 V, with n = 1199. The drift
            // is 0.599 / 1199 · 10 · 3600 ≈ 17.985 V/h, compared to 9 decimals.
            Assert.Equal((1.599 - 1.0) / 1199 * 10 * 3600, calculation.DriftVoltage, 9);
            Assert.NotEmpty(settings);
        }
    }
}
