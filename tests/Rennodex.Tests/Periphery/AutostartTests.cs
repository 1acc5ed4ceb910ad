/*
 * Tests the autostart peripheral plugin and SampleInfo. Create builds a device and its settings
 * from Plugin, with a ModeState that fixes start channel 2 and takes the work mode as given. With
 * mode 0, Execute starts the channel through the fake communication, and a refused start comes
 * back as Timeout. With mode 1, Execute only polls the channel's stage until it is Started, and
 * Stop ends the wait with UserInterrupt.
 */
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Periphery.Autostart;
using Xunit;

namespace Rennodex.Tests.Periphery;

public class AutostartTests
{
    private static (IPeripheralDevice device, IPeripheralSettings settings) Create(FakePeripheralCommunication comm, string mode)
    {
        var plugin = new Plugin();
        var device = plugin.GetPeripheralDevice(comm, "x");
        var settings = plugin.GetPeripheralSettings(device);
        // ModeState is built by string concatenation, so mode must be a JSON literal such as "0"
        // or "1".
        settings.ModeState = "{\"StartChannel\":2,\"WorkMode\":" + mode + "}";
        return (device, settings);
    }

    [Fact]
    public void PeripheralPluginManager_FindsAutostartPluginInOutputFolder()
    {
        Assert.IsType<Plugin>(PeripheralPluginManager.Instance[Plugin.ID]);
    }

    [Fact]
    public void Autostart_StartsTheChannelFromModeState_AndRefusalIsTimeout()
    {
        var comm = new FakePeripheralCommunication();
        var (device, settings) = Create(comm, "0");

        var stage = Assert.Single(device.GetStages(settings));
        Assert.Equal(PeripheralExecutionResult.Successful, device.Execute(stage).Result);
        Assert.Equal(new[] { 2 }, comm.StartedChannels);

        comm.StartResult = false;
        Assert.Equal(PeripheralExecutionResult.Timeout, device.Execute(stage).Result);
    }

    [Fact]
    public void StartWaiting_EndsWhenChannelStarts_OrOnStop()
    {
        var comm = new FakePeripheralCommunication();
        var (device, settings) = Create(comm, "1");
        var stage = device.GetStages(settings).Single();
        var polls = 0;
        // The && short-circuits, so polls counts only polls of channel 2: the first two report
        // WaitingStart and the third reports Started.
        comm.Stage = ch => ch == 2 && ++polls > 2 ? GCStages.Started : GCStages.WaitingStart;

        device.Start();
        Assert.Equal(PeripheralExecutionResult.Successful, device.Execute(stage).Result);
        Assert.Empty(comm.StartedChannels);

        comm.Stage = _ => GCStages.WaitingStart;
        // The stage never reaches Started now, so Execute runs on another task and the Stop call
        // from this thread is what ends it.
        var run = Task.Run(() => device.Execute(stage).Result);
        device.Stop();
        Assert.Equal(PeripheralExecutionResult.UserInterrupt, run.Result);
        Assert.False(((IPeripheralBusyDevice)device).IsBusy);
    }
}

public class SampleInfoTests
{
    [Fact]
    public void Deserialize_UnreadableText_ChangesStillSavedBack()
    {
        string? saved = null;
        var sample = Rennodex.Panel.Periphery.Common.SampleInfo.Deserialize("not a sample", xml => saved = xml);

        // Setting a property is what calls the save callback, even though the input text could not
        // be parsed.
        sample.SamplingPlace = "Well 7";

        Assert.Contains("Well 7", saved);
    }
}
