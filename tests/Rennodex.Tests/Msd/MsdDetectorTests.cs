using System.Net;
using System.Net.Sockets;
using Rennodex.Msd.AutoTune;
using Rennodex.Msd.AutoTune.Helpers;
using Rennodex.Msd.AutoTune.Tests;
using Rennodex.Msd.AutoTune.Tunes;
using Rennodex.Msd.Communication;
using Rennodex.Msd.Communication.Connections;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;
using Rennodex.Msd.Communication.Web;
using Rennodex.Stubs.MsdDevice;
using Xunit;
using Detector = Rennodex.Msd.Communication.Msd;

namespace Rennodex.Tests.Msd;

/// <summary>
/// The MSD communication library against the MSD stand-in on a free port of 127.0.0.1.
/// </summary>
public sealed class MsdDetectorTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary directory, which Dispose deletes.
    /// </summary>
    private readonly string _dataDir = Directory.CreateTempSubdirectory("msd-").FullName;
    /// <summary>
    /// The serial given here is what the detector later reports as Identify.SerialId.
    /// </summary>
    private readonly MsdDevice _device = new(0, "MSD0042");
    private readonly Detector _msd;
    private readonly Page _page = new();

    public MsdDetectorTests()
    {
        // The data root is set before the detector is built, so whatever it writes goes under the
        // temporary directory.
        Analytic3DataPath.TmpRoot = _dataDir;
        _device.Start();
        // The tests read Connection.Identify without calling any connect method, so the detector
        // is already connected once its constructor returns.
        _msd = new Detector(new ConnectionInfo("127.0.0.1", _device.Port), Log.Default(), true, _page);
    }

    [Fact]
    public void Connect_ReadsIdentifyConfigurationAndPump_AndFollowsTheDiagnosticBlock()
    {
        Assert.Equal("MSD0042", _msd.Connection.Identify.SerialId);
        Assert.Equal(1000, _msd.Connection.Configuration.Frequency);
        Assert.Equal("TMP stand-in", _msd.TurboMolecularPump.Name);
        Assert.Equal(1500, _msd.TurboMolecularPump.MaxRpm);
        // The stage reaches Method asynchronously, so the test waits up to 5 s for it.
        Assert.True(SpinWait.SpinUntil(() => _msd.Status.Stage == Stage.Method, 5000));
        Assert.True(_msd.Status.IsAlive);
    }

    [Fact]
    public void SendMethodAndScan_BuildsScansOfTheMethodsMassRange_WithTheCalibrationPeak()
    {
        Assert.True(_msd.SetCalibrationGas(CalibrationGas.High));
        // The wait's result is not asserted; it only gives the valve flag time to follow the gas
        // switch.
        SpinWait.SpinUntil(() => _msd.Diagnostic.Vacuum.Valves.HasFlag(VacuumValves.Cal2), 2000);
        var method = Method.Create(new MethodScan { MinMass = 60, MaxMass = 80, Duration = 0.1 });
        var scans = new List<ScanBuilded>();

        // The lambda sets the first segment to three repeats, which is why exactly three scans
        // reach scans.Add.
        Assert.True(_msd.SendMethodAndScan(method, null, 0, m => m.Segments[0].NumRepeats = 3, scans.Add, 20000));

        Assert.Equal(3, scans.Count);
        Assert.All(scans, scan => Assert.Equal((60.0, 80.0), (scan.MinMass, scan.MaxMass)));
        // 10 samples per mass over the 20 m/z range.
        Assert.All(scans, scan => Assert.Equal(200, scan.Values.Count));
        var top = scans[^1].Centroids.OrderByDescending(c => c.Value).First();
        // The calibration gas switched on above puts the strongest centroid of the last scan
        // within 0.2 of mass 69.
        Assert.InRange(top.Mass, 68.8, 69.2);
    }

    [Fact]
    public void FlashCounters_ResetStartsTheCounterAgain_AndTheRecordIsReadBack()
    {
        var vacuum = _msd.Connection.QueryCounters();
        Assert.True(vacuum.Pump > TimeSpan.FromHours(999));
        var before = _msd.Flash.QueryCounters(vacuum);
        Assert.NotNull(before);

        // The reset takes the vacuum counters as its reference; afterwards both the foreline oil
        // and turbo bearing uses must read under two minutes.
        Assert.True(_msd.Flash.ResetCounters(new FlashCounters { ForelinePumpOilUse = TimeSpan.MaxValue }, vacuum));
        // The configuration is given QueryCounters as a function rather than a value, and its CI
        // ion source is checked on the second connection.
        Assert.True(_msd.Flash.SetConfiguration(new FlashConfiguration(FlashIonSource.CI), _msd.Connection.QueryCounters));

        // A new connection reads the records the detector keeps.
        using var again = new Detector(new ConnectionInfo("127.0.0.1", _device.Port), Log.Default(), true, _page);
        var after = again.Flash.QueryCounters(again.Connection.QueryCounters());
        Assert.Equal(FlashIonSource.CI, after.Configuration.IonSource);
        Assert.True(after.ForelinePumpOilUse < TimeSpan.FromMinutes(2));
        Assert.True(after.TurboPumpBearingUse < TimeSpan.FromMinutes(2));
    }

    [Fact]
    public void AutoTuneQueue_RunsToItsEnd_AndReportsEachItem()
    {
        var phases = new List<(int, QueueItemPhase)>();
        var ended = new ManualResetEventSlim();
        // QueueExecutor.Instance is shared, so the handler added here is removed in the finally
        // block even when the wait fails.
        var executor = QueueExecutor.Instance;
        var state = new QueueState(_msd, _msd.Tunes["<E+>", true]);
        Action<QueueState, IQueueItem<QueueState>, int, QueueItemPhase> progress = (_, _, index, phase) =>
        {
            // Progress arrives from the queue's own run, so the list is locked while it is
            // written.
            lock (phases) phases.Add((index, phase));
            // Index int.MaxValue marks the report for the end of the whole queue, which releases
            // the wait below.
            if (index == int.MaxValue) ended.Set();
        };
        executor.OnProgress += progress;
        try
        {
            var items = new QueueItem[] { new PowerSupplyTest(), new IonRatioTune { Settings = new IonRatioSettings(true) } };
            Assert.True(_msd.SetCalibrationGas(CalibrationGas.High));
            executor.RunAsync(items, state);
            Assert.True(ended.Wait(120000));
        }
        finally
        {
            executor.OnProgress -= progress;
        }

        // The queue reports its begin with index int.MinValue before any item, then each item by
        // its index 0 and 1.
        Assert.Equal((int.MinValue, QueueItemPhase.Begin), phases[0]);
        Assert.Equal(new[] { 0, 1 }, phases.Where(p => p.Item2 == QueueItemPhase.Done && p.Item1 != int.MaxValue).Select(p => p.Item1));
        Assert.Equal((int.MaxValue, QueueItemPhase.Successful), phases[^1]);
        // Tables are filled only through UpdateTable of the page given to the detector, so a
        // non-empty list shows the queue reported results there.
        Assert.NotEmpty(_page.Tables);
        // The ion ratio tune left its correction steps in the tune: one per interval, from its start mass.
        Assert.Equal(new[] { 25.0, 52, 79, 133, 221, 416 }, state.Tune.Intervals.Select(i => i.Mass));
        Assert.All(state.Tune.Intervals, i => Assert.True(i.Coeff > 0));
    }

    [Fact]
    public void AppConfigAndTunes_AreSavedAndLoadedBack()
    {
        _msd.AppConfig.SmoothFilterHalfWidth = 3;
        _msd.AppConfig.Spike3DFilterOp = Spike3DFilterOp.And;
        _msd.AppConfig.Save();
        var tune = _msd.Tunes["<E+>", true];
        tune.Lens1Voltage = -31;
        // Save returns the name the tune is stored under; the second detector looks it up both by
        // that name and by "<E+>".
        var name = _msd.Tunes.Save(tune, true);

        using var again = new Detector(new ConnectionInfo("127.0.0.1", _device.Port), Log.Default(), true, _page);
        Assert.Equal((3, Spike3DFilterOp.And), (again.AppConfig.SmoothFilterHalfWidth, again.AppConfig.Spike3DFilterOp));
        Assert.Equal(-31, again.Tunes[name, false].Lens1Voltage);
        Assert.Equal(-31, again.Tunes["<E+>", false].Lens1Voltage);
        // "<C->" was never saved, so the second detector finds nothing under that name.
        Assert.Null(again.Tunes["<C->", false]);
    }

    public void Dispose()
    {
        _msd.Dispose();
        _device.Dispose();
        Analytic3DataPath.TmpRoot = null;
        // Deletion failures are ignored so that a file still open does not fail the test.
        try { Directory.Delete(_dataDir, true); } catch { }
    }

    /// <summary>
    /// Collects only the table cells reported to it; every other page call is ignored.
    /// </summary>
    private sealed class Page : IEvent
    {
        public readonly List<TableCell[]> Tables = new();
        public void InitLayout(uint col, params uint[] indexes) { }
        public void InitGraph(uint layoutIndex, string labelX, string labelY, string header) { }
        public void UpdateGraph(uint layoutIndex, bool append, params GraphSeq[] seqs) { }
        public void InitTable(uint layoutIndex, params string[] headers) { }
        /// <summary>
        /// Locked because cells are added from the queue's run while the test may read the list.
        /// </summary>
        public void UpdateTable(uint layoutIndex, bool append, params TableCell[] cells) { lock (Tables) Tables.Add(cells); }
        public void ReportGenerated(string path, string serial, string timestamp) { }
    }

    private static class Log
    {
        /// <summary>
        /// The detectors in these tests are built with a null log writer.
        /// </summary>
        public static Rennodex.Logger.ILogWriter Default() => null;
    }
}
