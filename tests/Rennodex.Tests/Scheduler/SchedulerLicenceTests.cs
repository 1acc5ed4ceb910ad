using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Stubs.LicenseServer;
using Xunit;

namespace Rennodex.Tests.Scheduler;

/// <summary>
/// The scheduler joined to the aggregator the way the panel joins it (the aggregator initializer
/// makes the SchedulerManager over the aggregator's engine and storage). Its Start asks the licence
/// server about the licence-dependent instruments; the licence server stand-in refuses.
/// </summary>
public class SchedulerLicenceTests
{
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// The panel reads anl_url from its command line; the test gives it the stand-in's address.
    /// </summary>
    private static void SetCommandLine(string key, string value)
    {
        var parameters = (Dictionary<string, string>)typeof(CommandLine)
            .GetField("Params", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        parameters[key] = value;
    }

    [Fact]
    public void StartDoesNotRunThePlanWhenTheLicenceServerRefusesTheInstrument()
    {
        var licenceServer = new LicenseServer(FreePort());
        licenceServer.Start();
        SetCommandLine("anl_url", licenceServer.Url);
        // The scheduler's calibration engine takes the auth and DB addresses when it is made;
        // nothing answers there.
        SetCommandLine("auth_url", $"http://127.0.0.1:{FreePort()}");
        SetCommandLine("db_url", $"http://127.0.0.1:{FreePort()}");

        var profile = new AggregatorProfile { Name = "Scheduler licence" };
        profile.Instruments.Add(new InstrumentInfo
        {
            PluginId = "MSD",
            Name = "MSD",
            IsActive = true,
            // Nothing listens there: the instrument stays disconnected.
            ConnectionParameters = new ConnectionParameters
            {
                Address = BitConverter.ToUInt32(IPAddress.Loopback.GetAddressBytes(), 0),
                Port = FreePort()
            }
        });

        SchedulerManager manager = null;
        AggregatorManager.Instance.AggregatorInitializer = aggregator =>
            aggregator.Scheduler = manager = new SchedulerManager(aggregator.Engine,
                new ObservableCollection<InstrumentInfo>(), aggregator.Profile.Name, aggregator.Profile.Name, aggregator.Profile.Storage);
        AggregatorManager.Instance.Connect(profile);
        try
        {
            Assert.NotNull(manager);
            var msd = AggregatorManager.Instance.ActiveAggregator.Engine.Instruments.Values.OfType<IMSDInstrument>().Single();

            manager.Start();

            Assert.False(manager.IsBusy);
            Assert.False(manager.Scheduler.IsBusy);
            Assert.True(msd.IsLocked);
        }
        finally
        {
            AggregatorManager.Instance.Disconnect();
            AggregatorManager.Instance.AggregatorInitializer = null;
            licenceServer.Dispose();
        }
    }
}
