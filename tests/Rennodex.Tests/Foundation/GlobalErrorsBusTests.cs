using System.Reflection;
using Rennodex.GlobalError.Storage;
using Xunit;

namespace Rennodex.Tests.Foundation;

public class GlobalErrorsBusTests
{
    // A channel the program's four buses (0..3) never use, so the test leaves their files alone.
    private const int TestChannel = 9;

    // The program gets its buses from GlobalErrorsBuses.Instance; the constructor is internal.
    private static GlobalErrorsBus CreateBus() =>
        (GlobalErrorsBus)Activator.CreateInstance(typeof(GlobalErrorsBus), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { TestChannel }, null);

    [Fact]
    public void FlagsSetByOneBusAreSeenByAnother()
    {
        using var writer = CreateBus();
        using var reader = CreateBus();
        var panel = (uint)Random.Shared.Next(1, int.MaxValue);
        var analytic = writer.Analytic + 1;

        writer.Panel = panel;
        writer.Analytic = analytic;

        var deadline = DateTime.Now.AddSeconds(10);
        while ((reader.Panel != panel || reader.Analytic != analytic) && DateTime.Now < deadline)
            Thread.Sleep(100);
        Assert.Equal(panel, reader.Panel);
        Assert.Equal(analytic, reader.Analytic);
        Assert.Equal(writer.AnalogTransmitter, reader.AnalogTransmitter);
    }

    [Fact]
    public void ABusIsCreatedWhileAnotherProcessHoldsTheFile()
    {
        using var first = CreateBus();
        using var held = new ManualResetEventSlim();
        using var release = new ManualResetEventSlim();
        // Another process holding the file's mutex longer than the bus waits for it.
        var holder = new Thread(() =>
        {
            using var mutex = new Mutex(false, "errors_ch" + TestChannel);
            mutex.WaitOne();
            held.Set();
            release.Wait();
            mutex.ReleaseMutex();
        });
        holder.Start();
        held.Wait();
        try
        {
            using var second = CreateBus();
            Assert.Equal(TestChannel, second.Channel);
        }
        finally
        {
            release.Set();
            holder.Join();
        }
    }

    [Fact]
    public void AReadDuringASetDoesNotBringBackTheOldValue()
    {
        using var bus = CreateBus();
        var panel = bus.Panel + 1;
        var read = typeof(GlobalErrorsBus).GetMethod("Read", BindingFlags.NonPublic | BindingFlags.Instance);
        var reader = new Thread(() => read.Invoke(bus, new object[] { null }));
        var setter = Thread.CurrentThread;
        // The timer's read comes while the setter has changed the value but not yet written it.
        bus.PropertyChanged += (s, e) =>
        {
            if (Thread.CurrentThread == setter && reader.ThreadState == ThreadState.Unstarted)
            {
                reader.Start();
                reader.Join(2000);
            }
        };

        bus.Panel = panel;
        reader.Join();

        Assert.Equal(panel, bus.Panel);
    }
}
