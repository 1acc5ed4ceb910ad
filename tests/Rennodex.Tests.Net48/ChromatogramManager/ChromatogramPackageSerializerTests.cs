/*
 * Round-trips a chromatogram package through a temporary file. It builds one integrable channel
 * holding one calibrated peak, saves the package with BinPackage.SavePackageEx and reads it back
 * with ChromatogramPackageSerializer.Deserialize. It then checks that the user, the sampling date
 * and the peak's name, unit, concentration, area and accuracy come back unchanged.
 */
using System;
using System.IO;
using System.Linq;
using Rennodex.Analytic3;
using Rennodex.Chromatogram.Manager;
using Rennodex.Chromatogram.Model;
using Xunit;

namespace Rennodex.Tests.Net48.ChromatogramManager
{
    public class ChromatogramPackageSerializerTests
    {
        [Fact]
        public void SavedPackage_DeserializedWithDepth_KeepsPeaks()
        {
            var channel = new Channel { Name = "TCD", IsIntegrable = true };
            channel.Samples.Frequency = 10;
            channel.Samples.Data = new double[] { 1, 2, 3 };
            var peak = new Peak { Name = "H2", Concentration = new PeakConcentration { Unit = "ppm" } };
            peak.CalibrationFunc = new PolynomialCalibrationFunction { Degree = 1, K = { 0, 0.2 } };
            peak.Calculation.Area = 512.25;
            peak.Calculation.Accuracy = 1.5;
            peak.Calculation.Concentration = new DeltaValue(102.45);
            channel.Peaks.Add(peak);
            var package = new ChromatogramPackage();
            package.Chromatogram.User = "operator";
            package.Chromatogram.Sample.SamplingDate = new DateTime(2024, 3, 2);
            package.Chromatogram.Channels.Add(channel);
            // A GUID name in the temp folder keeps this run from meeting leftover files or other
            // runs.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".chr");
            try
            {
                BinPackage.SavePackageEx(package, file);

                // The depth is passed as a number cast to the enum, and the assertions below hold
                // only if loading at this depth brings back channels, peaks and their calculation
                // results.
                var chromatogram = ChromatogramPackageSerializer.Deserialize(file, (ChromatogramPackageDepth)28687).Chromatogram;

                Assert.Equal("operator", chromatogram.User);
                Assert.Equal(new DateTime(2024, 3, 2), chromatogram.Sample.SamplingDate);
                // Single fails the test unless exactly one channel is integrable and that channel
                // holds exactly one peak.
                var loaded = chromatogram.Channels.Single(c => c.IsIntegrable).Peaks.Single();
                Assert.Equal("H2", loaded.Name);
                Assert.Equal("ppm", loaded.Concentration.Unit);
                Assert.Equal(102.45, loaded.Calculation.Concentration.Value);
                Assert.Equal(512.25, loaded.Calculation.Area);
                Assert.Equal(1.5, loaded.Calculation.Accuracy);
            }
            finally
            {
                File.Delete(BinPackage.GetFastFileName(file));
            }
        }
    }
}
