/*
 * Covers MSD persistence in three forms. MSDSettings round-trips through a stream with its
 * segments and scans. Load rejects data without its signature. MsdScanFileWriter output reloads
 * through MsdStorage. Another test checks that MSConfig raises SettingsFilled only after its file
 * lists are filled. The last test checks reference counting on loaded data: Dispose only releases
 * the stream once every holder added with AddReference has released it.
 */
using System;
using System.IO;
using System.Linq;
using Rennodex.MSD.SavedData;
using Rennodex.MSD.Settings;
using Xunit;

namespace Rennodex.Tests.Net48.Msd
{
    public class MsdSettingsTests
    {
        [Fact]
        public void SettingsSavedToAStreamLoadBackWithSegmentsAndScans()
        {
            var settings = new MSDSettings
            {
                TypeRegistration = TypeRegistration.Centroid,
                CalibrationGas = CalibrationGas.SmallFlow,
                StergenAPolarity = Polarity.Negative,
                IonSource = 230,
                TransferLine = 250,
                CatodeNumber = 2
            };
            var segment = new Segment { Name = "S1", BeginTime = 3.5 };
            segment.Scans.Add(new Scan { Name = "full", IonPolarity = Polarity.Negative, TuneFilename = "E+ 1234" });
            settings.Segments.Add(segment);

            var stream = new MemoryStream();
            settings.Save(stream);
            // Load reads from the current position, so the stream is rewound after Save.
            stream.Position = 0;
            var loaded = MSDSettings.Load(stream);

            Assert.NotNull(loaded);
            // Load must consume exactly the bytes Save wrote, with none left over and none read
            // past the end.
            Assert.Equal(stream.Length, stream.Position);
            Assert.Equal(TypeRegistration.Centroid, loaded.TypeRegistration);
            Assert.Equal(CalibrationGas.SmallFlow, loaded.CalibrationGas);
            Assert.Equal(Polarity.Negative, loaded.StergenAPolarity);
            Assert.Equal(230, loaded.IonSource);
            Assert.Equal(250, loaded.TransferLine);
            Assert.Equal(2, loaded.CatodeNumber);
            // The counts are compared against the source instead of the literal 1, so any segments
            // a new MSDSettings starts with do not break the test; the added segment is the last
            // one.
            Assert.Equal(settings.Segments.Count, loaded.Segments.Count);
            var loadedSegment = loaded.Segments[loaded.Segments.Count - 1];
            Assert.Equal(3.5, loadedSegment.BeginTime);
            var scan = Assert.Single(loadedSegment.Scans);
            Assert.Equal(Polarity.Negative, scan.IonPolarity);
            Assert.Equal("E+ 1234", scan.TuneFilename);
        }

        [Fact]
        public void SettingsFilledIsRaisedWithTheFileListsInPlace()
        {
            var config = new MSConfig();
            // seen starts at -1, a count no list can have, so the first assertion fails if
            // SettingsFilled never fires.
            var seen = -1;
            config.PropertyChanged += (sender, e) =>
            {
                // Reading EIPlusFiles.Count inside the handler shows the list is already filled
                // when the event is raised, not afterwards.
                if (e.PropertyName == "SettingsFilled")
                    seen = config.EIPlusFiles.Count;
            };

            config.FillSettings(new[] { "tune.ini" }, null, null, null);

            Assert.Equal(config.EIPlusFiles.Count, seen);
            Assert.NotEqual(0, seen);
        }

        [Fact]
        public void StreamWithoutTheSignatureIsRefusedAndLeftWhereItWas()
        {
            // The eight bytes carry no signature, and the stream starts at position 2 to check
            // that Load goes back to where it began, not to 0.
            var stream = new MemoryStream(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
            stream.Position = 2;
            Assert.Null(MSDSettings.Load(stream));
            Assert.Equal(2, stream.Position);
        }

        [Fact]
        public void RecordedScansLoadBackFromTheSavedFile()
        {
            var file = Path.Combine(Path.GetTempPath(), "msd-" + Guid.NewGuid().ToString("N") + MsdStorage.MSDExtension);
            try
            {
                var settings = new MSDSettings { TypeRegistration = TypeRegistration.Centroid };
                // The writer is disposed before loading, so the file is complete and closed when
                // MsdStorage opens it.
                using (var writer = new MsdScanFileWriter(file, settings, "method text", false))
                {
                    // As the assertions show, the second array comes back as ArX and the first as
                    // ArY.
                    writer.Writer.WriteCentroid(60f, new[] { 1000f, 250f }, new[] { 69f, 219f }, 0, 0);
                    // The fourth argument, 1, is read back as NumScanInGroup of the second scan.
                    writer.Writer.WriteCentroid(61f, new[] { 5f }, new[] { 131f }, 1, 0);
                }

                using (var data = MsdStorage.LoadFromFile(file))
                {
                    Assert.NotNull(data);
                    Assert.Equal(TypeRegistration.Centroid, data.Settings.TypeRegistration);
                    Assert.Equal("method text", data.Method.Text);
                    var scans = data.MsdScans.ToArray();
                    Assert.Equal(2, scans.Length);
                    Assert.Equal(new[] { 69f, 219f }, scans[0].ArX);
                    Assert.Equal(new[] { 1000f, 250f }, scans[0].ArY);
                    Assert.Equal(61f, scans[1].BeginTime);
                    Assert.Equal((ushort)1, scans[1].NumScanInGroup);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void DataWithAnAddedReferenceKeepsItsStreamUntilTheLastHolderDisposesIt()
        {
            var file = Path.Combine(Path.GetTempPath(), "msd-" + Guid.NewGuid().ToString("N") + MsdStorage.MSDExtension);
            try
            {
                using (var writer = new MsdScanFileWriter(file, new MSDSettings { TypeRegistration = TypeRegistration.Centroid }, "method text", false))
                {
                    writer.Writer.WriteCentroid(60f, new[] { 1000f }, new[] { 69f }, 0, 0);
                }

                var data = MsdStorage.LoadFromFile(file);
                // AddReference adds a second holder, so the first Dispose only drops that count
                // and the scans remain readable.
                data.AddReference();
                data.Dispose();
                Assert.False(data.IsDisposed);
                Assert.Single(data.MsdScans.ToArray());
                // The second Dispose releases the last holder, and only then is IsDisposed true.
                data.Dispose();
                Assert.True(data.IsDisposed);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
