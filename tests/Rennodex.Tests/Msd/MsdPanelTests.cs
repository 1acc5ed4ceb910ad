using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Rennodex.Panel.Common;
using Rennodex.Stubs.MelsaNiaGc;
using Rennodex.Stubs.MsdDevice;
using Rennodex.Tests.Panel3;
using Xunit;
using HubClient = Rennodex.Tests.Panel3.Panel3ServerTests.HubClient;
using PanelProcess = Rennodex.Tests.Panel3.Panel3ServerTests.PanelProcess;

namespace Rennodex.Tests.Msd;

/// <summary>
/// The built panel program with an MSD profile: Main started with DefaultProfileIp at the MSD stand-in's port, the
/// profile's Slave running the old MSD plugin (043) against the stand-in.
/// </summary>
[Collection(nameof(Panel3ServerTests))]
public sealed class MsdPanelTests : IDisposable
{
    private readonly string _dataDir = Directory.CreateTempSubdirectory("panel3-msd-").FullName;
    private readonly Rennodex.Stubs.LicenseServer.LicenseServer _licenseServer = new(Panel3ServerTests.FreePort());
    private readonly MsdDevice _device = new(0, "MSD0315");
    private readonly List<PanelProcess> _processes = new();
    private string _queue;

    public MsdPanelTests()
    {
        _licenseServer.Start();
        _device.Start();
    }

    [Fact]
    public async Task MsdProfile_SlaveConnectsThroughTheOldMsdPlugin_AndTheMsdHubAnswersWithTheDetectorsSerialDiagnosticsAndSettings()
    {
        var main = Start("/Main", $"Port={Panel3ServerTests.FreePort()}", $"DefaultProfileIp=127.0.0.1:{_device.Port}");
        var profiles = await main.GetJson("/profileManager/profiles");
        var profile = Assert.Single(profiles.EnumerateArray());
        Assert.Equal("Rennodex.Panel.MsdOld", Assert.Single(profile.GetProperty("instruments").EnumerateArray()).GetProperty("pluginId").GetString());

        var url = (await main.GetString($"/profileManager/connect?profileId={profile.GetProperty("id").GetString()}")).Trim('"').TrimEnd('/');
        await new PanelProcess(url, null).GetString("/ServerInfo");
        using var hub = await HubClient.Connect(url + "/msd");

        // The plugin connects to the stand-in and reads its identify.
        var deadline = DateTime.UtcNow.AddSeconds(30);
        (JsonElement Result, string Error) versions;
        while ((versions = await hub.Invoke("GetVersions")).Result.ValueKind != JsonValueKind.Object && DateTime.UtcNow < deadline)
            await Task.Delay(250);
        Assert.True(versions.Result.ValueKind == JsonValueKind.Object, versions.Error);
        Assert.Equal("MSD0315", versions.Result.GetProperty("IdentifyReadable").GetProperty("SerialId").GetString());
        Assert.Equal("TMP stand-in", versions.Result.GetProperty("TurboMolecularPumpName").GetString());

        // Its diagnostic block becomes the MSD params: the ion source temperature the stand-in reports.
        JsonElement sourceTemperature = default;
        while (DateTime.UtcNow < deadline)
        {
            var parameters = (await hub.Invoke("GetParams")).Result;
            if (parameters.ValueKind == JsonValueKind.Array &&
                parameters.EnumerateArray().Any(p => p.GetProperty("Id").GetString().EndsWith("SourceTemperature") && (sourceTemperature = p).GetProperty("Measured").ValueKind == JsonValueKind.Number))
                break;
            await Task.Delay(250);
        }
        Assert.InRange(sourceTemperature.GetProperty("Measured").GetDouble(), 150, 250);

        // Detector settings are kept in the instrument's file and read back.
        var config = (await hub.Invoke("GetAppConfig")).Result;
        Assert.Equal(5, config.GetProperty("SmoothFilterHalfWidth").GetInt32());
        Assert.True((await hub.Invoke("SetAppConfig", new { Spike3DFilterOp = 1, SmoothFilterHalfWidth = 2, IsMultiplierControl = false, IsDynodeControl = true })).Result.GetBoolean());
        config = (await hub.Invoke("GetAppConfig")).Result;
        Assert.Equal((2, false, true), (config.GetProperty("SmoothFilterHalfWidth").GetInt32(), config.GetProperty("IsMultiplierControl").GetBoolean(), config.GetProperty("IsDynodeControl").GetBoolean()));
        var file = File.ReadAllText(Path.Combine(_dataDir, "Instruments", "MSD", "MSD0315", "Msd.xml"));
        Assert.Contains("SmoothFilterHalfWidth=\"2\"", file);
    }

    /// <summary>
    /// A GC-MS profile: the MSD and a gas chromatograph (the MelsaNia stand-in) on one start channel. The
    /// chromatograph's start starts the channel's analysis, and the panel starts the MSD with it (no PM3
    /// chromatograph is there to start it over its start line). Outside a scheduler plan (SCHEDULER_FREE) the
    /// channel's start makes its session and records that run.
    /// </summary>
    [Fact]
    public async Task GcMsdProfile_AMethodWithAScanSegmentRuns_AndItsScansAreWrittenBesideTheChromatogram()
    {
        using var gc = new MelsaNiaGc(0, "MN-000315");
        gc.Start();
        using var authServer = new Rennodex.Stubs.AuthServer.AuthServer(Panel3ServerTests.FreePort(), Path.Combine(AppContext.BaseDirectory, "users.json"));
        authServer.Start();
        var mainPort = Panel3ServerTests.FreePort();
        var main = Start(authServer.Url, "/Main", $"Port={mainPort}", $"DefaultProfileIp=127.0.0.1:{_device.Port}");
        var defaultId = (await main.GetJson("/profileManager/profiles"))[0].GetProperty("id").GetString();
        var profile = XDocument.Parse(await main.GetString($"/profileTransfer/GetProfile?profileId={defaultId}"));
        var msd = profile.Descendants("InstrumentInfo").Single();
        var chromatograph = new XElement(msd);
        chromatograph.Element("PluginId")!.Value = "MelsaNia";
        chromatograph.Element("Id")!.Value = Guid.NewGuid().ToString("N");
        chromatograph.Element("Index")!.Value = "2";
        chromatograph.Element("ConnectionSettings")!.Value = new ConnectionParameters
        {
            ConnectionType = ConnectionType.Tcp, Address = (uint)BitConverter.ToInt32(IPAddress.Loopback.GetAddressBytes(), 0), Port = gc.Port, PluginId = "MelsaNia",
        }.Serialize();
        msd.AddAfterSelf(chromatograph);
        var form = new MultipartFormDataContent { { new StringContent(profile.ToString()), "file", "profile.xml" } };
        Assert.True((await PanelProcess.Http.PostAsync($"{main.Url}/profileTransfer/SetProfile", form)).IsSuccessStatusCode, main.Output);
        var profileId = (await main.GetJson("/profileManager/profiles")).EnumerateArray().Select(p => p.GetProperty("id").GetString()).Single(id => id != defaultId);

        var slave = new PanelProcess((await main.GetString($"/profileManager/connect?profileId={profileId}")).Trim('"').TrimEnd('/'), null);
        await slave.GetString("/ServerInfo");
        using var hub = await HubClient.Connect(slave.Url + "/aggregator");
        var deadline = DateTime.UtcNow.AddSeconds(30);
        string[] serials = null;
        while (DateTime.UtcNow < deadline && !(serials?.Contains("MSD0315") == true && serials.Contains("MN-000315")))
        {
            await Task.Delay(250);
            var infos = (await hub.Invoke("GetInstrumentInfos")).Result;
            serials = infos.ValueKind == JsonValueKind.Array ? infos.EnumerateArray().Select(i => i.TryGetProperty("SerialNumber", out var serial) ? serial.GetString() : null).ToArray() : null;
        }
        Assert.Superset(new HashSet<string> { "MN-000315", "MSD0315" }, serials?.ToHashSet());

        // The MSD method: one segment that scans m/z 50 to 300 in half a second for a minute; the panel sends it to the detector.
        var method = JsonNode.Parse((await hub.Invoke("GetMsdMode", 0)).Result.GetString())!;
        method["CurrentScanMode"] = "standard";
        method["IsChromAnalysisTime"] = false;
        method["MsdMethod"]!["AnalysisTime10us"] = 6000000;
        method["MsdMethod"]!["Segments"] = JsonNode.Parse("""
            [{"BeginTime10us":0,"IsCatodeOn":true,"ScanQ":1,"Scans":[{"TuneKey":"<E+>","MassesQ1":{"Min":50,"Max":300},"Duration10us":50000,"IonizationPolarity":43}]}]
            """);
        Assert.Null((await hub.Invoke("SetMsdMode", 0, method.ToJsonString())).Error);
        var login = await PanelProcess.Http.PostAsync(authServer.Url + "/login", new StringContent("""{"login":"operator","password":"operator"}""", Encoding.UTF8, "application/json"));
        using (var operatorHub = await HubClient.Connect($"{slave.Url}/aggregator?access_token={Uri.EscapeDataString(login.Headers.GetValues("Authorization").Single())}"))
        {
            var ran = await operatorHub.Invoke("RunMethod", 1);
            Assert.True(ran.Result.ValueKind == JsonValueKind.True, ran.Error);
        }
        await Task.Delay(3000);

        Assert.True((await PanelProcess.Http.PostAsync($"{slave.Url}/aggregatorRest/start?channel=0", null)).IsSuccessStatusCode);
        await Task.Delay(6000);
        Assert.True((await PanelProcess.Http.PostAsync($"{slave.Url}/aggregatorRest/stop?channel=0", null)).IsSuccessStatusCode);
        await Task.Delay(3000);

        // The recorded chromatogram holds the MSD data: the scan list of the method and the scans over its mass range.
        var scans = Directory.GetDirectories(_dataDir, "msd_scans", SearchOption.AllDirectories);
        var folder = Assert.Single(scans, d => new FileInfo(Path.Combine(d, "scans.data")).Length > 0);
        var meta = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "meta.data")))!;
        var scan = Assert.Single(meta["scanAdds"]!.AsArray());
        Assert.Equal((50.0, 300.0), ((double)scan!["startMass"]!, (double)scan["endMass"]!));
    }

    /// <summary>
    /// An auto-tune queue started from the panel: a queue file beside the program (the ion ratio tune, then the
    /// report) is listed for the profile's MSD, runs against the detector with the calibration gas on, and its
    /// last item writes the report into the detector's report folder.
    /// </summary>
    [Fact]
    public async Task MsdProfile_AnAutoTuneQueueStartedFromThePanel_RunsToItsReport()
    {
        var main = Start("/Main", $"Port={Panel3ServerTests.FreePort()}", $"DefaultProfileIp=127.0.0.1:{_device.Port}");
        var profile = (await main.GetJson("/profileManager/profiles"))[0];
        var instrumentId = profile.GetProperty("instruments")[0].GetProperty("id").GetString();
        var url = (await main.GetString($"/profileManager/connect?profileId={profile.GetProperty("id").GetString()}")).Trim('"').TrimEnd('/');
        await new PanelProcess(url, null).GetString("/ServerInfo");
        using var hub = await HubClient.Connect(url + "/aggregator");
        using var msd = await HubClient.Connect(url + "/msd");
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while ((await msd.Invoke("GetVersions")).Result.ValueKind != JsonValueKind.Object && DateTime.UtcNow < deadline)
            await Task.Delay(250);

        // The queues are the files of AutoTunes beside the program; its hidden template holds every step.
        Assert.Equal(JsonValueKind.Array, (await hub.Invoke("GetMsdQueues", instrumentId)).Result.ValueKind);
        var folder = Path.Combine(PanelProcess.ProgramFolder(), "AutoTunes");
        var template = XDocument.Load(Path.Combine(folder, ".template.xml"));
        XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
        template.Root!.Elements().Where(e => (string)e.Attribute(xsi + "type") is not ("IonRatio" or "Report")).Remove();
        _queue = Path.Combine(folder, $"Test {Guid.NewGuid():N}.xml");
        template.Save(_queue);
        var name = Path.GetFileNameWithoutExtension(_queue);
        Assert.Contains(name, (await hub.Invoke("GetMsdQueues", instrumentId)).Result.EnumerateArray().Select(q => q.GetProperty("Key").GetString()));
        Assert.Equal(new[] { 0, 1 }, (await hub.Invoke("GetMsdQueueItems", instrumentId, name)).Result.EnumerateArray().Select(i => i.GetProperty("Number").GetInt32()));

        Assert.True((await msd.Invoke("SetCalibrationGasFlow", 2)).Result.GetBoolean());
        Assert.Null((await hub.Invoke("StartMsdQueue", instrumentId, name, Array.Empty<int>())).Error);
        var reports = Path.Combine(_dataDir, "Reports", "MSD", "MSD0315");
        deadline = DateTime.UtcNow.AddSeconds(120);
        while (!(Directory.Exists(reports) && Directory.EnumerateFiles(reports, "*", SearchOption.AllDirectories).Any()) && DateTime.UtcNow < deadline)
            await Task.Delay(500);
        Assert.NotEmpty(Directory.EnumerateFiles(reports, "*", SearchOption.AllDirectories));
        // The full-range scan's centroid in the 69 window gives the report its mass (read again while the file is written).
        var report = Directory.EnumerateFiles(reports, "*.yml", SearchOption.AllDirectories).Single();
        Match mass;
        while (!(mass = Regex.Match(File.ReadAllText(report), @"- v: 69\s[\s\S]*?mass: \[([^,\]]+),")).Success && DateTime.UtcNow < deadline)
            await Task.Delay(500);
        Assert.InRange(double.Parse(mass.Groups[1].Value, CultureInfo.InvariantCulture), 68.5, 69.5);
    }

    private PanelProcess Start(params string[] args) => Start(null, args);

    /// <summary>
    /// With a sign-in service the program is started with SCHEDULER_FREE set, so an analysis started outside a
    /// scheduler plan is recorded (a plan's licence check the licence stand-in refuses).
    /// </summary>
    private PanelProcess Start(string authUrl, params string[] args)
    {
        var program = PanelProcess.ProgramFolder();
        var psi = new ProcessStartInfo(Path.Combine(program, "Rennodex.Panel3")) { WorkingDirectory = program };
        foreach (var a in args.Concat(new[]
                 {
                     $"data_dir={_dataDir}",
                     $"anl_url={_licenseServer.Url}",
                     $"db_url={_licenseServer.Url}",
                     $"auth_url={authUrl ?? $"http://127.0.0.1:{Panel3ServerTests.FreePort()}"}",
                     $"msg_url=http://127.0.0.1:{Panel3ServerTests.FreePort()}/ws/pnl",
                 }))
            psi.ArgumentList.Add(a);
        if (authUrl != null)
            psi.Environment["SCHEDULER_FREE"] = "1";
        var process = new PanelProcess($"http://127.0.0.1:{args.Select(a => a.Split('=')).First(a => a[0] == "Port")[1]}", Process.Start(psi));
        _processes.Add(process);
        return process;
    }

    public void Dispose()
    {
        foreach (var process in _processes)
            process.Dispose();
        _device.Dispose();
        _licenseServer.Dispose();
        if (_queue != null)
            File.Delete(_queue);
        try { Directory.Delete(_dataDir, true); } catch { }
    }
}
