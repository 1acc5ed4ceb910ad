/*
 * Drives the MelsaNia GC plugin, the ZensaTia autosampler plugin and the built panel program
 * against a MelsaNiaGc instance on loopback. MelsaNiaPluginTests connects the instrument
 * in-process through Connect. It checks parameters, the oven set point, detector samples,
 * autosampler stages and status-frame parsing. MelsaNiaSlaveTests and MelsaNiaSchedulerTests start
 * panel processes beside a licence server and a sign-in service. They upload a profile pointing at
 * the GC's port, connect a Slave and drive it over REST and the hub. Each waits until an analysis
 * with a signal above its baseline is recorded. Each class's Dispose stops the servers it started.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Rennodex.Panel.Common;
using Rennodex.Panel.MelsaNia;
using Rennodex.Panel.MelsaNia.Communication;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Stubs.MelsaNiaGc;
using Rennodex.Tests.Panel3;
using Rennodex.Tests.Periphery;
using Xunit;
using MelsaNiaPlugin = Rennodex.Panel.MelsaNia.Plugin;

namespace Rennodex.Tests.Plugins;

/// <summary>
/// The MelsaNia plugin's instrument and the ZensaTia autosampler plugin against the MelsaNia GC
/// stand-in on 127.0.0.1.
/// </summary>
public sealed class MelsaNiaPluginTests : IDisposable
{
    /// <summary>
    /// The GC is created with this serial, and the first test expects the instrument to read back
    /// exactly this string.
    /// </summary>
    private const string Serial = "MN-424242";
    /// <summary>
    /// xUnit makes a new class instance per test, so every test gets its own GC, started in the
    /// constructor and disposed in Dispose.
    /// </summary>
    private readonly MelsaNiaGc _gc = new(0, Serial);

    public MelsaNiaPluginTests()
    {
        _gc.Start();
    }

    [Fact]
    public void InstrumentReadsTheSerialAndListsTheFittedDevices()
    {
        using var instrument = Connect();

        Assert.Equal(Serial, instrument.SerialNumber);
        // The O, FID and P devices numbered 1 are expected. The lookup for P number 2 must return
        // null, so the GC is expected to report only one P device.
        Assert.NotNull(Find(instrument, "O", 1, "Temperature"));
        Assert.NotNull(Find(instrument, "FID", 1, "S"));
        Assert.NotNull(Find(instrument, "P", 1, "IsoTherm"));
        Assert.Null(Find(instrument, "P", 2, "IsoTherm"));
    }

    /// <summary>
    /// The oven is switched on at 150 degrees; the GC reports 150 as its target and heats towards it.
    /// </summary>
    [Fact]
    public void OvenTemperatureSetReachesTheGc()
    {
        using var instrument = Connect();

        // Both values go out as parameter assignments. Controlled then shows the target the GC
        // reports back, and Measured shows its heating.
        Find(instrument, "O", 1, "WPTemperature").Assigned = 150.0;
        Find(instrument, "O", 1, "IsHeatingOn").Assigned = true;

        var oven = Find(instrument, "O", 1, "Temperature");
        Assert.True(SpinWait.SpinUntil(() => Convert.ToDouble(oven.Controlled) == 150.0, 5000));
        Assert.True(SpinWait.SpinUntil(() => Convert.ToDouble(oven.Measured) > 25.0, 5000));
    }

    /// <summary>
    /// A started run brings the detector's samples, the first peak 2 s after the start.
    /// </summary>
    [Fact]
    public void StartedRunBringsDetectorData()
    {
        using var instrument = Connect();
        var signal = Find(instrument, "FID", 1, "S");
        var samples = new List<double>();
        // The handler runs on the instrument's receiving thread, so samples is locked here and in
        // the polling predicate below.
        signal.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(Param.Measured))
                lock (samples) samples.Add(Convert.ToDouble(signal.Measured));
        };

        ((ISingleStartInstrument)instrument).Start();

        // Only the peak exceeds 50, so seeing it shows that data is flowing before IsOnAnalysis(1)
        // is checked.
        Assert.True(SpinWait.SpinUntil(() => { lock (samples) return samples.Any(s => s > 50); }, 5000));
        Assert.True(instrument.IsOnAnalysis(1));
        ((ISingleStartInstrument)instrument).Stop();
        // Stop is not waited on, so the test polls for up to 5 s until channel 1 leaves analysis.
        Assert.True(SpinWait.SpinUntil(() => !instrument.IsOnAnalysis(1), 5000));
    }

    /// <summary>
    /// The vial's method and sequence go to the autosampler, it injects, and the analysis is started.
    /// </summary>
    [Fact]
    public void VialRunsThroughTheAutosampler()
    {
        // The fake communication is wired to a raw TCP link to the GC. Each outgoing frame is
        // written to the link and Answer returns null, so replies reach the device only through
        // the reader thread below.
        var communication = new FakePeripheralCommunication();
        using var link = new TcpClient();
        link.Connect(IPAddress.Loopback, _gc.Port);
        communication.Answer = data =>
        {
            link.GetStream().Write(data);
            return null;
        };
        // This background thread pushes every chunk read from the link into the fake
        // communication. It ends when Read returns 0 or the link is closed or disposed.
        new Thread(() =>
        {
            var buffer = new byte[4096];
            try
            {
                int read;
                while ((read = link.GetStream().Read(buffer)) > 0)
                    communication.Receive(buffer.Take(read).ToArray());
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }) { IsBackground = true }.Start();

        var plugin = new ZensaTia.Peripheral.Plugin();
        using var device = (ZensaTia.Peripheral.Device)plugin.GetPeripheralDevice(communication, "AS");
        // Command 0 is what the scheduler test sends to make a method on the device. Here it comes
        // before Modes is read, where exactly one mode is expected.
        device.DataFromUI("""{"Command":0}""");
        var settings = (ZensaTia.Peripheral.Settings)plugin.GetPeripheralSettings(device);
        // ModeId ties the settings to the device's single mode, and VialNumber 7 and StartChannel
        // 1 are checked after the run.
        settings.Internal.ModeId = device.Modes.Single().Id;
        settings.VialNumber = 7;
        settings.StartChannel = 1;

        device.Start();
        // ToArray runs every stage through Execute in order, and exactly one stage is expected.
        var results = device.GetStages(settings).Select(device.Execute).ToArray();

        Assert.Equal(PeripheralExecutionResult.Successful, Assert.Single(results).Result);
        Assert.Equal(new[] { 1 }, communication.StartedChannels);
        // The autosampler's current sample number ends up as the vial from the settings.
        Assert.Equal(7, device.Autosampler.CurrentSampleNo);
    }

    /// <summary>
    /// A settings object without a method is refused before anything is sent.
    /// </summary>
    [Fact]
    public void VialWithoutMethodIsRefused()
    {
        var communication = new FakePeripheralCommunication();
        var plugin = new ZensaTia.Peripheral.Plugin();
        using var device = plugin.GetPeripheralDevice(communication, "AS");
        var settings = plugin.GetPeripheralSettings(device);
        settings.VialNumber = 3;

        // ToArray forces the stage sequence, so the refusal is caught whether GetStages checks
        // eagerly or when enumerated. Sent stays empty either way.
        Assert.ThrowsAny<Exception>(() => device.GetStages(settings).ToArray());
        Assert.Empty(communication.Sent);
    }

    /// <summary>
    /// A status frame spoilt on the line (Ready turned into Error, the CRC no longer matching) is
    /// dropped: the autosampler keeps the state of the last good frame.
    /// </summary>
    [Fact]
    public void StatusFrameWithABadCrcIsDropped()
    {
        var communication = new FakePeripheralCommunication();
        using var device = (ZensaTia.Peripheral.Device)new ZensaTia.Peripheral.Plugin().GetPeripheralDevice(communication, "AS");
        // StatusFrame returns a fully encoded frame, CRC included, for the Ready status.
        var frame = StatusFrame(AsRunningStatus.Ready);

        communication.Receive(frame);
        // The same array is received again with byte 5 set to Error, so its CRC still belongs to
        // the Ready content and the frame must be dropped.
        frame[5] = (byte)AsRunningStatus.Error;
        communication.Receive(frame);

        Assert.Equal("Ready", device.DeviceState);
    }

    /// <summary>
    /// A running status the plugin does not list is shown by its number, and the frames after it
    /// are still read.
    /// </summary>
    [Fact]
    public void StatusFrameWithAnUnlistedRunningStatusIsShownAndReadingGoesOn()
    {
        var communication = new FakePeripheralCommunication();
        using var device = (ZensaTia.Peripheral.Device)new ZensaTia.Peripheral.Plugin().GetPeripheralDevice(communication, "AS");

        // 99 is cast into the enum though it names no listed status; DeviceState shows its number,
        // and the Ready frame right after must still change it.
        communication.Receive(StatusFrame((AsRunningStatus)99));
        Assert.Equal("99", device.DeviceState);
        communication.Receive(StatusFrame(AsRunningStatus.Ready));
        Assert.Equal("Ready", device.DeviceState);
    }

    /// <summary>
    /// A fractional solvent depth goes to the UI as it is, not rounded to a whole number.
    /// </summary>
    [Fact]
    public void SettingsForUiKeepFractionalDepth()
    {
        using var device = (ZensaTia.Peripheral.Device)new ZensaTia.Peripheral.Plugin().GetPeripheralDevice(new FakePeripheralCommunication(), "AS");
        device.Autosampler.SolventDepth = 12.5;

        // GetSettings returns JSON whose parameter list sits under Configuration.Parameters, each
        // entry holding an Id and a Value.
        var parameters = JsonNode.Parse(device.GetSettings())!["Configuration"]!["Parameters"]!.AsArray();

        Assert.Equal(12.5, parameters.Single(p => (string?)p!["Id"] == "SolventDepth")!["Value"]!.GetValue<double>());
    }

    /// <summary>
    /// An autosampler action notification read from the GC raises Updated, as the other packets do.
    /// </summary>
    [Fact]
    public void AutosamplerActionNotificationReadRaisesUpdated()
    {
        var packet = new Rennodex.Panel.MelsaNia.AsActionNotificationPacket();
        var updated = false;
        packet.Updated += (_, _) => updated = true;

        // Serialize is given a ReaderWrapper over 12 zero bytes, so the packet reads from the
        // stream rather than writing, and Updated must fire from that read.
        packet.Serialize(new Rennodex.Panel.Common.ParamsModelPresenter.ReaderWrapper(new MemoryStream(new byte[12]), null, default));

        Assert.True(updated);
    }

    /// <summary>
    /// Builds a fresh instrument, connects it over TCP to the GC's port and waits up to 10 s for
    /// IsAllParamsLoaded, so callers can look up parameters at once. The caller disposes the
    /// instrument.
    /// </summary>
    private IInstrument Connect()
    {
        var instrument = ((IPlugin)new MelsaNiaPlugin()).GetInstrument();
        instrument.Initialize(new InstrumentSettings());
        // Address is the loopback address's four bytes read as one Int32 in machine byte order,
        // then cast to uint.
        instrument.Connect(new ConnectionParameters
        {
            ConnectionType = ConnectionType.Tcp,
            Address = (uint)BitConverter.ToInt32(IPAddress.Loopback.GetAddressBytes(), 0),
            Port = _gc.Port
        }.Serialize());
        Assert.True(SpinWait.SpinUntil(() => instrument.IsAllParamsLoaded, 10000), "The instrument information was not read.");
        return instrument;
    }

    /// <summary>
    /// The instrument adds parameters on its receiving thread, under a lock on Params.
    /// </summary>
    /// <summary>The autosampler's status notification with this running status, framed as on the line.</summary>
    private static byte[] StatusFrame(AsRunningStatus status)
    {
        using var payload = new MemoryStream();
        // The notification is serialized with an empty packet list, then wrapped by
        // ProtocolEncoder into the framing the device reads from its communication.
        new PacketSerializer(Array.Empty<IPacket>()).Serialize(payload, new AsStatusNotification { RunningStatus = status });
        return new ProtocolEncoder().EncodePacket(new ArraySegment<byte>(payload.ToArray())).ToArray();
    }

    /// <summary>
    /// Returns the parameter or null, so tests can assert on both present and absent devices.
    /// </summary>
    private static Param Find(IInstrument instrument, string deviceId, int number, string paramId)
    {
        lock (instrument.Params)
        {
            return instrument.Params[deviceId, number, paramId];
        }
    }

    /// <summary>
    /// Stops this test's GC. Instruments and devices are disposed by their own using statements
    /// first.
    /// </summary>
    public void Dispose() => _gc.Dispose();
}

/// <summary>
/// A Slave of the built panel program runs a profile whose instrument is the MelsaNia GC stand-in.
/// </summary>
[Collection(nameof(Panel3ServerTests))]
public sealed class MelsaNiaSlaveTests : IDisposable
{
    /// <summary>
    /// A serial different from the other classes' GCs; the hub poll waits for an instrument
    /// reporting exactly this value.
    /// </summary>
    private const string Serial = "MN-777001";
    /// <summary>
    /// Each test gets its own data folder, passed as data_dir and deleted in Dispose.
    /// </summary>
    private readonly string _dataDir = Directory.CreateTempSubdirectory("melsania-").FullName;
    private readonly MelsaNiaGc _gc = new(0, Serial);
    /// <summary>
    /// The licence server and every panel port come from FreePort, so parallel runs do not share
    /// ports.
    /// </summary>
    private readonly Rennodex.Stubs.LicenseServer.LicenseServer _licenseServer = new(Panel3ServerTests.FreePort());
    private readonly List<Panel3ServerTests.PanelProcess> _processes = new();
    /// <summary>
    /// A bare HttpListener answers the sign-in service's token check; AnswerSignIn serves it.
    /// </summary>
    private readonly HttpListener _signIn = new();
    private readonly int _signInPort = Panel3ServerTests.FreePort();

    /// <summary>
    /// All servers are started before any panel process exists, because the processes are given
    /// their URLs as arguments.
    /// </summary>
    public MelsaNiaSlaveTests()
    {
        _gc.Start();
        _licenseServer.Start();
        _signIn.Prefixes.Add($"http://127.0.0.1:{_signInPort}/");
        _signIn.Start();
        new Thread(AnswerSignIn) { IsBackground = true }.Start();
    }

    /// <summary>
    /// The sign-in service's token check: every token is a user who may change the instrument's method.
    /// </summary>
    private void AnswerSignIn()
    {
        // GetContext throws once Dispose closes the listener, and catching those two exceptions is
        // what ends this thread.
        try
        {
            while (true)
            {
                var context = _signIn.GetContext();
                // The user and its permissions travel as JSON in the X-User header; the body is
                // only an empty object.
                context.Response.Headers["X-User"] = """{"userId":"operator","roleId":"operator","permissions":["modify_method_instr"]}""";
                context.Response.ContentType = "application/json";
                var body = "{}"u8.ToArray();
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        }
        catch (HttpListenerException) { }
        catch (ObjectDisposedException) { }
    }

    [Fact]
    public async Task SlaveConnectsThroughThePlugin_ShowsTheSerial_SetsTheOven_AndRecordsAnAnalysis()
    {
        var mainPort = Panel3ServerTests.FreePort();
        // The first process started with /Main hands out the Slave, and DefaultProfileIp seeds its
        // default profile.
        var main = Start("/Main", $"Port={mainPort}", "DefaultProfileIp=127.0.0.1:2010");
        // The default profile is taken as the first entry of the profile list.
        var defaultId = (await main.GetJson("/profileManager/profiles"))[0].GetProperty("id").GetString();

        // The default profile, its instrument made the MelsaNia GC at the stand-in's address, uploaded as a new one.
        var profile = XDocument.Parse(await main.GetString($"/profileTransfer/GetProfile?profileId={defaultId}"));
        var instrument = profile.Descendants("InstrumentInfo").Single();
        // Only the instrument's PluginId and ConnectionSettings are changed, the connection
        // pointing at the GC's loopback port.
        instrument.Element("PluginId")!.Value = "MelsaNia";
        instrument.Element("ConnectionSettings")!.Value = new ConnectionParameters
        {
            ConnectionType = ConnectionType.Tcp,
            Address = (uint)BitConverter.ToInt32(IPAddress.Loopback.GetAddressBytes(), 0),
            Port = _gc.Port,
            PluginId = "MelsaNia",
        }.Serialize();
        using (var http = new HttpClient())
        {
            // SetProfile takes the profile XML as a multipart form field named file.
            var form = new MultipartFormDataContent { { new StringContent(profile.ToString()), "file", "profile.xml" } };
            var response = await http.PostAsync($"http://127.0.0.1:{mainPort}/profileTransfer/SetProfile", form);
            Assert.True(response.IsSuccessStatusCode, main.Output);
        }
        // Single requires exactly one profile other than the default, the one just uploaded.
        var uploaded = (await main.GetJson("/profileManager/profiles")).EnumerateArray()
            .Single(p => p.GetProperty("id").GetString() != defaultId);
        var profileId = uploaded.GetProperty("id").GetString();
        // The first instrument's index is needed to address parameters through the hub.
        var instrumentIndex = uploaded.GetProperty("instruments")[0].GetProperty("index").GetInt32();

        // connect returns the Slave's URL; the trailing slash is trimmed so paths can be appended.
        var url = (await main.GetString($"/profileManager/connect?profileId={profileId}")).TrimEnd('/');
        // The Slave is addressed by URL only, with no process object, so Dispose does not stop it
        // directly.
        var slave = new Panel3ServerTests.PanelProcess(url, null);
        // The /ServerInfo request has to succeed before the hub connection is opened.
        await slave.GetString("/ServerInfo");
        // The access token is just a user name; the sign-in listener grants any token the same
        // user.
        using var hub = await Panel3ServerTests.HubClient.Connect(url + "/aggregator?access_token=operator");

        // One 30 s deadline covers the serial wait, and the oven wait below gets 15 s more.
        var deadline = DateTime.UtcNow.AddSeconds(30);
        string serial = null;
        while (serial != Serial && DateTime.UtcNow < deadline)
        {
            await Task.Delay(250);
            var infos = (await hub.Invoke("GetInstrumentInfos")).Result;
            // Until the instrument list is ready the hub may return a non-array, which counts as
            // no serial yet.
            serial = infos.ValueKind != System.Text.Json.JsonValueKind.Array ? null : infos.EnumerateArray()
                .Where(i => i.GetProperty("PluginId").GetString() == "MelsaNia")
                .Select(i => i.TryGetProperty("SerialNumber", out var number) ? number.GetString() : null).FirstOrDefault();
        }
        Assert.Equal(Serial, serial);

        var plugins = await slave.GetString("/scheduler/plugins");
        // The Slave is expected to list the ZensaTia peripheral plugin among its scheduler
        // plugins.
        Assert.Contains("ZensaTia", plugins);

        // The oven switched on at 150 degrees through the Slave: the GC reports 150 as its target.
        var instrumentId = (await hub.Invoke("GetInstrumentInfos")).Result.EnumerateArray()
            .Single(i => i.GetProperty("PluginId").GetString() == "MelsaNia").GetProperty("Id").GetString();
        // Builds the parameter address the hub expects for an oven parameter; Assigned is null
        // when only reading.
        object Oven(string id, object assigned) => new { InstrumentId = instrumentId, InstrumentIndex = instrumentIndex, DeviceId = "O", DeviceNumber = 1, Id = id, Assigned = assigned };
        var set = await hub.Invoke("SetParam", new object[] { new[] { Oven("WPTemperature", 150.0), Oven("IsHeatingOn", true) } });
        Assert.Null(set.Error);
        string controlled = null;
        // Controlled is compared as the raw JSON text of the number, so 150.0 must come back as
        // "150".
        while (controlled != "150" && DateTime.UtcNow < deadline.AddSeconds(15))
        {
            await Task.Delay(250);
            var oven = (await hub.Invoke("GetParameter", Oven("Temperature", null))).Result;
            controlled = oven.ValueKind == System.Text.Json.JsonValueKind.Object ? oven.GetProperty("Controlled").ToString() : null;
        }
        Assert.Equal("150", controlled);

        // A started analysis records the detector's signal (a baseline of 1, a peak 2 s after the start), from the
        // channel's first start outside a scheduler plan on.
        using var http2 = new HttpClient();
        // Channel 0 runs for 5 s, long enough to span the peak 2 s after the start, before it is
        // stopped.
        Assert.True((await http2.PostAsync($"{url}/aggregatorRest/start?channel=0", null)).IsSuccessStatusCode);
        await Task.Delay(5000);
        Assert.True((await http2.PostAsync($"{url}/aggregatorRest/stop?channel=0", null)).IsSuccessStatusCode);
        string[] analyses = Array.Empty<string>();
        var recorded = DateTime.UtcNow.AddSeconds(20);
        // Recording may finish after the stop call, so the analyses are polled for up to 20 s.
        while (analyses.Length == 0 && DateTime.UtcNow < recorded)
        {
            await Task.Delay(500);
            analyses = (await slave.GetJson("/Signals/analyses")).EnumerateArray().Select(a => a.GetString()).ToArray();
        }
        // Exactly one analysis with exactly one channel is expected.
        var chromatogramId = Assert.Single(analyses);
        var channel = Assert.Single((await slave.GetJson($"/Signals/channels?chromatogramId={chromatogramId}")).EnumerateArray());
        var samples = (await slave.GetJson($"/Signals/samples?chromatogramId={chromatogramId}&channelId={channel.GetProperty("id").GetString()}&offset=0"))
            .EnumerateArray().Select(v => v.GetDouble()).ToArray();
        // The baseline is 1, so a sample above 2 can only come from the peak.
        Assert.Contains(samples, v => v > 2);
    }

    /// <summary>
    /// The panel program with SCHEDULER_FREE set: an analysis started on a start channel is recorded
    /// without a scheduler plan (whose licence check the licence stand-in refuses).
    /// </summary>
    private Panel3ServerTests.PanelProcess Start(params string[] args)
    {
        // Runs the built Rennodex.Panel3 from its program folder with the given arguments. It adds
        // data_dir, anl_url, auth_url and msg_url pointing at this test's servers and a fresh
        // unused port.
        var program = Panel3ServerTests.PanelProcess.ProgramFolder();
        var psi = new System.Diagnostics.ProcessStartInfo(Path.Combine(program, "Rennodex.Panel3")) { WorkingDirectory = program };
        foreach (var a in args.Concat(new[]
                 {
                     $"data_dir={_dataDir}",
                     $"anl_url={_licenseServer.Url}",
                     $"auth_url=http://127.0.0.1:{_signInPort}",
                     $"msg_url=http://127.0.0.1:{Panel3ServerTests.FreePort()}/ws/pnl",
                 }))
            psi.ArgumentList.Add(a);
        // SCHEDULER_FREE is set in the child's environment only.
        psi.Environment["SCHEDULER_FREE"] = "1";
        // The caller's args must include Port=<n>; First throws otherwise, and that port forms the
        // process URL.
        var port = args.Select(a => a.Split('=')).First(a => a[0] == "Port")[1];
        // Every started process is recorded so Dispose can end it.
        var process = new Panel3ServerTests.PanelProcess($"http://127.0.0.1:{port}", System.Diagnostics.Process.Start(psi));
        _processes.Add(process);
        return process;
    }

    /// <summary>
    /// Panel processes are ended before the servers they use. A failure deleting the data folder is
    /// ignored.
    /// </summary>
    public void Dispose()
    {
        foreach (var process in _processes)
            process.Dispose();
        _licenseServer.Dispose();
        _signIn.Close();
        _gc.Dispose();
        try { Directory.Delete(_dataDir, true); } catch { }
    }
}

/// <summary>
/// A Slave whose profile holds the MelsaNia GC and the ZensaTia autosampler at the GC stand-in runs a
/// scheduler plan with one vial, started by a signed-in operator.
/// </summary>
[Collection(nameof(Panel3ServerTests))]
public sealed class MelsaNiaSchedulerTests : IDisposable
{
    private readonly string _dataDir = Directory.CreateTempSubdirectory("melsania-").FullName;
    private readonly MelsaNiaGc _gc = new(0, "MN-777002");
    private readonly Rennodex.Stubs.LicenseServer.LicenseServer _licenseServer = new(Panel3ServerTests.FreePort());
    /// <summary>
    /// The auth server reads its users from users.json in the test output folder; Login posts to
    /// it.
    /// </summary>
    private readonly Rennodex.Stubs.AuthServer.AuthServer _authServer = new(Panel3ServerTests.FreePort(), Path.Combine(AppContext.BaseDirectory, "users.json"));
    private readonly List<Panel3ServerTests.PanelProcess> _processes = new();

    public MelsaNiaSchedulerTests()
    {
        _gc.Start();
        _licenseServer.Start();
        _authServer.Start();
    }

    [Fact]
    public async Task PlanWithAVialOnTheAutosampler_InjectsAndRecordsTheVialsAnalysis()
    {
        var mainPort = Panel3ServerTests.FreePort();
        // db_url is pointed at the licence server's URL too.
        var main = Panel3ServerTests.PanelProcess.Start(Panel3ServerTests.PanelProcess.ProgramFolder(), new[]
        {
            "/Main", $"Port={mainPort}", "DefaultProfileIp=127.0.0.1:2010", $"data_dir={_dataDir}", $"anl_url={_licenseServer.Url}",
            $"db_url={_licenseServer.Url}", $"auth_url={_authServer.Url}", $"msg_url=http://127.0.0.1:{Panel3ServerTests.FreePort()}/ws/pnl",
        });
        _processes.Add(main);
        var defaultId = (await main.GetJson("/profileManager/profiles"))[0].GetProperty("id").GetString();

        // The default profile's instrument made the MelsaNia GC, and the ZensaTia autosampler added beside it, both at the stand-in.
        var profile = XDocument.Parse(await main.GetString($"/profileTransfer/GetProfile?profileId={defaultId}"));
        var instrument = profile.Descendants("InstrumentInfo").Single();
        // new XElement(instrument) copies the GC's entry, so the autosampler entry starts as that
        // copy. The loop then gives it its own PluginId, Id and connection.
        var sampler = new XElement(instrument);
        instrument.AddAfterSelf(sampler);
        foreach (var (info, pluginId) in new[] { (instrument, "MelsaNia"), (sampler, ZensaTia.Peripheral.Plugin.ID) })
        {
            info.Element("PluginId")!.Value = pluginId;
            // A new Id is set only where the entry has an Id element, so the two copies do not
            // share one.
            info.Element("Id")?.SetValue(Guid.NewGuid().ToString());
            // Both entries point at the same GC port, with only their PluginId differing.
            info.Element("ConnectionSettings")!.Value = Connection(pluginId).Serialize();
        }
        var form = new MultipartFormDataContent { { new StringContent(profile.ToString()), "file", "profile.xml" } };
        Assert.True((await Panel3ServerTests.PanelProcess.Http.PostAsync($"{main.Url}/profileTransfer/SetProfile", form)).IsSuccessStatusCode, main.Output);
        var uploaded = (await main.GetJson("/profileManager/profiles")).EnumerateArray().Single(p => p.GetProperty("id").GetString() != defaultId);
        var profileId = uploaded.GetProperty("id").GetString();
        var slave = new Panel3ServerTests.PanelProcess((await main.GetString($"/profileManager/connect?profileId={profileId}")).TrimEnd('/'), null);

        // The autosampler is connected through the profile's entry; a method is made on it.
        string deviceId = null;
        // One 60 s deadline covers the device wait and the instrument wait below.
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (deviceId == null && DateTime.UtcNow < deadline)
        {
            await Task.Delay(500);
            var devices = await slave.GetJson("/scheduler/devices");
            // The first device reporting IsConnected is taken as the autosampler.
            deviceId = devices.ValueKind != JsonValueKind.Array ? null : devices.EnumerateArray()
                .Where(d => d.GetProperty("IsConnected").GetBoolean()).Select(d => d.GetProperty("Id").GetString()).FirstOrDefault();
        }
        Assert.True(deviceId != null, main.Output);
        // The command is serialized again, so the body is a JSON string holding the command's
        // JSON.
        Assert.True((await slave.Post($"/scheduler/dataToDevice?deviceId={Uri.EscapeDataString(deviceId)}", JsonSerializer.Serialize("""{"Command":0}"""))).IsSuccessStatusCode);
        // The settings come back as a JSON string holding JSON, so it is parsed twice before Modes
        // is read.
        var settings = JsonDocument.Parse((await slave.GetJson($"/scheduler/peripheralDeviceSettings?deviceId={Uri.EscapeDataString(deviceId)}")).GetString()!).RootElement;
        var modeId = settings.GetProperty("Modes").EnumerateArray().Single().GetProperty("Id").GetString();

        // The plan, made and started by the operator: one task on the autosampler with vial 5 on start channel 1.
        var token = await Login("operator");
        // Posts JSON with the operator's Authorization token and asserts success with the body in
        // the message. An empty body gives a default element.
        async Task<JsonElement> Post(string path, string json)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, slave.Url + path) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            request.Headers.TryAddWithoutValidation("Authorization", token);
            var response = await Panel3ServerTests.PanelProcess.Http.SendAsync(request);
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, $"{path}: {response.StatusCode} {body}");
            return body.Length == 0 ? default : JsonDocument.Parse(body).RootElement;
        }
        // The instrument method records the FID's signal on start channel 1.
        using var hub = await Panel3ServerTests.HubClient.Connect($"{slave.Url}/aggregator?access_token={Uri.EscapeDataString(token)}");
        JsonElement gc = default;
        while (gc.ValueKind != JsonValueKind.Object && DateTime.UtcNow < deadline)
        {
            await Task.Delay(250);
            var infos = (await hub.Invoke("GetInstrumentInfos")).Result;
            gc = infos.ValueKind != JsonValueKind.Array ? default : infos.EnumerateArray()
                .FirstOrDefault(i => i.GetProperty("PluginId").GetString() == "MelsaNia" && i.TryGetProperty("SerialNumber", out var number) && number.GetString() == "MN-777002");
        }
        // The FID's signal S addresses the channel whose settings are read and made active.
        var signal = new { InstrumentId = gc.GetProperty("Id").GetString(), InstrumentIndex = uploaded.GetProperty("instruments")[0].GetProperty("index").GetInt32(), DeviceId = "FID", DeviceNumber = 1, Id = "S" };
        var channel = (await hub.Invoke("GetChannelSettings", signal, 0)).Result;
        Assert.Null((await hub.Invoke("SetChannelSettings", new { Id = channel.GetProperty("Id").GetString(), IsActive = true }, 0)).Error);
        // The method is saved as Vials, the name the sample's InstrumentMethod refers to below.
        Assert.True((await Post("/aggregatorRest/saveMethod?methodName=Vials", "")).GetBoolean());
        var eventId = (await Post("/scheduler/addEvent?eventType=Ready", "")).GetProperty("Id").GetString();
        // addTask returns an array of tasks. The first one is re-parsed as a JsonNode so its
        // fields can be changed and sent back.
        var task = JsonNode.Parse((await Post($"/scheduler/addTask?eventId={eventId}&count=1&position=-1", "[]"))[0].GetRawText())!;
        task["PeripheralPluginId"] = ZensaTia.Peripheral.Plugin.ID;
        task["PeripheralConnection"] = JsonSerializer.SerializeToNode(Connection(ZensaTia.Peripheral.Plugin.ID));
        task["Vials"] = "5";
        var sample = task["SampleInfos"]![0]!;
        sample["Project"] = "MelsaNia";
        sample["Method"] = "GC";
        sample["InstrumentMethod"] = "Vials";
        task["StartChannel"] = 1;
        // ModeState carries the mode read earlier. VialNumber 5 and StartChannel 1 match the
        // task's Vials and StartChannel.
        task["PeripheralSettings"] = new JsonObject { ["ModeState"] = $$"""{"ModeId":"{{modeId}}"}""", ["VialNumber"] = 5, ["StartChannel"] = 1 };
        await Post($"/scheduler/setTask?eventId={eventId}", new JsonArray(task).ToJsonString());
        await Post("/scheduler/start", "");

        // Once the autosampler has injected, the vial's analysis is recorded with the detector's signal (a peak every 4 s).
        var samples = Array.Empty<double>();
        // The deadline is reset, giving the plan 60 s of its own to inject and record.
        deadline = DateTime.UtcNow.AddSeconds(60);
        while (!samples.Any(v => v > 2) && DateTime.UtcNow < deadline)
        {
            await Task.Delay(500);
            var analyses = (await slave.GetJson("/Signals/analyses")).EnumerateArray().Select(a => a.GetString()).ToArray();
            if (analyses.Length == 0)
                continue;
            // Assert.Single throws on a second analysis, so the plan must record exactly one.
            var chromatogramId = Assert.Single(analyses);
            // While the analysis is being written, its files may not all be readable yet.
            var channels = await slave.Get($"/Signals/channels?chromatogramId={chromatogramId}");
            // A failed channels request means the files are not yet readable, and the poll tries
            // again.
            if (!channels.IsSuccessStatusCode)
                continue;
            var channelId = JsonDocument.Parse(await channels.Content.ReadAsStringAsync()).RootElement.EnumerateArray().Single().GetProperty("id").GetString();
            samples = (await slave.GetJson($"/Signals/samples?chromatogramId={chromatogramId}&channelId={channelId}&offset=0"))
                .EnumerateArray().Select(v => v.GetDouble()).ToArray();
        }
        // The baseline is 1, so a sample above 2 shows a peak was recorded.
        Assert.Contains(samples, v => v > 2);
    }

    /// <summary>
    /// Points a profile or task connection at the GC's loopback port, tagged with the plugin id
    /// given.
    /// </summary>
    private ConnectionParameters Connection(string pluginId) => new()
    {
        ConnectionType = ConnectionType.Tcp,
        Address = (uint)BitConverter.ToInt32(IPAddress.Loopback.GetAddressBytes(), 0),
        Port = _gc.Port,
        PluginId = pluginId,
    };

    /// <summary>
    /// Logs in with the password equal to the user name and returns the token from the
    /// Authorization response header.
    /// </summary>
    private async Task<string> Login(string user)
    {
        var response = await Panel3ServerTests.PanelProcess.Http.PostAsync(_authServer.Url + "/login",
            new StringContent(JsonSerializer.Serialize(new { login = user, password = user }), Encoding.UTF8, "application/json"));
        return response.Headers.GetValues("Authorization").Single();
    }

    /// <summary>
    /// Panel processes are ended before the servers; a failure deleting the data folder is ignored.
    /// </summary>
    public void Dispose()
    {
        foreach (var process in _processes)
            process.Dispose();
        _licenseServer.Dispose();
        _authServer.Dispose();
        _gc.Dispose();
        try { Directory.Delete(_dataDir, true); } catch { }
    }
}
