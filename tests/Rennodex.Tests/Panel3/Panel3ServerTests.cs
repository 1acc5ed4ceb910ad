using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using Xunit;

namespace Rennodex.Tests.Panel3;

/// <summary>
/// Runs the built panel program as a child process, the way it is started in service, and talks
/// to it over HTTP on 127.0.0.1. Every address setting points at 127.0.0.1; the Analytic 4 address
/// is the licence-server stand-in, which refuses every licence.
/// </summary>
public sealed class Panel3ServerTests : IDisposable
{
    private readonly string _dataDir = Directory.CreateTempSubdirectory("panel3-").FullName;
    private readonly List<PanelProcess> _processes = new();
    private readonly Rennodex.Stubs.LicenseServer.LicenseServer _licenseServer = new(FreePort());

    public Panel3ServerTests()
    {
        _licenseServer.Start();
    }

    [Fact]
    public async Task MainMode_AnswersServerInfoAndInfo_AndKeepsTheDefaultProfile()
    {
        var port = FreePort();
        var main = Start($"/Main", $"Port={port}", "DefaultProfileIp=127.0.0.1:2010");

        var serverInfo = await main.GetJson("/ServerInfo");
        Assert.Equal("Main", serverInfo.GetProperty("workMode").GetString());

        var info = await main.GetJson("/info");
        Assert.Equal("P4", info.GetProperty("program").GetString());
        Assert.Equal(port, info.GetProperty("port").GetInt32());

        // First start with DefaultProfileIp: one profile, its instrument at that address.
        var profiles = await main.GetJson("/profileManager/profiles");
        var profile = Assert.Single(profiles.EnumerateArray());
        var instrument = Assert.Single(profile.GetProperty("instruments").EnumerateArray());
        Assert.Equal("PM3", instrument.GetProperty("pluginId").GetString());

        // A central server announced to the cache is listed by the about route.
        var update = await main.Post("/servercache/update",
            """{"pnl_url":"http://127.0.0.1:9","auth_url":"http://127.0.0.1:9","anl_url":"http://127.0.0.1:9","log_url":"http://127.0.0.1:9"}""");
        Assert.True(update.IsSuccessStatusCode, main.Output);
        serverInfo = await main.GetJson("/ServerInfo");
        Assert.Contains("http://127.0.0.1:9", serverInfo.GetProperty("urls").EnumerateArray().Select(u => u.GetString()));
    }

    [Fact]
    public async Task SlaveMode_StartedByMainForAProfile_RunsTheProfileThroughTheAggregator()
    {
        // The instrument of the default profile: a PM3 chromatograph at 127.0.0.1:2010.
        var device = new TcpListener(IPAddress.Loopback, 2010);
        device.Start();
        try
        {
            var main = Start("/Main", $"Port={FreePort()}", "DefaultProfileIp=127.0.0.1:2010");
            var profiles = await main.GetJson("/profileManager/profiles");
            var profileId = profiles[0].GetProperty("id").GetString();

            // The main server runs the profile in a child process of its own and answers its address.
            var url = await main.GetString($"/profileManager/connect?profileId={profileId}");
            Assert.StartsWith("http://127.0.0.1:", url);

            var slave = new PanelProcess(url.TrimEnd('/'), null);
            var serverInfo = await slave.GetJson("/ServerInfo");
            Assert.Equal("Slave", serverInfo.GetProperty("workMode").GetString());
            var info = await slave.GetJson("/info");
            Assert.Equal(new Uri(url).Port, info.GetProperty("port").GetInt32());

            // The profile's aggregator is active once the worker has made it; its PM3 instrument, created by the
            // instrument plugin manager, connects to the profile's address.
            var analyses = await slave.WaitFor("/Signals/analyses", HttpStatusCode.OK);
            Assert.Equal(HttpStatusCode.OK, analyses);
            var connected = device.AcceptTcpClientAsync();
            Assert.Same(connected, await Task.WhenAny(connected, Task.Delay(30000)));
            connected.Result.Dispose();
        }
        finally
        {
            device.Stop();
        }
    }

    [Fact]
    public async Task ProfileManager_Connect_UnknownProfile_IsNotFound()
    {
        var main = Start("/Main", $"Port={FreePort()}");
        var response = await main.Get("/profileManager/connect?profileId=nope");
        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }

    [Fact]
    public async Task SlaveProfile_ConnectsToTheGcEmulatorStartedByMain_AndGetsItsParams()
    {
        // A copy of the program: the emulator takes its device descriptions from beside the program, and none
        // ships. One description: the analysis time of start channel H.
        var program = Path.Combine(_dataDir, "program");
        foreach (var file in Directory.GetFiles(PanelProcess.ProgramFolder(), "*", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(program, Path.GetRelativePath(PanelProcess.ProgramFolder(), file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            File.Copy(file, copy);
        }
        File.WriteAllText(Path.Combine(program, "PM3_ParamInfos_Rus.xml"), """
            <ParamInfos>
              <ParamInfo Type="System.Double">
                <Id><DeviceId>H</DeviceId><DeviceNumber>0</DeviceNumber><ParamId>AnalysisTime</ParamId></Id>
                <Device><Id>H</Id><Category>Chromatograph</Category></Device>
                <Category>Config</Category>
              </ParamInfo>
            </ParamInfos>
            """);
        // The preset (EmulatorPresets/<name>.zip holding <name>.vcc): channel 1 with an analysis time of 7 min, sent.
        Directory.CreateDirectory(Path.Combine(_dataDir, "EmulatorPresets"));
        using (var zip = ZipFile.Open(Path.Combine(_dataDir, "EmulatorPresets", "OneChannel.zip"), ZipArchiveMode.Create))
        using (var vcc = new StreamWriter(zip.CreateEntry("OneChannel.vcc").Open()))
            vcc.Write("""<Devices><Device Id="H" Number="1"><Param Id="AnalysisTime" Assigned="7" Wrong="False" Sendable="True" /></Device></Devices>""");

        var main = StartIn(program, "/Main", $"Port={FreePort()}", "DefaultProfileIp=127.0.0.1:2010");
        // Main runs the emulator in Emulator mode, a child process of its own, as the chromatograph at TCP 2010.
        var emulatorPort = await main.GetString("/Emulator/Run?config=OneChannel&port=2010");
        var status = await new PanelProcess($"http://127.0.0.1:{emulatorPort}", null).GetJson("/EmulatorApi/Status");
        Assert.Equal(("OneChannel", 2010, true),
            (status.GetProperty("preset").GetString(), status.GetProperty("port").GetInt32(), status.GetProperty("isWorking").GetBoolean()));

        var profiles = await main.GetJson("/profileManager/profiles");
        var url = await main.GetString($"/profileManager/connect?profileId={profiles[0].GetProperty("id").GetString()}");
        await new PanelProcess(url.TrimEnd('/'), null).GetString("/ServerInfo");
        using var hub = await HubClient.Connect(url.TrimEnd('/') + "/aggregator");

        // The profile's PM3 instrument connects to the emulator, which sends it its parameters 2 s later.
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (!(await hub.Invoke("GetIsConnected")).Result.GetBoolean() && DateTime.UtcNow < deadline)
            await Task.Delay(250);
        var instrument = Assert.Single((await hub.Invoke("GetInstrumentInfos")).Result.EnumerateArray(),
            i => i.GetProperty("PluginId").GetString() == "PM3");
        Assert.True(instrument.GetProperty("IsConnected").GetBoolean());
        var param = new
        {
            InstrumentId = instrument.GetProperty("Id").GetString(),
            InstrumentIndex = profiles[0].GetProperty("instruments")[0].GetProperty("index").GetInt32(),
            DeviceId = "H", DeviceNumber = 1, Id = "AnalysisTime",
        };
        (JsonElement Result, string Error) analysisTime;
        while ((analysisTime = await hub.Invoke("GetParameter", param)).Result.ValueKind != JsonValueKind.Object && DateTime.UtcNow < deadline)
            await Task.Delay(250);
        Assert.True(analysisTime.Result.ValueKind == JsonValueKind.Object, $"H1AnalysisTime not received: {analysisTime.Result} {analysisTime.Error} {instrument}");
        Assert.Equal("7", analysisTime.Result.GetProperty("Assigned").ToString());
    }

    private PanelProcess Start(params string[] args) => StartIn(PanelProcess.ProgramFolder(), args);

    private PanelProcess StartIn(string program, params string[] args)
    {
        var process = PanelProcess.Start(program, args.Concat(new[]
        {
            $"data_dir={_dataDir}",
            $"anl_url={_licenseServer.Url}",
            // The profile's scheduler takes the auth address when it is made; nothing answers there.
            $"auth_url=http://127.0.0.1:{FreePort()}",
            // The message server the profile posts to; nothing answers there.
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
        _licenseServer.Dispose();
        try { Directory.Delete(_dataDir, true); } catch { }
    }

    internal sealed class PanelProcess : IDisposable
    {
        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };
        private readonly string _url;
        private readonly Process _process;
        private readonly StringBuilder _output = new();

        public PanelProcess(string url, Process process)
        {
            _url = url;
            _process = process;
        }

        public static PanelProcess Start(string program, string[] args)
        {
            var port = args.Select(a => a.Split('=')).First(a => a[0] == "Port")[1];
            var psi = new ProcessStartInfo(Path.Combine(program, "Rennodex.Panel3"))
            {
                WorkingDirectory = program,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (var a in args)
                psi.ArgumentList.Add(a);
            var process = Process.Start(psi)!;
            var result = new PanelProcess($"http://127.0.0.1:{port}", process);
            process.OutputDataReceived += (_, e) => { lock (result._output) result._output.AppendLine(e.Data); };
            process.ErrorDataReceived += (_, e) => { lock (result._output) result._output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return result;
        }

        /// <summary>Output folder of the panel project, where its build puts the program and the plugins.</summary>
        public static string ProgramFolder()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Rennodex.sln")))
                dir = dir.Parent;
            var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
            return Path.Combine(dir!.FullName, "070_RennodexPanel3", "bin", configuration, "net10.0");
        }

        public string Output { get { lock (_output) return _output.ToString(); } }

        public async Task<HttpResponseMessage> Get(string path)
        {
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (true)
            {
                try
                {
                    return await Http.GetAsync(_url + path);
                }
                catch (HttpRequestException) when (DateTime.UtcNow < deadline && _process is not { HasExited: true })
                {
                    await Task.Delay(250);
                }
                catch (HttpRequestException e)
                {
                    throw new Exception("The panel did not answer. Its output:\n" + Output, e);
                }
            }
        }

        public Task<HttpResponseMessage> Post(string path, string json) =>
            Http.PostAsync(_url + path, new StringContent(json, Encoding.UTF8, "application/json"));

        public async Task<string> GetString(string path)
        {
            var response = await Get(path);
            Assert.True(response.IsSuccessStatusCode, $"{path}: {response.StatusCode}\n{Output}");
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<JsonElement> GetJson(string path) => JsonDocument.Parse(await GetString(path)).RootElement;

        public async Task<HttpStatusCode> WaitFor(string path, HttpStatusCode expected)
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            HttpStatusCode code;
            while ((code = (await Get(path)).StatusCode) != expected && DateTime.UtcNow < deadline)
                await Task.Delay(250);
            return code;
        }

        public async Task<bool> WaitForOutput(string text)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!Output.Contains(text) && DateTime.UtcNow < deadline)
                await Task.Delay(100);
            return Output.Contains(text);
        }

        public void Dispose()
        {
            if (_process == null)
                return;
            try { _process.Kill(entireProcessTree: true); } catch { }
            _process.Dispose();
        }
    }

    /// <summary>
    /// A SignalR hub called over its JSON protocol on a WebSocket: handshake, then invocations answered by completions.
    /// </summary>
    internal sealed class HubClient : IDisposable
    {
        private const char Separator = '\u001e';
        private readonly ClientWebSocket _socket = new();
        private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();
        private readonly StringBuilder _received = new();
        private int _invocation;

        public static async Task<HubClient> Connect(string url)
        {
            var hub = new HubClient();
            await hub._socket.ConnectAsync(new Uri("ws" + url.Substring("http".Length)), CancellationToken.None);
            await hub.Send("""{"protocol":"json","version":1}""");
            var handshake = await hub.Receive();
            Assert.False(handshake.TryGetProperty("error", out var error), error.ToString());
            return hub;
        }

        public async Task<(JsonElement Result, string Error)> Invoke(string target, params object[] arguments)
        {
            var id = (++_invocation).ToString();
            await Send(JsonSerializer.Serialize(new { type = 1, invocationId = id, target, arguments }));
            while (true)
            {
                var message = await Receive();
                if (message.GetProperty("type").GetInt32() == 3 && message.GetProperty("invocationId").GetString() == id)
                    return (message.TryGetProperty("result", out var result) ? result : default,
                        message.TryGetProperty("error", out var error) ? error.GetString() : null);
            }
        }

        private Task Send(string message) =>
            _socket.SendAsync(Encoding.UTF8.GetBytes(message + Separator), WebSocketMessageType.Text, true, CancellationToken.None);

        private async Task<JsonElement> Receive()
        {
            var bytes = new byte[16384];
            var chars = new char[Encoding.UTF8.GetMaxCharCount(bytes.Length)];
            int end;
            while ((end = _received.ToString().IndexOf(Separator)) < 0)
            {
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(15));
                var result = await _socket.ReceiveAsync(bytes, timeout.Token);
                if (result.MessageType == WebSocketMessageType.Close)
                    throw new InvalidOperationException("The hub closed the connection.");
                _received.Append(chars, 0, _decoder.GetChars(bytes, 0, result.Count, chars, 0));
            }
            var text = _received.ToString(0, end);
            _received.Remove(0, end + 1);
            return JsonDocument.Parse(text).RootElement;
        }

        public void Dispose() => _socket.Dispose();
    }
}
