/*
 * Drives PromiseLib chains. ResolveWait starts a chain, Then passes each result on, Catch receives
 * a failure, Finally runs after a step, and Run with WaitFinishWhile starts the chain and waits.
 * The tests check how results are passed, how an error skips later steps, PromiseUtils.All's error
 * map, and that Abort stops later steps and runs Finally once.
 */
using PromiseLib;
using Xunit;

namespace Rennodex.Tests.Foundation;

public class PromiseTests
{
    [Fact]
    public void ChainPassesEachResultToTheNextStep()
    {
        var result = 0;

        // 2 times 3 gives 6.
        PromiseUtils.ResolveWait(() => 2).Then(x => x * 3).Then(x => { result = x; }).Run().WaitFinishWhile();

        Assert.Equal(6, result);
    }

    [Fact]
    public void ErrorSkipsLaterStepsAndReachesCatch()
    {
        Exception caught = null;
        var laterStepRan = false;

        // The int type argument is needed because the lambda only throws, so there is no result
        // type to infer.
        PromiseUtils.ResolveWait<int>(() => throw new InvalidOperationException("bad"))
            .Then(x => { laterStepRan = true; })
            .Catch(e => caught = e)
            .Run().WaitFinishWhile();

        Assert.False(laterStepRan);
        Assert.Equal("bad", Assert.IsType<InvalidOperationException>(caught).Message);
    }

    [Fact]
    public void AllReportsErrorsByIndex()
    {
        Exception caught = null;

        // The throwing function is at index 1, so that is the only key in ExceptionDic.
        PromiseUtils.All(new Func<int>[] { () => 1, () => throw new ArgumentException("second"), () => 3 })
            .Catch(e => caught = e)
            .WaitFinishWhile();

        var all = Assert.IsType<AllException>(caught);
        Assert.Equal(new[] { 1 }, all.ExceptionDic.Keys);
    }

    [Fact]
    public void AbortOfFirstStepStopsTheNextStep()
    {
        var gate = new ManualResetEventSlim(false);
        var nextRan = false;
        // The gate keeps the first step busy so that Abort comes while it runs.
        var first = PromiseUtils.ResolveWait(() => { gate.Wait(); return 2; });
        var next = first.Then(x => { nextRan = true; });

        next.Run();
        first.Abort();
        gate.Set();
        next.WaitFinishWhile();

        Assert.False(nextRan);
    }

    [Fact]
    public void AbortRunsFinallyOfAStepOnce()
    {
        var finallies = 0;
        var first = PromiseUtils.ResolveWait(() => 2);
        first.Finally(() => Interlocked.Increment(ref finallies));
        var last = first.Then(x => x + 1).Then(x => x + 1);

        first.Abort();
        last.Run().WaitFinishWhile();
        // This waits up to 500 ms for a second Finally call, so a late duplicate would still be
        // counted.
        SpinWait.SpinUntil(() => finallies > 1, 500);

        Assert.Equal(1, finallies);
    }
}
