using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Rennodex.GCEmulator.Communication.Helpers;
using Rennodex.GCEmulator.VirtualChromatograph;
using Rennodex.GCEmulator.VirtualChromatograph.ParamsInfo;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.SimplePM3;
using Rennodex.Panel.SimplePM3.Helpers;
using Xunit;

namespace Rennodex.Tests.GCEmulator;

/// <summary>
/// The GC emulator (033) on a free loopback port and the PM3 instrument (037) talking to it; the emulator is one per
/// process, so the tests that use it do not run in parallel.
/// </summary>
[Collection(nameof(GcEmulatorTests))]
public class GcEmulatorTests
{
    private static readonly object Sync = new();
    private static int _port;
    private static bool? _answersDiscovery;

    /// <summary>
    /// The emulator, made once. The UDP discovery port 2011 is fixed and taken by the first emulator of the process:
    /// true when that is this one (another test's virtual chromatograph may have it already).
    /// </summary>
    private static bool EmulatorAnswersDiscovery()
    {
        lock (Sync)
        {
            if (_answersDiscovery == null)
            {
                _answersDiscovery = NetworkUtils.CheckAvailableUdpServerPort(Pm3Searcher.Port);
                _ = Chromatograph.Instance;
            }
            return _answersDiscovery.Value;
        }
    }

    /// <summary>
    /// The emulator with one start channel H1, listening on 127.0.0.1 at a free port.
    /// </summary>
    private static int StartEmulator()
    {
        lock (Sync)
        {
            if (_port != 0)
                return _port;

            EmulatorAnswersDiscovery();

            // The start channel as the shipped parameter descriptions give it, with an analysis of a minute.
            var chromatograph = Chromatograph.Instance;
            var startChannel = new Device(AvailableDevices.Items["H"], 1);
            startChannel.Params["H", 1, "AnalysisTime"].Assigned = 1.0;
            chromatograph.Devices.Add(startChannel);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            chromatograph.CommunicationManager.Ip = IPAddress.Loopback;
            chromatograph.CommunicationManager.Port = _port;
            chromatograph.CommunicationManager.Open();
            return _port;
        }
    }

    private static Instrument ConnectInstrument(int port, ManualResetEventSlim loaded)
    {
        var instrument = new Instrument();
        instrument.AllParametersLoaded += _ => loaded.Set();
        instrument.Connect(new ConnectionParameters
        {
            ConnectionType = ConnectionType.Ethernet,
            Address = (uint)IPAddress.Loopback.Address,
            Port = port
        }.Serialize());
        return instrument;
    }

    [Fact]
    public void InstrumentLoadsEmulatorParamsAndStartsItsAnalysis()
    {
        var port = StartEmulator();
        using var loaded = new ManualResetEventSlim();
        using var instrument = ConnectInstrument(port, loaded);
        var started = new ManualResetEventSlim();
        instrument.Started += (_, e) =>
        {
            if (e.StartChannel == 1)
                started.Set();
        };

        // The emulator sends its parameters 2 s after the connection and ends them with N1CF.
        Assert.True(loaded.Wait(TimeSpan.FromSeconds(15)), "N1CF not received");
        Assert.True(instrument.IsConnected);

        instrument.Start(1);

        Assert.True(started.Wait(TimeSpan.FromSeconds(10)), "H1Stage did not come back as InProgress");
        Assert.Equal(InstrumentStage.InProgress, instrument.Stage[0]);
        Assert.True(instrument.IsOnAnalysis(1));

        instrument.Stop(1);
        Assert.True(SpinWait.SpinUntil(() => !instrument.IsOnAnalysis(1), TimeSpan.FromSeconds(10)), "Stop did not end the analysis");
    }

    [Fact]
    public void ResendDataMakesEmulatorSendAllParamsAgain()
    {
        var port = StartEmulator();
        using var loaded = new ManualResetEventSlim();
        using var instrument = ConnectInstrument(port, loaded);
        Assert.True(loaded.Wait(TimeSpan.FromSeconds(15)), "N1CF not received");

        loaded.Reset();
        instrument.ResendData();

        Assert.True(loaded.Wait(TimeSpan.FromSeconds(10)), "N1ReSendData not answered with the parameters and N1CF");
    }

    [Fact]
    public void SearcherFindsEmulatorThroughUdpDiscovery()
    {
        var answers = EmulatorAnswersDiscovery();
        var found = new ConcurrentBag<ConnectionParameters>();

        // The emulator's UDP answerer binds in its own thread: search until it answers.
        for (var attempt = 0; attempt < 5 && found.IsEmpty; attempt++)
        {
            Pm3Searcher.Search(found.Add, DeviceType.InstrumentPm, false);
            SpinWait.SpinUntil(() => !found.IsEmpty || !Pm3Searcher.IsPm21SearchPending, TimeSpan.FromSeconds(5));
        }

        Assert.NotEmpty(found);
        Assert.All(found, p => Assert.Equal(("PM3", ConnectionType.Ethernet), (p.PluginId, p.ConnectionType)));
        if (answers)
            Assert.Single(found, p => p.Serial == Chromatograph.DefaultSerialNumber);
    }

    [Fact]
    public void PresetDeviceTheEmulatorDoesNotKnow_LeavesTheDeviceBeforeItAsItWas()
    {
        var devices = new Devices();
        using var stream = new MemoryStream(Encoding.UTF8.GetBytes(
            "<Devices><Device Id=\"H\" Number=\"1\"><Param Id=\"AnalysisTime\" Assigned=\"0.25\" Wrong=\"False\" Sendable=\"True\" /></Device>" +
            "<Device Id=\"Unknown\" Number=\"1\"><Param Id=\"AnalysisTime\" Assigned=\"5\" Wrong=\"False\" Sendable=\"True\" /></Device></Devices>"));

        Chromatograph.ReadConfig(stream, devices);

        var startChannel = Assert.Single(devices);
        Assert.Equal(0.25, Convert.ToDouble(startChannel.Params["H", 1, "AnalysisTime"].Assigned));
    }

    [Fact]
    public void ServerPassesReadOfFewBytesToDataReceived()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var server = new Rennodex.GCEmulator.Communication.MultithreadedServer { Ip = IPAddress.Loopback, Port = port };
        var received = new ConcurrentQueue<byte>();
        server.DataReceived += (stream, _) =>
        {
            int b;
            while ((b = stream.ReadByte()) >= 0)
                received.Enqueue((byte)b);
        };
        server.Open();
        try
        {
            using var client = new TcpClient();
            client.Connect(IPAddress.Loopback, port);
            // The tail of a frame (its CRC and end byte) can come in a read of its own.
            client.GetStream().Write(new byte[] { 0x12, 0x34, 0xC1 });

            Assert.True(SpinWait.SpinUntil(() => received.Count == 3, TimeSpan.FromSeconds(5)), "the three bytes did not reach DataReceived");
            Assert.Equal(new byte[] { 0x12, 0x34, 0xC1 }, received.ToArray());
        }
        finally
        {
            server.Close();
        }
    }
}
