/*
 * Runs a built panel process in Slave mode against a loopback TCP listener that plays an HPLC
 * detector, writes one detector frame and polls the aggregator hub until the matching parameter
 * appears. Each test calls StartSlave first: it writes a one-instrument profile into the temp data
 * directory, launches the process, waits for the plugin to connect and opens the hub client.
 * WaitForParam then uses that hub client and the shared instrument's Id and Index. Dispose stops
 * the hub, process, listener and license server, then deletes the data directory.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.CommonPM3;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Tests.Panel3;
using Xunit;
using Flr = Rennodex.Panel.HPLC.Pm3Based.FLR;
using Pda = Rennodex.Panel.HPLC.Calnoren.PDA;

namespace Rennodex.Tests.Plugins;

/// <summary>
/// Runs an HPLC detector plugin as a profile runs it: the built panel in Slave mode, whose profile
/// holds the one instrument, pointed at a listener on 127.0.0.1 that stands for the detector.
/// </summary>
[Collection(nameof(Panel3ServerTests))]
public sealed class HplcDetectorSlaveTests : IDisposable
{
    private readonly string _dataDir = Directory.CreateTempSubdirectory("hplc-slave-").FullName;
    private readonly Rennodex.Stubs.LicenseServer.LicenseServer _licenseServer = new(Panel3ServerTests.FreePort());
    /// <summary>
    /// Port 0 lets the OS pick a free port; StartSlave reads the bound port back from
    /// LocalEndpoint.
    /// </summary>
    private readonly TcpListener _detector = new(IPAddress.Loopback, 0);
    /// <summary>
    /// StartSlave fills in its plugin id and connection settings; WaitForParam sends its Id and
    /// Index.
    /// </summary>
    private readonly InstrumentInfo _instrument = new() { Name = "Detector" };
    /// <summary>
    /// Stays null until StartSlave runs, which is why Dispose uses null-conditional calls.
    /// </summary>
    private Panel3ServerTests.PanelProcess _slave;
    private Panel3ServerTests.HubClient _hub;

    public HplcDetectorSlaveTests()
    {
        _licenseServer.Start();
        // Started before StartSlave so the port exists when it is written into the profile and the
        // plugin finds a listener.
        _detector.Start();
    }

    /// <summary>
    /// The FLR speaks PM3: its start channel's stage in a status frame becomes the H1 Stage param.
    /// </summary>
    [Fact]
    public async Task Flr_StatusFrameFromTheDetector_ShowsAsParam()
    {
        using var device = await StartSlave(Flr.Plugin.Id);

        using var command = new MemoryStream();
        // The command is serialized into a memory stream first, because FrameProcessor frames a
        // finished byte array.
        new CommandSerializer().WriteCommand(new Command
        {
            Device = new Device { Id = "H", Number = 1 },
            Param = new Rennodex.Panel.CommonPM3.Param { Id = "Stage", Type = ParamType.Measured },
            Data = new Data { Type = DataType.IntegerAsString, Item = (int)InstrumentStage.Ready }
        }, command);
        var frame = new FrameProcessor().CreatePacket(command.ToArray());
        // CreatePacket returns an ArraySegment, so only its Offset/Count range is written.
        device.GetStream().Write(frame.Array!, frame.Offset, frame.Count);

        var stage = await WaitForParam("H", 1, "Stage");
        // The stage was sent as IntegerAsString, so Measured is compared with the enum's integer
        // as text.
        Assert.Equal(((int)InstrumentStage.Ready).ToString(), stage.GetProperty("Measured").ToString());
    }

    /// <summary>
    /// The Calnoren PDA sends fixed 824-byte frames; a system status frame (code 0x26) carries the
    /// deuterium lamp's use time first, right behind the 24-byte header.
    /// </summary>
    [Fact]
    public async Task CalnorenPda_StatusFrameFromTheDetector_ShowsAsParams()
    {
        using var device = await StartSlave(Pda.Plugin.Id);

        // The frame starts all zero; only the type code and the lamp time are filled in.
        var frame = new byte[Pda.HeaderPacket.FrameSize];
        BitConverter.GetBytes(0x26u).CopyTo(frame, 0);
        // A 4-byte float at offset 24, directly after the header.
        BitConverter.GetBytes(1234f).CopyTo(frame, 24);
        device.GetStream().Write(frame);

        var useTime = await WaitForParam(Pda.Instrument.ID, 1, "DeuteriumLampUseTime");
        Assert.Equal("1234", useTime.GetProperty("Measured").ToString());
    }

    /// <summary>
    /// Writes the profile, starts the Slave for it and returns the detector's side of the
    /// connection that the plugin opens.
    /// </summary>
    private async Task<TcpClient> StartSlave(string pluginId)
    {
        _instrument.PluginId = pluginId;
        // Loopback bytes {127,0,0,1} read by ToInt32 on a little-endian host give 0x0100007F, then
        // cast to uint.
        _instrument.ConnectionSettings = Serializer.SerializeToStrig(new ConnectionParameters
        {
            ConnectionType = ConnectionType.Tcp,
            Address = (uint)BitConverter.ToInt32(IPAddress.Loopback.GetAddressBytes(), 0),
            Port = ((IPEndPoint)_detector.LocalEndpoint).Port
        });
        // The "N" format gives 32 hex digits with no dashes; the same Id names the .apf file and
        // is passed as ProfileId, so the process finds its profile.
        var profile = new AggregatorProfile { Id = Guid.NewGuid().ToString("N"), Name = "HPLC", StartChannelsCount = 1 };
        profile.Instruments.Add(_instrument);
        profile.Sessions.Add(new AggregatorSession { AnalysisTime = 1 });
        // SerializeToFile needs the AggregatorProfiles folder to exist under data_dir.
        Directory.CreateDirectory(Path.Combine(_dataDir, "AggregatorProfiles"));
        profile.SerializeToFile(Path.Combine(_dataDir, "AggregatorProfiles", profile.Id + ".apf"));

        // The panel's own server port, used again below for the hub URL.
        var port = Panel3ServerTests.FreePort();
        _slave = Panel3ServerTests.PanelProcess.Start(Panel3ServerTests.PanelProcess.ProgramFolder(), new[]
        {
            $"ProfileId={profile.Id}", $"Port={port}", $"data_dir={_dataDir}", $"anl_url={_licenseServer.Url}",
            $"auth_url=http://127.0.0.1:{Panel3ServerTests.FreePort()}", $"msg_url=http://127.0.0.1:{Panel3ServerTests.FreePort()}/ws/pnl",
            "/UnCloseable",
        });
        var connected = _detector.AcceptTcpClientAsync();
        // If the 60 s delay wins, the assertion fails and shows the process output.
        Assert.True(connected == await Task.WhenAny(connected, Task.Delay(60000)), "The plugin did not connect:\n" + _slave.Output);
        // Waits for the panel's HTTP server to answer before the hub connects to it.
        await _slave.GetString("/ServerInfo");
        _hub = await Panel3ServerTests.HubClient.Connect($"http://127.0.0.1:{port}/aggregator");
        // The accept task has completed here, so Result does not block.
        return connected.Result;
    }

    private async Task<JsonElement> WaitForParam(string deviceId, int deviceNumber, string id)
    {
        var param = new { InstrumentId = _instrument.Id, InstrumentIndex = _instrument.Index, DeviceId = deviceId, DeviceNumber = deviceNumber, Id = id };
        var deadline = DateTime.UtcNow.AddSeconds(20);
        (JsonElement Result, string Error) found;
        // Polls every 250 ms until the result is a JSON object or 20 s have passed; any other
        // value kind means the parameter is not there yet.
        while ((found = await _hub.Invoke("GetParameter", param)).Result.ValueKind != JsonValueKind.Object && DateTime.UtcNow < deadline)
            await Task.Delay(250);
        // The last poll decides; the message carries the hub's error and the process output.
        Assert.True(found.Result.ValueKind == JsonValueKind.Object, $"{deviceId}{deviceNumber} {id} not received: {found.Error}\n{_slave.Output}");
        return found.Result;
    }

    public void Dispose()
    {
        _hub?.Dispose();
        _slave?.Dispose();
        _detector.Stop();
        _licenseServer.Dispose();
        // Errors from deleting the data directory are swallowed so cleanup never fails the test.
        try { Directory.Delete(_dataDir, true); } catch { }
    }
}
