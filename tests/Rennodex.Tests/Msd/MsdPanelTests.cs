using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Rennodex.Stubs.MsdDevice;
using Xunit;
using HubClient = Rennodex.Tests.Panel3.Panel3ServerTests.HubClient;
using PanelProcess = Rennodex.Tests.Panel3.Panel3ServerTests.PanelProcess;

namespace Rennodex.Tests.Msd;

/// <summary>
/// The built panel program with an MSD profile: Main started with DefaultProfileIp at the MSD stand-in's port, the
/// profile's Slave running the old MSD plugin (043) against the stand-in.
/// </summary>
public sealed class MsdPanelTests : IDisposable
{
    private readonly string _dataDir = Directory.CreateTempSubdirectory("panel3-msd-").FullName;
    private readonly Rennodex.Stubs.LicenseServer.LicenseServer _licenseServer = new(FreePort());
    private readonly MsdDevice _device = new(0, "MSD0315");
    private readonly List<PanelProcess> _processes = new();

    public MsdPanelTests()
    {
        _licenseServer.Start();
        _device.Start();
    }

    [Fact]
    public async Task MsdProfile_SlaveConnectsThroughTheOldMsdPlugin_AndTheMsdHubAnswersWithTheDetectorsSerialDiagnosticsAndSettings()
    {
        var main = Start("/Main", $"Port={FreePort()}", $"DefaultProfileIp=127.0.0.1:{_device.Port}");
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

    private PanelProcess Start(params string[] args)
    {
        var process = PanelProcess.Start(PanelProcess.ProgramFolder(), args.Concat(new[]
        {
            $"data_dir={_dataDir}",
            $"anl_url={_licenseServer.Url}",
            $"auth_url=http://127.0.0.1:{FreePort()}",
            $"msg_url=http://127.0.0.1:{FreePort()}/ws/pnl",
        }).ToArray());
        _processes.Add(process);
        return process;
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        foreach (var process in _processes)
            process.Dispose();
        _device.Dispose();
        _licenseServer.Dispose();
        try { Directory.Delete(_dataDir, true); } catch { }
    }
}
