/*
 * Drives the scheduler's engines directly, using small task, action and instrument types defined
 * in this file. An event engine runs a service task through the task's own engine. A failing group
 * action stops the plan before any task runs. A task engine that is stopped and started again
 * keeps its old and new workers apart. A paused plan resumes on Start. Other tests build an
 * aggregator and SchedulerManager by reflection to check the analysis pre-run blow-down wait and
 * the MSD diagnostics trouble action. Two more round-trip a processing section through
 * XmlSerializer and check that DirectPeripheralManager closes its first TCP link on a second
 * Connect.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml.Serialization;
using Rennodex.Panel.Common;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Aggregator.Scheduler.Communication;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Aggregator.Scheduler.Proxy;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis;
using Rennodex.Panel.Aggregator.Scheduler.Tasks.MSD;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Tests.PanelCommon;
using Xunit;

namespace Rennodex.Tests.Scheduler;

/// <summary>
/// The engines under SchedulerManager.Start: an event's engine charges its service task, the
/// task's engine runs the task's sync points and marks it finished, and the event then finishes.
/// </summary>
public class SchedulerEngineTests
{
    /// <summary>
    /// A service task with one cycle step and one sync point of its own, whose work the test sets.
    /// </summary>
    private class ServiceTask : SchedulerTask
    {
        /// <summary>
        /// Holds only Point, and the base class reads it through InternalSyncPoints, so the task
        /// has a single sync point.
        /// </summary>
        private readonly ObservableCollection<SchedulerSyncPoint> _points = new();
        /// <summary>
        /// Counts GetNextCycleStep calls since construction or the last PrepareToNextAnalysis.
        /// </summary>
        private int _steps;

        public ServiceTask(Func<bool?> work)
        {
            // The work delegate is the test's probe: the tests count its calls to see how often an
            // engine entered the point.
            Point = new SchedulerSyncPoint { Id = "work", Name = "work", Work = work };
            _points.Add(Point);
        }

        public SchedulerSyncPoint Point { get; }
        public override string Id => nameof(ServiceTask);
        public override string Name => nameof(ServiceTask);
        /// <summary>
        /// Post-increment compares the old value, so the first call after a reset gives true (0 ==
        /// 0) and later calls give false (1, 2, ...): one cycle step per run.
        /// </summary>
        public override bool GetNextCycleStep() => _steps++ == 0;
        /// <summary>
        /// Resetting _steps is what lets a stopped task run again; without it GetNextCycleStep
        /// would keep returning false after the first run.
        /// </summary>
        public override void PrepareToNextAnalysis(SchedulerEvent @event) => _steps = 0;
        public override void Initialize() { }
        protected override ObservableCollection<SchedulerSyncPoint> InternalSyncPoints => _points;
        public override SchedulerTask CreateInstance() => throw new NotSupportedException();
        public override void Dispose() { }
        public override SchedulerTaskProxy GetTaskProxy() => throw new NotSupportedException();
    }

    /// <summary>
    /// A group action whose run fails, as one that cannot set up its calibration does.
    /// </summary>
    private class FailingAction : SchedulerGroupAction
    {
        public override uint ColorId => 0;
        public override string Name => nameof(FailingAction);
        public override string Icon => "";
        public override string DisabledIcon => "";
        public override string Id => nameof(FailingAction);
        public override SchedulerGroupAction CreateInstance() => new FailingAction();
        /// <summary>
        /// A null result from Run is the failure the plan test expects to stop the event before its
        /// tasks run.
        /// </summary>
        public override SchedulerGroupAction Run() => null;
        public override SchedulerGropActionCalcResult ConfirmCompletion() => new();
        public override void LoadFromJsonString(string json) { }
        public override string SaveToJsonString() => "";
    }

    /// <summary>
    /// A plan; its calibration engine takes the auth and DB addresses from the command line when it
    /// is made, and nothing answers there.
    /// </summary>
    private static Rennodex.Panel.Aggregator.Scheduler.Model.Scheduler NewScheduler()
    {
        // CommandLine keeps its arguments in a private static dictionary, reached here by
        // reflection and shared by every test in the process.
        var parameters = (Dictionary<string, string>)typeof(CommandLine)
            .GetField("Params", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        // TryAdd keeps any value already put there by another test, so calling NewScheduler more
        // than once changes nothing.
        parameters.TryAdd("auth_url", "http://127.0.0.1:9");
        parameters.TryAdd("db_url", "http://127.0.0.1:9");
        return new Rennodex.Panel.Aggregator.Scheduler.Model.Scheduler();
    }

    [Fact]
    public void AFailedGroupActionStopsThePlanBeforeTheEventsTasksRun()
    {
        var runs = 0;
        // The count is taken with Interlocked because the work runs on an engine worker, not on
        // the test thread.
        var task = new ServiceTask(() => { Interlocked.Increment(ref runs); return true; }) { IsActive = true };
        // The task refers to the action by the same string FailingAction.Id returns, which ties it
        // to the event's action.
        task.GroupActions.Add(nameof(FailingAction));
        var schedulerEvent = new SchedulerEvent();
        schedulerEvent.GroupActions.Add(new FailingAction());
        schedulerEvent.Tasks.Add(task);
        // The event joins a plan so that the action's failure has a plan to stop.
        var scheduler = NewScheduler();
        scheduler.Events.Add(schedulerEvent);

        // Start runs on a pool thread, so a hang shows up as a failed 30-second Wait instead of a
        // blocked test run.
        var run = Task.Run(() => schedulerEvent.Engine.Start());

        Assert.True(run.Wait(TimeSpan.FromSeconds(30)), "the event engine did not return");
        // A count of 0 shows the task's sync point was never entered, and the status check shows
        // the task engine did not complete it either.
        Assert.Equal(0, runs);
        Assert.NotEqual(SchedulerTaskStatus.Finished, task.Status);
    }

    [Fact]
    public void APlanPausedBetweenEventsResumes()
    {
        var scheduler = NewScheduler();
        // Busy and paused together stand for a plan paused between events; Start is then expected
        // to clear IsPaused.
        scheduler.IsBusy = true;
        scheduler.IsPaused = true;

        scheduler.Engine.Start();

        Assert.False(scheduler.IsPaused);
    }

    [Fact]
    public void AnEventRunsItsTaskThroughTheTaskEngineAndFinishes()
    {
        var runs = 0;
        var task = new ServiceTask(() => { Interlocked.Increment(ref runs); return true; }) { IsActive = true };
        var schedulerEvent = new SchedulerEvent();
        schedulerEvent.Tasks.Add(task);

        var run = Task.Run(() => schedulerEvent.Engine.Start());

        Assert.True(run.Wait(TimeSpan.FromSeconds(30)), "the event engine did not finish");
        // One call matches the single cycle step GetNextCycleStep offers while _steps is still 0
        // from construction.
        Assert.Equal(1, runs);
        Assert.Equal(SchedulerTaskStatus.Finished, task.Status);
        Assert.Equal(SchedulerEventStatus.Finished, schedulerEvent.Status);
    }

    [Fact]
    public void AStoppedTaskStartedAgainEndsItsOldWorkerAndFinishesTheNewRun()
    {
        var firstRunEntered = new ManualResetEventSlim();
        // Never set, so the first worker can leave its point only by being interrupted.
        var neverReleased = new ManualResetEventSlim();
        var calls = 0;
        var task = new ServiceTask(() =>
        {
            // Only the first call blocks; the second one, from the restarted run, returns true at
            // once.
            if (Interlocked.Increment(ref calls) == 1)
            {
                firstRunEntered.Set();
                neverReleased.Wait();
            }
            return true;
        }) { IsActive = true };
        var finishes = 0;
        // OnFinish is counted per worker, so a count of 2 later means both the old and the new
        // worker ended.
        task.Engine.OnFinish += _ => Interlocked.Increment(ref finishes);

        task.Engine.Start();
        Assert.True(firstRunEntered.Wait(TimeSpan.FromSeconds(10)));
        // Stop arrives while the worker is blocked in its point, which leaves the task in
        // Interrupting rather than finished.
        task.Engine.Stop();
        Assert.Equal(SchedulerTaskStatus.Interrupting, task.Status);

        // Resets the cycle counter so the new run gets its one step again; ServiceTask ignores the
        // event argument.
        task.PrepareToNextAnalysis(null);
        task.Engine.Start();

        // Both workers end: the old one interrupted in its point, the new one after its run.
        Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref finishes) == 2, TimeSpan.FromSeconds(20)));
        // Two calls: one blocked entry from the old run and one from the new run.
        Assert.Equal(2, calls);
        // Status is polled with its own timeout, so the check does not depend on it being set
        // before the last OnFinish.
        Assert.True(SpinWait.SpinUntil(() => task.Status == SchedulerTaskStatus.Finished, TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public void AStoppedTasksOldWorkerEndingLeavesTheNewRunBusy()
    {
        var firstRunEntered = new ManualResetEventSlim();
        var secondRunEntered = new ManualResetEventSlim();
        var release = new ManualResetEventSlim();
        var calls = 0;
        var task = new ServiceTask(() =>
        {
            (Interlocked.Increment(ref calls) == 1 ? firstRunEntered : secondRunEntered).Set();
            // Both runs block on release, so the new run is still inside its point when the old
            // worker ends.
            release.Wait();
            return true;
        }) { IsActive = true };
        var finishes = 0;
        task.Engine.OnFinish += _ => Interlocked.Increment(ref finishes);
        task.Engine.Start();
        Assert.True(firstRunEntered.Wait(TimeSpan.FromSeconds(10)));
        task.Engine.Stop();
        task.PrepareToNextAnalysis(null);

        task.Engine.Start();

        Assert.True(secondRunEntered.Wait(TimeSpan.FromSeconds(10)));
        // The old worker is interrupted in its point and ends while the new run still works.
        Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref finishes) == 1, TimeSpan.FromSeconds(10)));
        // WaitOne(0) polls the Finished handle without blocking; it must still be unset, because
        // the old worker's end must not mark the new run done.
        Assert.False(task.Engine.Finished.WaitOne(0));
        Assert.Equal(SchedulerTaskStatus.Processing, task.Status);
        // Releasing lets the new run's point return true, after which Finished is signalled and
        // the status becomes Finished.
        release.Set();
        Assert.True(task.Engine.Finished.WaitOne(TimeSpan.FromSeconds(10)));
        Assert.Equal(SchedulerTaskStatus.Finished, task.Status);
    }

    /// <summary>
    /// A chromatograph that expects a start-up blow-down on every channel.
    /// </summary>
    private class BlowDownInstrument : TestInstrument, IStartUpBlowingSupport
    {
        /// <summary>
        /// Set on the first question, so the test knows the pre-run reached the blow-down check
        /// before it stops the task.
        /// </summary>
        public ManualResetEventSlim Asked { get; } = new();
        /// <summary>
        /// Answering true for any channel makes the pre-run wait for a blow-down that never comes,
        /// until the task is stopped.
        /// </summary>
        public bool IsBlowingExpected(int startChannel) { Asked.Set(); return true; }
    }

    /// <summary>
    /// A settable property bag used as the analysis task's PeripheralSettings, with every value
    /// left at its default.
    /// </summary>
    private class PeripheralSettings : IPeripheralSettings
    {
        public string ModeState { get; set; }
        public string AnalysisState { get; set; }
        public int StartChannel { get; set; }
        public int VialNumber { get; set; }
        public double Volume { get; set; }
        public double AnalysisTime { get; set; }
    }

    /// <summary>
    /// An aggregator made as the aggregator manager makes it; its instruments come from plugins, so
    /// the stand-in is added after.
    /// </summary>
    private static Rennodex.Panel.Instrument.Aggregator.Aggregator NewAggregator(IInstrument instrument)
    {
        NewScheduler(); // sets the addresses the scheduler manager's plan takes
        // The Aggregator constructor that takes a profile is non-public, so
        // Activator.CreateInstance binds it with NonPublic | Instance; the profile is named after
        // the instrument type.
        var aggregator = (Rennodex.Panel.Instrument.Aggregator.Aggregator)Activator.CreateInstance(
            typeof(Rennodex.Panel.Instrument.Aggregator.Aggregator), BindingFlags.NonPublic | BindingFlags.Instance, null,
            new object[] { new AggregatorProfile { Name = instrument.GetType().Name } }, null)!;
        // The instrument is put in the engine's table under a fresh InstrumentInfo and is not
        // connected.
        aggregator.Engine.Instruments[new InstrumentInfo()] = instrument;
        return aggregator;
    }

    /// <summary>
    /// Passes an empty instrument list and the profile name twice, the same arguments the licence
    /// test's aggregator initializer uses.
    /// </summary>
    private static SchedulerManager NewManager(Rennodex.Panel.Instrument.Aggregator.Aggregator aggregator) =>
        new(aggregator.Engine, new ObservableCollection<InstrumentInfo>(), aggregator.Profile.Name, aggregator.Profile.Name, aggregator.Profile.Storage);

    [Fact]
    public void ThePreRunWaitsForTheBlowDownAnInstrumentExpects()
    {
        var instrument = new BlowDownInstrument();
        using var aggregator = NewAggregator(instrument);
        var manager = NewManager(aggregator);
        var task = new AnalysisTask { PeripheralSettings = new PeripheralSettings() };
        // Relies on the manager's plan already holding an event at index 0.
        manager.Scheduler.Events[0].Tasks.Add(task);

        // PreRunMethod blocks while it waits for the blow-down, so it runs on a pool thread while
        // the test stops the task.
        var preRun = Task.Run(() => task.PreRunMethod(false));

        Assert.True(instrument.Asked.Wait(TimeSpan.FromSeconds(10)), "the instrument was not asked about blow-down");
        // The task has no peripheral device, so its own stop handler fails once the stop is flagged.
        Assert.Throws<NullReferenceException>(() => task.Engine.Stop());
        Assert.True(preRun.Wait(TimeSpan.FromSeconds(10)));
        // A pre-run ended by the stop returns false.
        Assert.False(preRun.Result);
    }

    /// <summary>
    /// An MSD whose diagnostics report one failed item.
    /// </summary>
    private class FailingDiagnosticsMsd : TestInstrument, IMSDInstrument
    {
        public bool Cancelled { get; private set; }
        public event Action<MsdQueueEvent> QueueProgress;
        public void RunDiagnostics()
        {
            // An Item event naming one failed item, then a Queue event; both fire synchronously
            // inside RunDiagnostics.
            QueueProgress?.Invoke(new MsdQueueEvent(MsdQueueEventCategory.Item, "") { Item = new MsdQueueEventItem { Name = "Vacuum" } });
            QueueProgress?.Invoke(new MsdQueueEvent(MsdQueueEventCategory.Queue, ""));
        }
        /// <summary>
        /// Records the call that stopping the plan is expected to make.
        /// </summary>
        public void CancelQueue() => Cancelled = true;
        public bool IsLocked { get; set; }
        public event Action<IMSDInstrument, object> ScanBuilded;
        public event Action<IMSDInstrument, string> MethodReceived;
        public object MsdSettings => null;
        public object DeviceMethod => null;
        public MSDType MSDType => default;
        public string GetMethod() => "";
        public void SetMethod(string uiMethod) { }
        public string[] GetCalibrations() => [];
        public void StopMsd() { }
        public KeyValuePair<string, string>[] GetQueues() => [];
        public string GetUiMode(string source) => "";
        public string[] GetTunes() => [];
        public TuneDummy GetTune(string tuneName) => null;
        public void RunQueue(string autoTune, int[] excludes = null) { }
        public MsdQueueEventItem[] GetQueue(string name) => [];
        public MsdConfigInfo GetConfig() => null;
        public void StartVacuumInterlock() { }
        public int GetCathodeActivity() => 0;
        public void SetCathodeActivity(int cathode) { }
        public bool IsTuneRunning => false;
        public object MrmWritable => null;
        public double ScanDelay => 0;
        public object MsdMode => null;
        public object OriginalMethod => null;
    }

    [Fact]
    public void AFailedMsdDiagnosticsStopsThePlanWhenItsTroubleActionSaysSo()
    {
        var msd = new FailingDiagnosticsMsd();
        using var aggregator = NewAggregator(msd);
        var manager = NewManager(aggregator);
        // StopSequence is the trouble action under test, the one the test name says stops the plan
        // when diagnostics fail.
        var task = new MsdSetupTask { SetupAction = MsdSetupAction.Diagnostics, TroubleAction = TroubleAction.StopSequence };
        manager.Scheduler.Events[0].Tasks.Add(task);

        // The diagnostics point's Work is called directly on the test thread, with no engine, and
        // is expected to return true.
        Assert.True(task.SyncPoints.Single(p => p.Id == "{5a81026a-fa91-489b-a674-6a6d3b93f798}").Work());

        // Stopping the plan stops its tasks, and the MSD task cancels the MSD's queue.
        Assert.True(msd.Cancelled);
    }

    [Fact]
    public void ASectionWithACommandAParamReadAndAVacuumSummaryIsSavedAndLoadedBack()
    {
        var section = new ProcessingSection { Name = "s" };
        section.Items.Add(new ChromatographCommandProcessingItem { Command = ChromatographCommand.Ignition });
        section.Items.Add(new GetParamValueProcessingItem { VariableId = "v" });
        section.Items.Add(new TestVacuumSummarizingProcessingItem { WorkMode = TestVacuumSummarizingWorkMode.Manual });
        // The serializer is made for the base section type; the IsType checks below show each item
        // still comes back as its own derived type.
        var serializer = new XmlSerializer(typeof(ProcessingSection));
        var xml = new StringWriter();

        serializer.Serialize(xml, section);
        var loaded = (ProcessingSection)serializer.Deserialize(new StringReader(xml.ToString()))!;

        Assert.Equal(ChromatographCommand.Ignition, Assert.IsType<ChromatographCommandProcessingItem>(loaded.Items[0]).Command);
        Assert.Equal("v", Assert.IsType<GetParamValueProcessingItem>(loaded.Items[1]).VariableId);
        Assert.Equal(TestVacuumSummarizingWorkMode.Manual, Assert.IsType<TestVacuumSummarizingProcessingItem>(loaded.Items[2]).WorkMode);
    }

    [Fact]
    public void ASecondConnectClosesTheLinkTheFirstOpened()
    {
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            // Address packs the four loopback bytes into a UInt32 in the machine's byte order via
            // BitConverter.
            var info = new InstrumentInfo { ConnectionParameters = new ConnectionParameters
            {
                ConnectionType = ConnectionType.Tcp,
                Address = BitConverter.ToUInt32(IPAddress.Loopback.GetAddressBytes()),
                Port = ((IPEndPoint)listener.LocalEndpoint).Port
            } };
            using var manager = new DirectPeripheralManager(new ObservableCollection<InstrumentInfo> { info }, null!, null!);
            manager.Connect();
            var first = listener.AcceptTcpClientAsync();
            Assert.True(first.Wait(TimeSpan.FromSeconds(10)));
            // The second Connect must open a new link, seen as a second accepted client.
            manager.Connect();
            Assert.True(listener.AcceptTcpClientAsync().Wait(TimeSpan.FromSeconds(10)));

            // The first link ends after its probe; without a close the read times out.
            var stream = first.Result.GetStream();
            // With a 5000 ms timeout, a link left open makes Read throw and fail the test; a
            // closed link ends the loop when Read returns 0.
            stream.ReadTimeout = 5000;
            while (stream.Read(new byte[64]) > 0) { }
        }
        finally
        {
            // Stopping the listener in finally frees the port even when an assertion fails.
            listener.Stop();
        }
    }
}
