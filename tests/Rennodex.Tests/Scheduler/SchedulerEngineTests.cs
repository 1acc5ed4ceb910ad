using System.Collections.ObjectModel;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Aggregator.Scheduler.Proxy;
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
        private readonly ObservableCollection<SchedulerSyncPoint> _points = new();
        private int _steps;

        public ServiceTask(Func<bool?> work)
        {
            Point = new SchedulerSyncPoint { Id = "work", Name = "work", Work = work };
            _points.Add(Point);
        }

        public SchedulerSyncPoint Point { get; }
        public override string Id => nameof(ServiceTask);
        public override string Name => nameof(ServiceTask);
        public override bool GetNextCycleStep() => _steps++ == 0;
        public override void PrepareToNextAnalysis(SchedulerEvent @event) => _steps = 0;
        public override void Initialize() { }
        protected override ObservableCollection<SchedulerSyncPoint> InternalSyncPoints => _points;
        public override SchedulerTask CreateInstance() => throw new NotSupportedException();
        public override void Dispose() { }
        public override SchedulerTaskProxy GetTaskProxy() => throw new NotSupportedException();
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
        Assert.Equal(1, runs);
        Assert.Equal(SchedulerTaskStatus.Finished, task.Status);
        Assert.Equal(SchedulerEventStatus.Finished, schedulerEvent.Status);
    }

    [Fact]
    public void AStoppedTaskStartedAgainEndsItsOldWorkerAndFinishesTheNewRun()
    {
        var firstRunEntered = new ManualResetEventSlim();
        var neverReleased = new ManualResetEventSlim();
        var calls = 0;
        var task = new ServiceTask(() =>
        {
            if (Interlocked.Increment(ref calls) == 1)
            {
                firstRunEntered.Set();
                neverReleased.Wait();
            }
            return true;
        }) { IsActive = true };
        var finishes = 0;
        task.Engine.OnFinish += _ => Interlocked.Increment(ref finishes);

        task.Engine.Start();
        Assert.True(firstRunEntered.Wait(TimeSpan.FromSeconds(10)));
        task.Engine.Stop();
        Assert.Equal(SchedulerTaskStatus.Interrupting, task.Status);

        task.PrepareToNextAnalysis(null);
        task.Engine.Start();

        // Both workers end: the old one interrupted in its point, the new one after its run.
        Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref finishes) == 2, TimeSpan.FromSeconds(20)));
        Assert.Equal(2, calls);
        Assert.True(SpinWait.SpinUntil(() => task.Status == SchedulerTaskStatus.Finished, TimeSpan.FromSeconds(5)));
    }
}
