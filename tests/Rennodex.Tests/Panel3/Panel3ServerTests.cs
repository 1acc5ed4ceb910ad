/*
 * Drives the built Rennodex.Panel3 program end to end: StartIn launches it with data_dir, anl_url,
 * db_url, auth_url and msg_url aimed at this instance's temp folder and its LicenseServer and
 * AuthServer stubs, and keeps the process for Dispose. Most tests start a Main, ask
 * /profileManager/connect for a profile's Slave URL, then call that Slave over HTTP through
 * PanelProcess and over SignalR through HubClient. StartEmulator writes the preset zip that
 * /Emulator/Run loads, so it runs inside StartEmulatorAndProfile before any emulator param is
 * read. Dispose kills each started process tree and waits for TCP 2010 to come free.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Xunit;

namespace Rennodex.Tests.Panel3;

/// <summary>
/// Runs the built panel program as a child process, the way it is started in service, and talks
/// to it over HTTP on 127.0.0.1. Every address setting points at 127.0.0.1; the Analytic 4 address
/// is the licence-server stand-in, which refuses every licence. The test classes that run the
/// panel program or the power monitor share this collection: they bind its fixed ports (ModBus 502,
/// the emulator's 2010, the power monitor's 50555) and take Slave ports from the same range.
/// </summary>
[Collection(nameof(Panel3ServerTests))]
public sealed class Panel3ServerTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder; every program
    /// started here gets it as data_dir, and the tests read diagnostics, reports and presets from
    /// it.
    /// </summary>
    private readonly string _dataDir = Directory.CreateTempSubdirectory("panel3-").FullName;
    /// <summary>
    /// Only processes this class launched itself; Slave, emulator and player processes are Main's
    /// children and end when Dispose kills Main's process tree.
    /// </summary>
    private readonly List<PanelProcess> _processes = new();
    private readonly Rennodex.Stubs.LicenseServer.LicenseServer _licenseServer = new(FreePort());
    /// <summary>
    /// Login signs in with the password equal to the user name, so users.json beside the test
    /// assembly must hold such users (guest and operator are used).
    /// </summary>
    private readonly Rennodex.Stubs.AuthServer.AuthServer _authServer = new(FreePort(), Path.Combine(AppContext.BaseDirectory, "users.json"));

    /// <summary>
    /// Both stubs must be listening before any test starts a program, because every program is
    /// given their URLs.
    /// </summary>
    public Panel3ServerTests()
    {
        _licenseServer.Start();
        _authServer.Start();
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
        // The port the program reports must be the Port argument it was started with.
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

            // Null process: this object only makes HTTP calls, and its Dispose does nothing, since
            // the Slave belongs to Main.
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
            // WhenAny returns the accept task only if the connection came before the 30 s delay
            // ended.
            Assert.Same(connected, await Task.WhenAny(connected, Task.Delay(30000)));
            connected.Result.Dispose();
        }
        finally
        {
            // Stopping in finally frees port 2010 for the next test even when an assertion above
            // failed.
            device.Stop();
        }
    }

    [Fact]
    public async Task ProfileManager_Connect_UnknownProfile_IsNotFound()
    {
        var main = Start("/Main", $"Port={FreePort()}");
        // No DefaultProfileIp is given and "nope" is no profile's id, so the route has nothing to
        // connect.
        var response = await main.Get("/profileManager/connect?profileId=nope");
        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }

    [Fact]
    public async Task AuthRoutes_RefuseCallersWithoutThePermission_AndAnswerAUserSignedInWithIt()
    {
        var main = Start("/Main", $"Port={FreePort()}", "DefaultProfileIp=127.0.0.1:2010");
        var profiles = await main.GetJson("/profileManager/profiles");
        var slave = new PanelProcess((await main.GetString($"/profileManager/connect?profileId={profiles[0].GetProperty("id").GetString()}")).TrimEnd('/'), null);
        await slave.GetString("/ServerInfo");

        // Sends the header as given, unvalidated; a null token sends no Authorization header at
        // all.
        async Task<HttpStatusCode> Methods(string token)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, slave.Url + "/aggregatorRest/instrumentMethods");
            if (token != null)
                request.Headers.TryAddWithoutValidation("Authorization", token);
            return (await PanelProcess.Http.SendAsync(request)).StatusCode;
        }
        Assert.Equal(HttpStatusCode.Forbidden, await Methods(null));
        Assert.Equal(HttpStatusCode.Forbidden, await Methods("not-issued-by-the-service"));
        Assert.Equal(HttpStatusCode.Forbidden, await Methods(await Login("guest")));
        // Only the operator's token opens the route: no header, a token the auth service never
        // issued, and a signed-in guest are all refused.
        Assert.Equal(HttpStatusCode.OK, await Methods(await Login("operator")));
    }

    [Fact]
    public async Task GcProfile_RunsAnAnalysisOnTheEmulatorStartedByMain_ForItsAnalysisTime_WithTheEmulatorSignal()
    {
        var (main, slave, hub, emulator, param) = await StartEmulatorAndProfile(1, "/Main");
        using (var request = new HttpRequestMessage(HttpMethod.Post, slave.Url + "/aggregatorRest/start?channel=0"))
        {
            // The start route is called with the operator's token, the one the auth test shows is
            // allowed.
            request.Headers.TryAddWithoutValidation("Authorization", await Login("operator"));
            Assert.Equal(HttpStatusCode.OK, (await PanelProcess.Http.SendAsync(request)).StatusCode);
        }

        // The start channel's stage, as the instrument reports it: in progress for the analysis time, then ready.
        async Task<string> Stage() => (await hub.Invoke("GetParameter", param("H", "Stage"))).Result.GetProperty("Measured").ToString();
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (await Stage() != "29" && DateTime.UtcNow < deadline)
            await Task.Delay(100);
        var started = DateTime.UtcNow;
        // On timeout the message carries Main's output, which holds the child processes' logs only
        // as far as Main forwards them.
        Assert.True(started < deadline, "The analysis did not start\n" + main.Output);
        // Read once, right after the stage changed, so it holds what the detector had sent by
        // then.
        var signal = (await hub.Invoke("GetParameter", param("FID", "S"))).Result.GetProperty("Measured").ToString();
        while (await Stage() == "29" && DateTime.UtcNow < started.AddMinutes(AnalysisTime * 2))
            await Task.Delay(100);
        Assert.Equal("4", await Stage());
        // AnalysisTime is 0.25 min (15 s), so the run must take between 14.25 s and 22.5 s; the
        // loop above gives up after 30 s.
        Assert.InRange((DateTime.UtcNow - started).TotalMinutes, AnalysisTime * 0.95, AnalysisTime * 1.5);

        // The detector signal of the emulator's flame ionisation detector: its baseline of 15 with noise.
        var values = System.Text.RegularExpressions.Regex.Matches(signal, @"\d+\.\d+").Select(m => double.Parse(m.Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        Assert.NotEmpty(values);
        Assert.All(values, v => Assert.InRange(v, 14, 16));

        var journal = await emulator.GetJson("/EmulatorApi/Journal");
        Assert.DoesNotContain(journal.EnumerateArray(), e => e.GetProperty("kind").GetString() == "Rejected");
        // The emulator's journal must show no rejected command and at least one entry for the H1
        // start.
        Assert.Contains(journal.EnumerateArray(), e => e.GetProperty("text").GetString().StartsWith("H1.Start"));
    }

    [Fact]
    public async Task GcProfile_RunsAPlanOnTheEmulator_RecordsTheEmulatorSignal_AndUploadsTheChromatogram()
    {
        var (main, slave, hub, _, param) = await StartEmulatorAndProfile(1, "/Main");
        var token = await Login("operator");
        // Posts a JSON body (an empty string when none), with the operator's token, and asserts
        // success; an empty reply comes back as null.
        async Task<JsonNode> Call(string path, JsonNode body = null)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, slave.Url + path) { Content = new StringContent(body?.ToJsonString() ?? "", Encoding.UTF8, "application/json") };
            request.Headers.TryAddWithoutValidation("Authorization", token);
            var response = await PanelProcess.Http.SendAsync(request);
            Assert.True(response.IsSuccessStatusCode, $"{path}: {response.StatusCode}\n{main.Output}");
            var text = await response.Content.ReadAsStringAsync();
            return text == "" ? null : JsonNode.Parse(text);
        }

        // A plan as the scheduler's UI makes it: the instrument's state saved as a method, an event with one analysis
        // task started by the autostart periphery, its sample in a project, with that method and the detector channel.
        await Call("/aggregatorRest/saveMethod?methodName=GC");
        var eventId = (string)(await Call("/scheduler/addEvent?eventType=Ready"))["Id"];
        // Position -1 with count 1 adds one task; the reply is the array of added tasks.
        var task = (await Call($"/scheduler/addTask?eventId={eventId}&count=1&position=-1", new JsonArray()))[0];
        task["PeripheralPluginId"] = "Rennodex.Periphery.Autostart";
        var sample = task["SampleInfos"][0];
        sample["Project"] = "GC";
        sample["Method"] = "1";
        // The detector's channel, named as the aggregator hub names it to the UI.
        var channelSettings = await hub.Invoke("GetChannelSettings", param("FID", "S"), 0);
        Assert.True(channelSettings.Result.ValueKind == JsonValueKind.Object, channelSettings.Error);
        sample["Channels"] = channelSettings.Result.GetProperty("Id").GetString();
        sample["InstrumentMethod"] = "GC";
        // DeepClone is needed because the task node already belongs to the parsed reply array, and
        // a JsonNode with a parent cannot be added to another array.
        await Call($"/scheduler/setTask?eventId={eventId}", new JsonArray(task.DeepClone()));
        await Call("/scheduler/start");

        async Task<string> Stage() => (await hub.Invoke("GetParameter", param("H", "Stage"))).Result.GetProperty("Measured").ToString();
        // A longer wait than for a direct start: the scheduler has to reach the event before the
        // stage changes.
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (await Stage() != "29" && DateTime.UtcNow < deadline)
            await Task.Delay(100);
        Assert.True(DateTime.UtcNow < deadline, "The plan did not start the analysis\n" + main.Output);
        var started = DateTime.UtcNow;
        while (await Stage() == "29" && DateTime.UtcNow < started.AddMinutes(AnalysisTime * 2))
            await Task.Delay(100);
        Assert.InRange((DateTime.UtcNow - started).TotalMinutes, AnalysisTime * 0.95, AnalysisTime * 1.5);

        // The data stand-in received the chromatogram of the sample's project, with the detector's signal: its
        // baseline of 15 with noise, over the analysis time. The samples are sent after the chromatogram.
        JsonArray injections, signal;
        deadline = DateTime.UtcNow.AddSeconds(30);
        // Polls every 500 ms for up to 30 s: the injection list must hold exactly one entry before
        // its first channel's samples, at "{id}_y_{channelId}", are fetched, and the loop goes on
        // until more than 10 values have arrived.
        do
        {
            await Task.Delay(500);
            injections = await GetStandIn($"/projects/GC/injections");
            var channelId = injections.Count == 1 ? injections[0]["channels"]?["values"]?[0]?["id"] : null;
            signal = channelId == null ? new JsonArray() : await GetStandIn($"/projects/GC/samples/{injections[0]["id"]}_y_{channelId}");
        } while (signal.Count <= 10 && DateTime.UtcNow < deadline);
        var injection = Assert.Single(injections);
        Assert.True(injection["channels"]?["values"] is JsonArray { Count: 1 }, injection.ToJsonString() + "\n" + main.Output);
        Assert.True(signal.Count > 10, injection.ToJsonString() + "\n" + main.Output);
        // Each sample node is cast to double; every one must lie in the detector's baseline band.
        Assert.All(signal, v => Assert.InRange((double)v, 14, 16));

        // After the analysis the plan goes on to its end: the scheduler is idle again.
        deadline = DateTime.UtcNow.AddSeconds(30);
        // Returns the raw reply body, unparsed, so the loop compares it with the text "0".
        async Task<string> Status()
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, slave.Url + "/scheduler/status");
            request.Headers.TryAddWithoutValidation("Authorization", token);
            return await (await PanelProcess.Http.SendAsync(request)).Content.ReadAsStringAsync();
        }
        while (await Status() != "0" && DateTime.UtcNow < deadline)
            await Task.Delay(500);
        Assert.True(DateTime.UtcNow < deadline, "The plan did not finish after the analysis\n" + main.Output);
    }

    /// <summary>
    /// Reads from the LicenseServer stub, which is also the db_url; a failing status gives an empty
    /// array so callers keep polling instead of failing.
    /// </summary>
    private async Task<JsonArray> GetStandIn(string path)
    {
        var response = await PanelProcess.Http.GetAsync(_licenseServer.Url + path);
        return response.IsSuccessStatusCode ? JsonNode.Parse(await response.Content.ReadAsStringAsync()).AsArray() : new JsonArray();
    }

    [Fact]
    public async Task Player_ReplaysTheExchangeThatAProfileLogged_ToAPm3Profile()
    {
        // Taken before the profile starts, with local time like the interval ends, so only an
        // interval logged by this test ends after it.
        var from = DateTime.Now.AddSeconds(-1);
        var (main, slave, hub, emulator, _) = await StartEmulatorAndProfile(1, "/Main", "/DiagnosticLog");
        // The emulator is closed so the player can take port 2010.
        await main.GetString("/Emulator/Close?port=2010");

        // The profile's log of its exchange with the emulator is one interval of the PM3 instrument at 127.0.0.1.
        var intervals = await main.GetJson("/Emulator/PlayerIntervals?type=PM3&ip=127.0.0.1");
        var interval = Assert.Single(intervals.EnumerateArray(), i => i.GetProperty("end").GetDateTime() > from);
        var start = interval.GetProperty("start").GetString();
        // The closed emulator's port is taken again once its process has ended.
        JsonElement run;
        var deadline = DateTime.UtcNow.AddSeconds(10);
        // Speed 4 replays four times faster; while the closed emulator's process still holds the
        // port the route answers PortBusy, and the call is repeated for up to 10 s.
        while ((run = await main.GetJson($"/Emulator/RunPlayer?type=PM3&ip=127.0.0.1&start={Uri.EscapeDataString(start)}&speed=4&port=2010"))
               .GetProperty("error").GetString() == "PortBusy" && DateTime.UtcNow < deadline)
            await Task.Delay(250);
        Assert.Null(run.GetProperty("error").GetString());

        // The profile's instrument connects to the player on the same port and is sent what the emulator sent.
        var playerUrl = $"http://127.0.0.1:{run.GetProperty("port").GetInt32()}";
        await new PanelProcess(playerUrl, null).GetString("/ServerInfo");
        using var player = await HubClient.Connect(playerUrl + "/playerFront");
        deadline = DateTime.UtcNow.AddSeconds(30);
        JsonElement state;
        while ((state = (await player.Invoke("GetState")).Result).GetProperty("SentPortions").GetInt64() == 0 && DateTime.UtcNow < deadline)
            await Task.Delay(250);
        Assert.True(state.GetProperty("SentPortions").GetInt64() > 0, state.ToString());
        Assert.Equal(("PM3", "GC"), (state.GetProperty("Type").GetString(), state.GetProperty("Profile").GetString()));
        // The profile's hub reports its instrument connected, now to the player.
        Assert.True((await hub.Invoke("GetIsConnected")).Result.GetBoolean());
    }

    /// <summary>
    /// A series of analyses on the emulator: from Ready it starts the run, waits for the analysis to end and counts it.
    /// A fault armed for the analysis's third second comes on during the run.
    /// </summary>
    [Fact]
    public async Task EmulatorSeries_RunsAnAnalysisFromReady_AndCountsItWhenItEnds()
    {
        var (_, emulator) = await StartEmulator((int)Rennodex.Panel.Common.Primitives.InstrumentStage.Ready);
        // 0.05 min of analysis time is 3 s into the 15 s run, so the fault comes on during the
        // analysis.
        await emulator.GetJson("/EmulatorApi/Fault?kind=Silence&trigger=AnalysisTime&value=0.05");
        Assert.True((await emulator.GetJson("/EmulatorApi/Series?count=1")).GetProperty("series").GetProperty("running").GetBoolean());

        // Twice the analysis time, 30 s, bounds the wait for the series to stop running.
        var deadline = DateTime.UtcNow.AddMinutes(AnalysisTime * 2);
        JsonElement series;
        while ((series = (await emulator.GetJson("/EmulatorApi/Status")).GetProperty("series")).GetProperty("running").GetBoolean() && DateTime.UtcNow < deadline)
            await Task.Delay(250);
        Assert.Equal(1, series.GetProperty("done").GetInt32());
        var silence = (await emulator.GetJson("/EmulatorApi/Faults")).EnumerateArray().First(f => f.GetProperty("kind").GetString() == "Silence");
        // The fault armed before the series must have come on by its end.
        Assert.Equal("Active", silence.GetProperty("state").GetString());
    }

    /// <summary>
    /// Each detector of the profile gets its local diagnostic channel, written while the profile runs; a Main started
    /// with pnl_url joins the upper server, which lists the channels and reads one's samples through /diagnostic.
    /// </summary>
    [Fact]
    public async Task Diagnostics_EachDetectorIsWritten_AndTheUpperServerListsAndReadsTheChannels()
    {
        // The upper server has its own data folder; its tunnels take ports above those the lower Main gives its processes.
        var upper = Start("/Main", $"Port={FreePort()}", "PortRange=6000-6999", $"data_dir={Path.Combine(_dataDir, "upper")}");
        await upper.GetString("/ServerInfo");
        // Two detectors give the profile two diagnostic channels; pnl_url makes the lower Main
        // join the upper server.
        var (main, slave, _, _, _) = await StartEmulatorAndProfile(2, "/Main", $"pnl_url={upper.Url}");
        var profileId = (await main.GetJson("/profileManager/profiles"))[0].GetProperty("id").GetString();
        using (var request = new HttpRequestMessage(HttpMethod.Post, slave.Url + "/aggregatorRest/start?channel=0"))
        {
            request.Headers.TryAddWithoutValidation("Authorization", await Login("operator"));
            Assert.Equal(HttpStatusCode.OK, (await PanelProcess.Http.SendAsync(request)).StatusCode);
        }
        // A few seconds of the analysis are written.
        await Task.Delay(3000);

        var channelIds = new[] { "PM3_1_FID1S", "PM3_1_FID2S" };
        var local = Path.Combine(_dataDir, "LocalDiagnostic", profileId);
        // Order sorts the folder names so the check does not depend on the order the file system
        // lists them.
        Assert.Equal(channelIds, Directory.GetDirectories(local).Select(Path.GetFileName).Order());
        Assert.All(channelIds, id => Assert.NotEmpty(Directory.GetFiles(Path.Combine(local, id), "*.sam")));

        var channels = await upper.GetJson($"/diagnostic/channels?profileId={profileId}");
        Assert.Equal(channelIds, channels.EnumerateArray().Select(c => c.GetProperty("id").GetString()).Order());

        // A ten-minute window around now, in local time, covers the few seconds written above.
        var samples = await upper.Post("/diagnostic/samples", JsonSerializer.Serialize(new
        {
            profileId, channelId = channelIds[0], start = DateTime.Now.AddMinutes(-5), stop = DateTime.Now.AddMinutes(5),
        }));
        Assert.Equal(HttpStatusCode.OK, samples.StatusCode);
        // The channel's metadata comes as JSON in a response header, while the body holds the
        // samples.
        var meta = JsonDocument.Parse(samples.Headers.GetValues("X-channel-meta").Single()).RootElement;
        Assert.Equal(channelIds[0], meta.GetProperty("id").GetString());
        // The detector's signal, the emulator's baseline of 15 with noise, as 4-byte floats.
        var bytes = await samples.Content.ReadAsByteArrayAsync();
        Assert.NotEmpty(bytes);
        // The body is read as consecutive 4-byte floats in the machine's byte order; integer
        // division drops any trailing bytes short of a float.
        Assert.All(Enumerable.Range(0, bytes.Length / 4), i => Assert.InRange(BitConverter.ToSingle(bytes, i * 4), 14, 16));
    }

    /// <summary>
    /// The upper server lists the only diagnostic channel of a profile with one detector.
    /// </summary>
    [Fact]
    public async Task Diagnostics_TheUpperServerListsTheOnlyChannelOfAProfileWithOneDetector()
    {
        var upper = Start("/Main", $"Port={FreePort()}", "PortRange=6000-6999", $"data_dir={Path.Combine(_dataDir, "upper")}");
        await upper.GetString("/ServerInfo");
        var (main, slave, _, _, _) = await StartEmulatorAndProfile(1, "/Main", $"pnl_url={upper.Url}");
        var profileId = (await main.GetJson("/profileManager/profiles"))[0].GetProperty("id").GetString();
        using (var request = new HttpRequestMessage(HttpMethod.Post, slave.Url + "/aggregatorRest/start?channel=0"))
        {
            request.Headers.TryAddWithoutValidation("Authorization", await Login("operator"));
            Assert.Equal(HttpStatusCode.OK, (await PanelProcess.Http.SendAsync(request)).StatusCode);
        }
        await Task.Delay(3000);

        var channels = await upper.GetJson($"/diagnostic/channels?profileId={profileId}");
        // With one detector the upper server lists exactly one channel, that of FID1.
        Assert.Equal(new[] { "PM3_1_FID1S" }, channels.EnumerateArray().Select(c => c.GetProperty("id").GetString()));
    }

    /// <summary>
    /// Filling a sample's text with increment counts on in its last number only; removing every sample of a task
    /// keeps its last one.
    /// </summary>
    [Fact]
    public async Task Scheduler_FillIncrementsTheLastNumber_AndRemovingEverySampleOfATaskKeepsOne()
    {
        var main = Start("/Main", $"Port={FreePort()}", "DefaultProfileIp=127.0.0.1:2010");
        var profiles = await main.GetJson("/profileManager/profiles");
        var slave = new PanelProcess((await main.GetString($"/profileManager/connect?profileId={profiles[0].GetProperty("id").GetString()}")).TrimEnd('/'), null);
        // Waiting for the analyses route makes sure the Slave's aggregator is up before scheduler
        // calls are made.
        await slave.WaitFor("/Signals/analyses", HttpStatusCode.OK);
        var token = await Login("operator");
        async Task<JsonNode> Call(string path, JsonNode body = null)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, slave.Url + path) { Content = new StringContent(body?.ToJsonString() ?? "", Encoding.UTF8, "application/json") };
            request.Headers.TryAddWithoutValidation("Authorization", token);
            var response = await PanelProcess.Http.SendAsync(request);
            Assert.True(response.IsSuccessStatusCode, $"{path}: {response.StatusCode}\n{main.Output}");
            var text = await response.Content.ReadAsStringAsync();
            return text == "" ? null : JsonNode.Parse(text);
        }
        // Reads the scheduler proxy without a token and finds the task by TaskId across all
        // events.
        async Task<JsonArray> Samples(string taskId) =>
            JsonNode.Parse(await slave.GetString("/scheduler/proxy"))["Events"].AsArray().SelectMany(e => e["Tasks"].AsArray())
                .Single(t => (string)t["TaskId"] == taskId)["SampleInfos"].AsArray();

        var eventId = (string)(await Call("/scheduler/addEvent?eventType=Ready"))["Id"];
        // Two tasks: the first is the source the fill copies from, the second receives the
        // incremented value.
        var tasks = (await Call($"/scheduler/addTask?eventId={eventId}&count=2&position=-1", new JsonArray())).AsArray();
        tasks[0]["SampleInfos"][0]["Project"] = "S1-1";
        await Call($"/scheduler/setTask?eventId={eventId}", new JsonArray(tasks[0].DeepClone()));
        // With increment on, "S1-1" in the first task becomes "S1-2" in the next; only the last
        // number counts on.
        await Call($"/scheduler/fill?eventId={eventId}&taskId={tasks[0]["TaskId"]}&propertyName=Project&increment=true");
        var taskId = (string)tasks[1]["TaskId"];
        Assert.Equal("S1-2", (string)(await Samples(taskId))[0]["Project"]);

        // The reply lists the added samples; the task now has two, and both are removed next.
        var added = (await Call($"/scheduler/addSampleInfo?eventId={eventId}", new JsonArray(taskId)))[0];
        await Call($"/scheduler/removeSampleInfo?eventId={eventId}", new JsonObject
        {
            ["TaskIds"] = new JsonArray(taskId),
            ["SampleInfoIds"] = new JsonArray((string)tasks[1]["SampleInfos"][0]["Id"], (string)added["Id"]),
        });
        // Removing every sample of the task still leaves one.
        Assert.Single(await Samples(taskId));
    }

    /// <summary>
    /// An event set to run three cycles keeps them.
    /// </summary>
    [Fact]
    public async Task Scheduler_AnEventSetToSeveralCyclesKeepsThem()
    {
        var main = Start("/Main", $"Port={FreePort()}", "DefaultProfileIp=127.0.0.1:2010");
        var profiles = await main.GetJson("/profileManager/profiles");
        var slave = new PanelProcess((await main.GetString($"/profileManager/connect?profileId={profiles[0].GetProperty("id").GetString()}")).TrimEnd('/'), null);
        await slave.WaitFor("/Signals/analyses", HttpStatusCode.OK);
        var token = await Login("operator");
        // Unlike Call in the other tests, this one returns the response without asserting, so the
        // caller checks its status.
        async Task<HttpResponseMessage> Post(string path, JsonNode body = null)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, slave.Url + path) { Content = new StringContent(body?.ToJsonString() ?? "", Encoding.UTF8, "application/json") };
            request.Headers.TryAddWithoutValidation("Authorization", token);
            return await PanelProcess.Http.SendAsync(request);
        }

        var schedulerEvent = JsonNode.Parse(await (await Post("/scheduler/addEvent?eventType=Ready")).Content.ReadAsStringAsync());
        schedulerEvent["Cycles"] = 3;
        Assert.True((await Post("/scheduler/setEvent", schedulerEvent)).IsSuccessStatusCode, main.Output);

        var events = JsonNode.Parse(await slave.GetString("/scheduler/proxy"))["Events"].AsArray();
        // The event is found by its Id in the proxy, and its Cycles must read back as 3.
        Assert.Equal(3, (int)events.Single(e => (string)e["Id"] == (string)schedulerEvent["Id"])["Cycles"]);
    }

    /// <summary>
    /// The aggregator's params are read by the diagnostic writer and the aggregator hub, each under a reader that holds
    /// writers off; a reader ending while another still reads keeps them held.
    /// </summary>
    [Fact]
    public void AggregatorParams_StayHeldForWriters_UntilTheLastOfTwoReadersEnds()
    {
        var items = new SynchronizedObservableCollection<int>(new System.Collections.ObjectModel.ObservableCollection<int>());
        var first = new SynchronizedObservableCollectionReader<int>(items);
        // The second reader ends at once, while the first is still open.
        new SynchronizedObservableCollectionReader<int>(items).Dispose();

        var add = Task.Run(() => items.Add(1));
        // Add on another thread must still be blocked after 300 ms, because the first reader still
        // holds writers off.
        Assert.False(add.Wait(300));
        first.Dispose();
        // Once the first reader is disposed, Add has up to 5 s to finish.
        Assert.True(add.Wait(5000));
    }

    /// <summary>
    /// A chromatogram whose file cannot be written (a folder stands at its name) fails its save rather than returning
    /// the folder as saved.
    /// </summary>
    [Fact]
    public void ChromatogramSave_ThatCannotWriteTheChromatogram_Throws()
    {
        var wrapper = new Rennodex.Panel.Instrument.Aggregator.Nc.Helpers.ChromatogramWrapper { Id = Guid.NewGuid().ToString("N") };
        var dir = Path.Combine(Rennodex.Panel.Instrument.Aggregator.Nc.Analysing.ChromatogramUploader.ChromatogramsFolder, wrapper.Id);
        // A directory made at the chromatogram's file path, so the save cannot create its file
        // there.
        Directory.CreateDirectory(Path.Combine(dir, Rennodex.Panel.Instrument.Aggregator.Nc.Helpers.ChromatogramWrapper.ChromatogramFileName));
        try
        {
            Assert.Throws<UnauthorizedAccessException>(() => wrapper.Save());
        }
        finally
        {
            wrapper.Dispose();
            // The chromatogram folder lies outside _dataDir, so it is removed here and not by
            // Dispose.
            Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// A diagnostic (not integrable) channel whose signal has no value yet starts recording.
    /// </summary>
    [Fact]
    public void SessionChannel_NotIntegrableWithNoValueYet_Starts()
    {
        var instrument = new Rennodex.Tests.PanelCommon.TestInstrument { Tag = new Rennodex.Panel.Instrument.Aggregator.InstrumentInfo() };
        var info = new Rennodex.Panel.Common.ParamInfo("D", "T", new Rennodex.Panel.Common.DeviceInfo("D", Rennodex.Panel.Common.DeviceCategory.Undefined, ""))
        {
            Category = Rennodex.Panel.Common.ParamCategory.Analog
        };
        // Measured is an empty array, so the signal has no value yet when the channel starts.
        var signal = new Rennodex.Panel.Common.Param("D", 1, "T", info, instrument) { Measured = Array.Empty<double>() };
        var channel = new Rennodex.Panel.Instrument.Aggregator.Nc.Channels.SessionChannel(new(signal), null, null);
        channel.UpdateChannelInfo(signal);

        // Channel index 1 and this test's folder; after Stop the Y file of its writer must exist.
        channel.Start(1, _dataDir);
        channel.Stop();

        Assert.True(File.Exists(((Rennodex.Panel.Instrument.Aggregator.ChannelWriter)channel.ChannelWriter).FileNameY));
    }

    /// <summary>
    /// In minutes: written into the preset as H1 AnalysisTime, checked against the value the Slave
    /// reads, and used to bound the analysis waits (0.25 min is 15 s).
    /// </summary>
    private const double AnalysisTime = 0.25;

    /// <summary>
    /// The emulator as StartEmulator runs it, its start channel's stage 0; the default GC profile runs in a Slave and
    /// gets the emulator's params.
    /// </summary>
    internal async Task<(PanelProcess Main, PanelProcess Slave, HubClient Hub, PanelProcess Emulator, Func<string, string, object> Param)> StartEmulatorAndProfile(int detectors, params string[] mainArgs)
    {
        var (main, emulator) = await StartEmulator(0, detectors, mainArgs);

        var profiles = await main.GetJson("/profileManager/profiles");
        var slave = new PanelProcess((await main.GetString($"/profileManager/connect?profileId={profiles[0].GetProperty("id").GetString()}")).TrimEnd('/'), null);
        await slave.GetString("/ServerInfo");
        var hub = await HubClient.Connect(slave.Url + "/aggregator");

        // The profile's PM3 instrument connects to the emulator, which sends it its parameters 2 s later.
        var deadline = DateTime.UtcNow.AddSeconds(30);
        var instrument = profiles[0].GetProperty("instruments")[0];
        // Builds the anonymous object the hub takes as a parameter key, for the profile's first
        // instrument and device number 1.
        object Param(string device, string id) => new
        {
            InstrumentId = instrument.GetProperty("id").GetString(), InstrumentIndex = instrument.GetProperty("index").GetInt32(),
            DeviceId = device, DeviceNumber = 1, Id = id,
        };
        (JsonElement Result, string Error) analysisTime;
        // Polls every 250 ms for up to 30 s until the hub returns an object for H1 AnalysisTime,
        // which it does only after the emulator has sent its params.
        while ((analysisTime = await hub.Invoke("GetParameter", Param("H", "AnalysisTime"))).Result.ValueKind != JsonValueKind.Object && DateTime.UtcNow < deadline)
            await Task.Delay(250);
        Assert.True(analysisTime.Result.ValueKind == JsonValueKind.Object, $"H1AnalysisTime not received: {analysisTime.Error}\n{main.Output}");
        // Assigned arrives as text and is parsed with the invariant culture, so a decimal point is
        // read the same on any machine.
        Assert.Equal(AnalysisTime, double.Parse(analysisTime.Result.GetProperty("Assigned").ToString(), System.Globalization.CultureInfo.InvariantCulture));
        return (main, slave, hub, emulator, Param);
    }

    /// <summary>
    /// Main with the given arguments runs the emulator on TCP 2010 from a preset of a PM3 chromatograph with one start
    /// channel, its stage as given, and flame ionisation detectors FID1, FID2... on the channels of their numbers.
    /// </summary>
    private async Task<(PanelProcess Main, PanelProcess Emulator)> StartEmulator(int stage, int detectors = 1, params string[] mainArgs)
    {
        Directory.CreateDirectory(Path.Combine(_dataDir, "EmulatorPresets"));
        // The inner writer is disposed before the archive, so the entry is complete when the zip
        // is closed and Main reads it.
        using (var zip = ZipFile.Open(Path.Combine(_dataDir, "EmulatorPresets", "GC.zip"), ZipArchiveMode.Create))
        using (var vcc = new StreamWriter(zip.CreateEntry("GC.vcc").Open()))
            vcc.Write($"""
                <Devices>
                  <Device Id="C" Number="1"><Param Id="Version" Assigned="1.0" Wrong="False" Sendable="True" /></Device>
                  <Device Id="N" Number="1"><Param Id="X" Wrong="False" Sendable="False" /></Device>
                  <Device Id="H" Number="1"><Param Id="Stage" Measured="{stage}" Wrong="False" Sendable="True" /><Param Id="CST" Measured="0" Wrong="False" Sendable="True" />
                    <Param Id="AnalysisTime" Assigned="{AnalysisTime.ToString(System.Globalization.CultureInfo.InvariantCulture)}" Wrong="False" Sendable="True" /></Device>
                  {string.Concat(Enumerable.Range(1, detectors).Select(n => $"""
                  <Device Id="FID" Number="{n}"><Param Id="S" Wrong="False" Sendable="True" /><Param Id="Frequency" Assigned="0" Wrong="False" Sendable="True" />
                    <Param Id="M" Measured="False" Wrong="False" Sendable="True" /><Param Id="Channel" Assigned="{n}" Wrong="False" Sendable="True" /></Device>
                  """))}
                </Devices>
                """);

        // The caller's arguments go first, then Port and DefaultProfileIp; PanelProcess.Start
        // reads the URL from the first Port given.
        var main = Start(mainArgs.Concat(new[] { $"Port={FreePort()}", "DefaultProfileIp=127.0.0.1:2010" }).ToArray());
        // Main runs the emulator in Emulator mode, a child process of its own, as the chromatograph at TCP 2010.
        var emulator = new PanelProcess($"http://127.0.0.1:{await main.GetString("/Emulator/Run?config=GC&port=2010")}", null);
        var devices = (await emulator.GetJson("/EmulatorApi/State")).GetProperty("devices").EnumerateArray().Select(d => d.GetProperty("id").GetString() + d.GetProperty("number").GetInt32());
        // The emulator's devices must match the preset in order: C1, N1, H1, then FID1 up to FID
        // followed by the detector count.
        Assert.Equal(new[] { "C1", "N1", "H1" }.Concat(Enumerable.Range(1, detectors).Select(n => $"FID{n}")), devices);
        return (main, emulator);
    }

    private async Task<string> Login(string user)
    {
        // The password equals the user name; the Authorization header of the reply is passed on
        // raw as the token.
        var response = await PanelProcess.Http.PostAsync(_authServer.Url + "/login",
            new StringContent(JsonSerializer.Serialize(new { login = user, password = user }), Encoding.UTF8, "application/json"));
        Assert.True(response.IsSuccessStatusCode);
        return response.Headers.GetValues("Authorization").Single();
    }

    private PanelProcess Start(params string[] args) => StartIn(PanelProcess.ProgramFolder(), args);

    private PanelProcess StartIn(string program, params string[] args)
    {
        // The given arguments come last: a key given twice keeps its last value.
        var process = PanelProcess.Start(program, new[]
        {
            $"data_dir={_dataDir}",
            $"anl_url={_licenseServer.Url}",
            $"db_url={_licenseServer.Url}",
            $"auth_url={_authServer.Url}",
            // The message server the profile posts to; nothing answers there.
            $"msg_url=http://127.0.0.1:{FreePort()}/ws/pnl",
        }.Concat(args).ToArray());
        _processes.Add(process);
        return process;
    }

    /// <summary>
    /// Binding to port 0 lets the system pick a free port, which is read and released for the
    /// program to take.
    /// </summary>
    internal static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Processes go first so the ports they hold are freed before the wait on 2010 and the stubs'
    /// shutdown.
    /// </summary>
    public void Dispose()
    {
        foreach (var process in _processes)
            process.Dispose();
        // The emulator or player that Main ran on TCP 2010 ends with it; the next test binds that port again.
        SpinWait.SpinUntil(() =>
        {
            try
            {
                var listener = new TcpListener(IPAddress.Loopback, 2010);
                listener.Start();
                listener.Stop();
                return true;
            }
            catch (SocketException)
            {
                // Binding still fails while the port is held; SpinUntil tries again for up to 10
                // s.
                return false;
            }
        }, TimeSpan.FromSeconds(10));
        _licenseServer.Dispose();
        _authServer.Dispose();
        // Errors are ignored, so a file still open in the folder does not fail the test.
        try { Directory.Delete(_dataDir, true); } catch { }
    }

    internal sealed class PanelProcess : IDisposable
    {
        /// <summary>
        /// One client for all calls; a request that takes over 10 s ends with a timeout exception,
        /// which Get does not retry.
        /// </summary>
        public static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };
        private readonly string _url;
        private readonly Process _process;
        /// <summary>
        /// Holds the stdout and stderr lines; they arrive on other threads, so every access takes
        /// the lock.
        /// </summary>
        private readonly StringBuilder _output = new();

        public PanelProcess(string url, Process process)
        {
            _url = url;
            _process = process;
        }

        public static PanelProcess Start(string program, string[] args)
        {
            // Every start must pass a Port argument; First throws when none is given, and the
            // first one found sets the URL.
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
            // The handlers are attached before the asynchronous reads begin, so no line is missed.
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
            // Walks up from the test output folder to the one holding Rennodex.sln, the solution
            // root.
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Rennodex.sln")))
                dir = dir.Parent;
            // The configuration is the name above the framework folder: for a base folder ending
            // in bin/Debug/net10.0 it is Debug.
            var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
            return Path.Combine(dir!.FullName, "070_RennodexPanel3", "bin", configuration, "net10.0");
        }

        public string Url => _url;

        public string Output { get { lock (_output) return _output.ToString(); } }

        public async Task<HttpResponseMessage> Get(string path)
        {
            // A refused connection is retried every 250 ms for up to 60 s while the process runs;
            // a null process counts as running, so Slave and emulator URLs are retried too. Past
            // that, the error carries the program's output.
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

        /// <summary>
        /// No retry: posts go to a program already known to answer.
        /// </summary>
        public Task<HttpResponseMessage> Post(string path, string json) =>
            Http.PostAsync(_url + path, new StringContent(json, Encoding.UTF8, "application/json"));

        public async Task<string> GetString(string path)
        {
            var response = await Get(path);
            Assert.True(response.IsSuccessStatusCode, $"{path}: {response.StatusCode}\n{Output}");
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<JsonElement> GetJson(string path) => JsonDocument.Parse(await GetString(path)).RootElement;

        /// <summary>
        /// Returns the last status seen, the expected one or whatever the last poll gave after 30
        /// s.
        /// </summary>
        public async Task<HttpStatusCode> WaitFor(string path, HttpStatusCode expected)
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            HttpStatusCode code;
            while ((code = (await Get(path)).StatusCode) != expected && DateTime.UtcNow < deadline)
                await Task.Delay(250);
            return code;
        }

        /// <summary>
        /// True once the text appears in the output, false after 10 s without it.
        /// </summary>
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
            // Killing may throw when the process has already exited; the tree kill also ends the
            // processes it started.
            try { _process.Kill(entireProcessTree: true); } catch { }
            _process.Dispose();
        }
    }

    /// <summary>
    /// A SignalR hub called over its JSON protocol on a WebSocket: handshake, then invocations answered by completions.
    /// </summary>
    internal sealed class HubClient : IDisposable
    {
        /// <summary>
        /// The SignalR JSON protocol ends each message with this record separator character.
        /// </summary>
        private const char Separator = '\u001e';
        private readonly ClientWebSocket _socket = new();
        private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();
        private readonly StringBuilder _received = new();
        /// <summary>
        /// Counts invocations on this connection, giving each one a new id for its completion to be
        /// matched.
        /// </summary>
        private int _invocation;

        public static async Task<HubClient> Connect(string url)
        {
            var hub = new HubClient();
            // Replaces the "http" prefix with "ws", so http maps to ws and https, keeping its s,
            // to wss.
            await hub._socket.ConnectAsync(new Uri("ws" + url.Substring("http".Length)), CancellationToken.None);
            await hub.Send("""{"protocol":"json","version":1}""");
            // The server's handshake reply is an empty object on success or carries an error.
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
                // Type 1 is an invocation and type 3 a completion; messages of other types, and
                // completions of other ids, are read and dropped.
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
            // Frames are read until a separator has arrived; text already buffered from an earlier
            // frame is used first.
            while ((end = _received.ToString().IndexOf(Separator)) < 0)
            {
                // Each read has its own 15 s limit, so a silent hub fails the call instead of
                // hanging the test.
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(15));
                var result = await _socket.ReceiveAsync(bytes, timeout.Token);
                if (result.MessageType == WebSocketMessageType.Close)
                    throw new InvalidOperationException("The hub closed the connection.");
                // The decoder keeps its state between reads, so a UTF-8 character split across two
                // frames still decodes correctly.
                _received.Append(chars, 0, _decoder.GetChars(bytes, 0, result.Count, chars, 0));
            }
            var text = _received.ToString(0, end);
            // The message and its separator are removed, and anything after it stays buffered for
            // the next Receive.
            _received.Remove(0, end + 1);
            return JsonDocument.Parse(text).RootElement;
        }

        public void Dispose() => _socket.Dispose();
    }
}
