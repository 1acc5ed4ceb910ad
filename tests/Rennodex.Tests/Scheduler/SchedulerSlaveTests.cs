/*
 * Runs the built panel executable as child processes and drives a Slave's scheduler over HTTP.
 * StartSlave first runs a Main server just long enough to create the default profile, then kills
 * it. It then adds any extra instruments to that profile on disk, starts the Slave on a new port
 * and waits until /scheduler/proxy returns a plan. The constructor starts a licence server and an
 * HttpListener that answers the panel's token-parse calls. Dispose releases these, along with
 * every child process and the temporary data directory. Child output is collected under a lock so
 * tests can search it for log lines.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Rennodex.Panel.Common;
using Rennodex.Panel.Instrument.Aggregator;
using Rennodex.Tests.Panel3;
using Xunit;

namespace Rennodex.Tests.Scheduler;

/// <summary>
/// The scheduler of a Slave run from the built panel program, as the README starts it: a Main server makes the
/// default GC profile (PM3 at 127.0.0.1:2010), then a Slave runs that profile and is driven over its /scheduler
/// routes. Sign-in: the panel parses the caller's token at auth_url; the test's listener answers with a user who
/// may change the sequence. The Analytic 4 address is the licence-server stand-in, which refuses every licence.
/// </summary>
[Collection(nameof(Panel3ServerTests))]
public sealed class SchedulerSlaveTests : IDisposable
{
    /// <summary>
    /// This is the exact Authorization value AnswerAuth accepts; any other value, or none, gets
    /// 401.
    /// </summary>
    private const string Token = "operator-token";
    /// <summary>
    /// A single HttpClient is shared by all tests, and each request is bounded at 30 s.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };
    /// <summary>
    /// Each test instance gets a fresh temp directory, passed as data_dir, so profiles written in
    /// one test do not reach another.
    /// </summary>
    private readonly string _dataDir = Directory.CreateTempSubdirectory("scheduler-slave-").FullName;
    private readonly Rennodex.Stubs.LicenseServer.LicenseServer _licenseServer = new(Panel3ServerTests.FreePort());
    private readonly HttpListener _auth = new();
    private readonly string _authUrl = $"http://127.0.0.1:{Panel3ServerTests.FreePort()}";
    private readonly List<Process> _processes = new();
    private readonly StringBuilder _output = new();
    /// <summary>
    /// Points at whichever server is being addressed: first the Main server, then the Slave.
    /// </summary>
    private string _url;

    public SchedulerSlaveTests()
    {
        _licenseServer.Start();
        _auth.Prefixes.Add(_authUrl + "/");
        _auth.Start();
        // Runs unawaited for the listener's lifetime and returns once Dispose closes the listener.
        Task.Run(AnswerAuth);
    }

    [Fact]
    public async Task TheSchedulerListsThePeripheralPluginsAndTheRetentionTimeLock()
    {
        await StartSlave();

        var plugins = await GetJson("/scheduler/plugins");
        var ids = plugins.EnumerateArray().Select(p => p.GetProperty("Id").GetString()).ToList();
        Assert.Contains("Rennodex.Periphery.Autostart", ids);
        Assert.Contains("Rennodex.Periphery.PyrolyticEvaporator", ids);
        var singleActions = await GetJson("/scheduler/singleActionsPlugins");
        Assert.Contains("Rennodex.Panel.Scheduler.SingleActions.RetentionTimeLock",
            singleActions.EnumerateArray().Select(p => p.GetProperty("Id").GetString()));
    }

    [Fact]
    public async Task APlanMadeThroughTheRoutesIsSavedByNameAndLoadedBack()
    {
        await StartSlave();
        var (eventId, taskId) = await MakePlan();

        // The save call is a plain GET with no token, while removeEvent and load below are posted
        // with Token.
        Assert.True((await Http.GetAsync(_url + "/scheduler/save?name=Morning")).IsSuccessStatusCode);
        Assert.Contains("Morning", (await GetJson("/scheduler/plans")).EnumerateArray().Select(p => p.GetString()));
        Assert.Equal(HttpStatusCode.OK, (await Post($"/scheduler/removeEvent?eventId={eventId}", null, Token)).StatusCode);
        // The raw proxy text is searched for the id, so its absence shows the event left the live
        // plan.
        Assert.DoesNotContain(eventId, await GetString("/scheduler/proxy"));

        Assert.Equal(HttpStatusCode.OK, (await Post("/scheduler/load?name=Morning", null, Token)).StatusCode);
        var loaded = (await GetJson("/scheduler/proxy")).GetProperty("Events").EnumerateArray()
            .Single(e => e.GetProperty("Id").GetString() == eventId);
        var task = Assert.Single(loaded.GetProperty("Tasks").EnumerateArray());
        Assert.Equal(taskId, task.GetProperty("TaskId").GetString());
        // Two entries, matching the two samples MakePlan gives the task.
        Assert.Equal(2, task.GetProperty("SampleInfos").GetArrayLength());
        Assert.Equal("Rennodex.Panel.Aggregator.Scheduler.GroupActions.Report",
            Assert.Single(loaded.GetProperty("GroupActions").EnumerateArray()).GetProperty("Id").GetString());
    }

    [Fact]
    public async Task StartBySignedInUserIsRefusedByTheLicenceServerAndNoTaskRuns()
    {
        // The licence covers the MSD and HPLC instruments: the GC profile gets an MSD beside its chromatograph.
        await StartSlave(new InstrumentInfo
        {
            PluginId = "MSD", Name = "MSD", IsActive = true,
            ConnectionParameters = new ConnectionParameters
            {
                Address = BitConverter.ToUInt32(IPAddress.Loopback.GetAddressBytes(), 0), Port = Panel3ServerTests.FreePort()
            }
        });
        await MakePlan();

        // Without a token, start is refused with 403, and so is StartSingleAnalysis; with Token
        // the request itself is accepted even though the licence check then refuses the run.
        Assert.Equal(HttpStatusCode.Forbidden, (await Post("/scheduler/start", null, null)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await Http.GetAsync(_url + "/scheduler/StartSingleAnalysis?vialNumber=1")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Post("/scheduler/start", null, Token)).StatusCode);

        // A fixed 2-second wait gives the Slave time to act on the start before its status and log
        // are read.
        await Task.Delay(2000);
        Assert.Equal("0", await GetString("/scheduler/status"));
        var task = (await GetJson("/scheduler/proxy")).GetProperty("Events").EnumerateArray()
            .SelectMany(e => e.GetProperty("Tasks").EnumerateArray()).Single();
        Assert.Equal(0, task.GetProperty("CyclesCompleted").GetInt32());
        // The licence check refused the start before the scheduler's engine was handed the plan.
        string output;
        // Copied under the same lock the output handlers take, because they append from other
        // threads.
        lock (_output) output = _output.ToString();
        Assert.Contains("[WAR] LicenseChecker :", output);
        Assert.DoesNotContain("SchedulerEngine :", output);
    }

    /// <summary>An event holding one analysis task of two samples, with the group report over the task.</summary>
    private async Task<(string EventId, string TaskId)> MakePlan()
    {
        // Each answer feeds the next call: the event id goes to addTask, and the new task id goes
        // to addSampleInfo and addGroupAction.
        var @event = JsonDocument.Parse(await Read(await Post("/scheduler/addEvent?eventType=Ready", null, Token))).RootElement;
        var eventId = @event.GetProperty("Id").GetString();
        var tasks = JsonDocument.Parse(await Read(await Post($"/scheduler/addTask?eventId={eventId}&count=1&position=-1", "[]", Token))).RootElement;
        var taskId = Assert.Single(tasks.EnumerateArray()).GetProperty("TaskId").GetString();
        // The task ids are sent as a JSON array body, reused by the sample and group-action calls.
        var taskIds = JsonSerializer.Serialize(new[] { taskId });
        Assert.Single(JsonDocument.Parse(await Read(await Post($"/scheduler/addSampleInfo?eventId={eventId}", taskIds, Token))).RootElement.EnumerateArray());
        var group = await Post($"/scheduler/addGroupAction?eventId={eventId}&groupActionId=Rennodex.Panel.Aggregator.Scheduler.GroupActions.Report", taskIds, Token);
        Assert.Equal(HttpStatusCode.OK, group.StatusCode);
        return (eventId, taskId);
    }

    private async Task StartSlave(params InstrumentInfo[] extraInstruments)
    {
        var mainUrl = $"http://127.0.0.1:{Panel3ServerTests.FreePort()}";
        // DefaultProfileIp makes the Main server create the default profile; _url is pointed at it
        // so GetJson can read the profile list.
        var main = Start("/Main", $"Port={new Uri(mainUrl).Port}", "DefaultProfileIp=127.0.0.1:2010");
        _url = mainUrl;
        // GetJson retries until the server answers, so this also waits for the Main server to
        // start; the first profile's id is taken.
        var profileId = (await GetJson("/profileManager/profiles"))[0].GetProperty("id").GetString();
        // The Main server is stopped before the profile is edited on disk and the Slave is started
        // over the same data directory.
        main.Kill(entireProcessTree: true);
        main.WaitForExit();

        var profiles = new AggregatorProfiles(Path.Combine(_dataDir, "AggregatorProfiles"));
        var profile = profiles.Single(p => p.Id == profileId);
        foreach (var instrument in extraInstruments)
            profile.Instruments.Add(instrument);
        profiles.Save(profile);

        _url = $"http://127.0.0.1:{Panel3ServerTests.FreePort()}";
        Start($"ProfileId={profileId}", $"Port={new Uri(_url).Port}", "/UnCloseable");
        // The scheduler is made with the profile's aggregator, after the server answers.
        var deadline = DateTime.UtcNow.AddSeconds(30);
        // GetString already retries refused connections; this loop also waits while the proxy
        // answers empty or "null", for up to 30 s, and then continues even if it is still empty.
        while (await GetString("/scheduler/proxy") is "" or "null" && DateTime.UtcNow < deadline)
            await Task.Delay(250);
    }

    private Process Start(params string[] args)
    {
        var program = ProgramFolder();
        // The executable is started with its own folder as the working directory, and its output
        // and error are redirected for the log checks.
        var psi = new ProcessStartInfo(Path.Combine(program, "Rennodex.Panel3"))
        {
            WorkingDirectory = program,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // Every process gets the data directory and the licence, auth and message addresses after
        // its own arguments.
        foreach (var a in args.Concat(new[]
                 {
                     $"data_dir={_dataDir}", $"anl_url={_licenseServer.Url}", $"auth_url={_authUrl}",
                     // The message server the profile posts to; nothing answers there.
                     $"msg_url=http://127.0.0.1:{Panel3ServerTests.FreePort()}/ws/pnl",
                 }))
            psi.ArgumentList.Add(a);
        var process = Process.Start(psi)!;
        // e.Data is null at the end of a stream; AppendLine then adds only a line break.
        process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        process.ErrorDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        // Keeping every process, including the Slave, lets Dispose kill it.
        _processes.Add(process);
        return process;
    }

    /// <summary>The auth server's parse call: the user of the token comes back in the X-User header.</summary>
    private async Task AnswerAuth()
    {
        while (_auth.IsListening)
        {
            HttpListenerContext context;
            try { context = await _auth.GetContextAsync(); }
            catch (Exception) { return; }
            // Only /parse with the exact token gets a user; the header holds the serialized user
            // with the modify_sequence permission that the signed-in plan calls need.
            if (context.Request.Url!.AbsolutePath == "/parse" && context.Request.Headers["Authorization"] == Token)
                context.Response.Headers["X-User"] = JsonSerializer.Serialize(new { userId = "operator", permissions = new[] { "modify_sequence" } });
            else
                context.Response.StatusCode = (int)HttpStatusCode.Unauthorized;
            // Closing the response sends its status and headers to the panel.
            context.Response.Close();
        }
    }

    private async Task<HttpResponseMessage> Post(string path, string json, string token)
    {
        // A null body becomes empty JSON-typed content, so every post carries a content type.
        var request = new HttpRequestMessage(HttpMethod.Post, _url + path)
        {
            Content = new StringContent(json ?? "", Encoding.UTF8, "application/json")
        };
        if (token != null)
            request.Headers.TryAddWithoutValidation("Authorization", token);
        return await Http.SendAsync(request);
    }

    private static async Task<string> Read(HttpResponseMessage response)
    {
        // Any non-success status fails the test, with the request URI and status in the message.
        Assert.True(response.IsSuccessStatusCode, $"{response.RequestMessage!.RequestUri}: {response.StatusCode}");
        return await response.Content.ReadAsStringAsync();
    }

    private async Task<string> GetString(string path)
    {
        // Connection failures are retried every 250 ms; after 60 s the filter turns false and the
        // HttpRequestException escapes. A failing status is not retried, because Read's assertion
        // throws at once.
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (true)
        {
            try { return await Read(await Http.GetAsync(_url + path)); }
            catch (HttpRequestException) when (DateTime.UtcNow < deadline) { await Task.Delay(250); }
        }
    }

    private async Task<JsonElement> GetJson(string path) => JsonDocument.Parse(await GetString(path)).RootElement;

    private static string ProgramFolder()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test output folder until the solution file is found.
        while (!File.Exists(Path.Combine(dir!.FullName, "Rennodex.sln")))
            dir = dir.Parent;
        // The configuration is the name of the test output's parent folder, so bin/Debug/net10.0
        // gives Debug and the panel is run from the same configuration.
        var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        return Path.Combine(dir.FullName, "070_RennodexPanel3", "bin", configuration, "net10.0");
    }

    public void Dispose()
    {
        foreach (var process in _processes)
        {
            // Errors from killing a process that has already exited are ignored, so every process
            // is still disposed.
            try { process.Kill(entireProcessTree: true); process.WaitForExit(); } catch { }
            process.Dispose();
        }
        _auth.Close();
        _licenseServer.Dispose();
        // Deleting the data directory is best effort, so a file still held open does not fail the
        // test.
        try { Directory.Delete(_dataDir, true); } catch { }
    }
}
