/*
 * Tests MSD model code without a device: an MSConfig whose settings-filled notification is
 * watched, the settings check that names a compound in its report, and an MSDataBase subclass
 * whose reads are served from memory. The last test uses the subclass's record of streams to tell
 * whether two threads reading scans shared one stream.
 */
using Rennodex.A4MSD.Data;
using Rennodex.A4MSD.Data.Scans;
using Rennodex.A4MSD.Data.StoreUtils;
using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Model.Classes.Modes;
using Rennodex.A4MSD.Model.Utils;
using Xunit;

namespace Rennodex.Tests.Msd;

public class MsdModelTests
{
    [Fact]
    public void SettingsFilledIsRaisedWithTheFileListsInPlace()
    {
        var config = new MSConfig();
        SettingsFile[]? seen = null;
        // The handler copies EIPlusFiles at the moment SettingsFilled is announced, so Assert.Same
        // passes only if the list was already assigned when the notification went out.
        config.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(MSConfig.SettingsFilled))
                seen = config.EIPlusFiles;
        };

        config.FillSettings(new[] { "tune.ini" }, null, null, null);

        Assert.Same(config.EIPlusFiles, seen);
    }

    /// <summary>
    /// A SIM window whose scan, by the host's converter, takes longer than the mode's SIM length
    /// is reported by the compound it belongs to.
    /// </summary>
    [Fact]
    public void ChinaModeScanLongerThanSimLengthIsReportedByCompound()
    {
        var settings = MSDSettingsHelper.DefaultSettings();
        settings.ModeType = 3;
        settings.TSimChinaMode.Scans = new[] { new TSimChinaScan { Name = "Benzene", RetentionTime = 2, WindowWidth = 1, Masses = new[] { 78.0 } } };
        // The converter returns 1 for any scan, so the check's result does not depend on the
        // scan's masses.
        var config = new MSConfig { SessionTime = 5, ScanConverter = _ => 1 };

        var report = MSDSettingsHelper.CheckDeviceMethod(new DeviceMethod { Segments = new DeviceSegment[0] }, settings, config);

        Assert.Contains("Benzene", report);
    }

    /// <summary>
    /// Two one-second segments, at 0 to 1 and 2 to 3, each with one scan. Every GetBinaryReader
    /// call records the stream it was given and returns a reader over a fresh one-peak centroid
    /// record, so the test can compare the streams each read was handed.
    /// </summary>
    private sealed class TwoSegmentData : MSDataBase
    {
        public readonly List<Stream> Reads = new();

        public TwoSegmentData() : base("")
        {
            InitTable(new MSTable { Segments = new[] { Segment(0), Segment(2) } });
            SetCacheSize(2);
        }

        private static DataSegment Segment(float start) => new() { StartTime = start, EndTime = start + 1, RawCount = 1, RealCount = 1 };

        public override DeviceMethod DeviceMethod { get; } = new() { IsCentroid = true };
        public override A4MSDSettings Settings => null;
        protected override Stream CreateFileStream() => new MemoryStream();

        protected override BinaryReader GetBinaryReader(Stream stream)
        {
            // Reads is filled from two threads in the last test, and List is not safe for
            // concurrent adds.
            lock (Reads) Reads.Add(stream);
            var record = new MemoryStream();
            new BinaryWriter(record).WriteCentroid(new CentroidScan { NumScanInClassicMode = 1, Count = 1, ArX = new[] { 50f }, ArY = new[] { 1f } });
            // Rewound so the reader starts at the record's beginning rather than its end.
            record.Position = 0;
            return new BinaryReader(record);
        }
    }

    /// <summary>
    /// While one thread enumerates all scans, a lookup of another segment on another thread reads
    /// its own stream, not the one the enumeration holds.
    /// </summary>
    [Fact]
    public void ScanLookupOnAnotherThreadDuringEnumerationReadsItsOwnStream()
    {
        var data = new TwoSegmentData();
        // The enumerator is undisposed until the test ends, so whatever stream the enumeration
        // holds stays with it while the lookup runs.
        using var scans = data.EnumerateAllScans().GetEnumerator();
        Assert.True(scans.MoveNext());

        var lookup = new Thread(() => data.GetScanByIndex(1));
        lookup.Start();
        // Join makes sure the lookup's read has been recorded before Reads is checked.
        lookup.Join();

        Assert.NotSame(data.Reads[0], data.Reads[1]);
    }
}
