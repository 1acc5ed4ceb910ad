/*
 * Runs PowerMonitorServer in process with a presenter that always reports a UPS on battery at 40%.
 * It checks that the process-wide PowerMonitorClient first receives that state. Once settings
 * enable shutdown at 50% with no timeout, the client must also receive the shutdown command. The
 * settings file is deleted before the server opens and after it closes, so each run starts without
 * stored settings.
 */
using System.Collections.Concurrent;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.PowerTools;
using Rennodex.PowerTools.Model;
using Rennodex.PowerTools.UpsClients;
using Rennodex.Tests.Panel3;
using Xunit;

namespace Rennodex.Tests.Power;

/// <summary>
/// PowerMonitorServer on 127.0.0.1:50555 (its fixed port) and the process-wide PowerMonitorClient.
/// </summary>
[Collection(nameof(Panel3ServerTests))]
public class PowerMonitorTests : IDisposable
{
    private class Presenter : IUPSDataPresenter
    {
        public UPS UPS { get; } = new UPS { IsBatteryPresent = true, IsPowerOn = false, Percentage = 40 };
    }

    private static readonly string SettingsFile = Path.Combine(PathHelper.GetAppFolder(), "PowerMonitorSettings.xml");
    private readonly PowerMonitorServer _server;

    public PowerMonitorTests()
    {
        File.Delete(SettingsFile);
        // The factory ignores its argument and returns a new Presenter on each call.
        _server = new PowerMonitorServer(_ => new Presenter());
        _server.Open();
    }

    public void Dispose()
    {
        _server.Close();
        File.Delete(SettingsFile);
    }

    [Fact]
    public void ClientGetsTheUpsStateAndTheShutdownCommand()
    {
        var states = new BlockingCollection<UPS>();
        var shutdown = new ManualResetEventSlim();
        var client = PowerMonitorClient.Instance;
        client.UPSChanged += states.Add;
        client.OnShutdown += _ => shutdown.Set();

        UPS ups;
        // Skips any state without a battery and takes the first one that has one; each TryTake
        // waits up to 10 s.
        do
        {
            Assert.True(states.TryTake(out ups, 10000), "no UPS state from the server");
        }
        while (!ups.IsBatteryPresent);
        Assert.False(ups.IsPowerOn);
        Assert.Equal(40, ups.Percentage);
        // No shutdown may come before shutdown is enabled.
        Assert.False(shutdown.IsSet);

        // On battery at 40% <= 50%: with no waiting time the server orders the shutdown on its next round.
        client.Settings = new PowerSettings { IsEnabled = true, Percentage = 50, ShutdownTimeOut = 0 };
        Assert.True(shutdown.Wait(10000), "no shutdown command");
        // Assigning Settings must store them in the settings file.
        Assert.True(File.Exists(SettingsFile));
    }
}
