/*
 * Starts the calculation service once per test class as a child dotnet process and checks its Info
 * and Download endpoints over HTTP. The fixture finds the service's build output next to the test
 * project and passes it a free port and a temporary data folder on the command line. It then waits
 * until Info answers, after which the tests share its HttpClient. Dispose stops the process before
 * deleting the data folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;
using Xunit;

namespace Rennodex.Tests.Analytic4Tests;

/// <summary>
/// Runs the calculation service from its own build folder (where its modules lie) as a child
/// process on a free port and talks to it on 127.0.0.1.
/// </summary>
public sealed class CalculationsServiceFixture : IDisposable
{
    private readonly Process _process;

    public string BinDir { get; }
    public string DataDir { get; }
    public HttpClient Http { get; }

    public CalculationsServiceFixture()
    {
        // Trims the trailing separator so DirectoryInfo names the framework folder itself; for
        // ".../bin/Debug/net8.0/" the configuration is "Debug" and baseDir.Name is "net8.0".
        var baseDir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        var configuration = baseDir.Parent!.Name;
        var root = baseDir;
        // Walks up until an ancestor holds the service project folder, then uses the test's own
        // configuration and framework under that project's bin folder.
        while (!Directory.Exists(Path.Combine(root.FullName, "129_RennodexAnalytic4Calculations")))
            root = root.Parent!;
        BinDir = Path.Combine(root.FullName, "129_RennodexAnalytic4Calculations", "bin", configuration, baseDir.Name);

        // A fresh temporary folder per fixture keeps the service's data apart between runs; Info
        // reports the free space for it.
        DataDir = Directory.CreateTempSubdirectory("a4calc").FullName;
        var port = FreePort();
        var start = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = BinDir,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.ArgumentList.Add(Path.Combine(BinDir, "Rennodex.Analytic4.Calculations.dll"));
        // The service takes its settings as key=value arguments.
        start.ArgumentList.Add($"Port={port}");
        start.ArgumentList.Add($"data_dir={DataDir}");
        _process = Process.Start(start)!;
        // Both redirected streams are read and discarded, so the child never stalls on a full
        // pipe.
        _process.OutputDataReceived += (_, _) => { };
        _process.ErrorDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/"), Timeout = TimeSpan.FromSeconds(10) };
        // Polls Info for up to 30 seconds; any HTTP response, whatever its status, ends the wait.
        var until = DateTime.UtcNow.AddSeconds(30);
        while (true)
        {
            try
            {
                Http.GetAsync("Info").Result.Dispose();
                break;
            }
            catch (AggregateException) when (DateTime.UtcNow < until && !_process.HasExited)
            {
                Thread.Sleep(200);
            }
        }
    }

    private static int FreePort()
    {
        // Port 0 lets the OS pick a free port, which is read back and released for the service to
        // bind.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        Http.Dispose();
        // Kills the process only if it is still running, then waits up to five seconds so it lets
        // go of files in DataDir before the folder is deleted.
        if (!_process.HasExited)
            _process.Kill();
        _process.WaitForExit(5000);
        _process.Dispose();
        Directory.Delete(DataDir, true);
    }
}

public class CalculationsServiceTests : IClassFixture<CalculationsServiceFixture>
{
    /// <summary>
    /// Module names in the order Info must list them.
    /// </summary>
    private static readonly string[] Modules =
    {
        "Analytic3Core.dll",
        "Rennodex.Analytic31.Gost31371_7_2020.dll",
        "Rennodex.Analytic31.Gost31369_2021.dll",
        "Rennodex.Analytic31.Gost34704_2020.dll",
        "Rennodex.Analytic31.Gost34723_2021.dll",
    };

    private readonly CalculationsServiceFixture _service;

    public CalculationsServiceTests(CalculationsServiceFixture service)
    {
        _service = service;
    }

    [Fact]
    public async Task Info_ReportsEachModuleHashAndVersion_AndFreeSpaceOfDataDir()
    {
        using var doc = JsonDocument.Parse(await _service.Http.GetStringAsync("Info"));
        var info = doc.RootElement;

        Assert.Equal("calcs", info.GetProperty("mode").GetString());
        Assert.True(info.GetProperty("freeSpace").GetInt64() > 0);
        var modules = info.GetProperty("modules").EnumerateArray().ToArray();
        Assert.Equal(Modules, modules.Select(m => m.GetProperty("name").GetString()));
        foreach (var module in modules)
        {
            // hashOriginal must be 32 lowercase hex digits; only its shape is checked.
            Assert.Matches("^[0-9a-f]{32}$", module.GetProperty("hashOriginal").GetString());
            var file = Path.Combine(_service.BinDir, module.GetProperty("name").GetString()!);
            Assert.True(File.Exists(file), file);
            // hash must equal the MD5 of the file now in BinDir, in lowercase hex.
            Assert.Equal(Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(file))), module.GetProperty("hash").GetString());
            Assert.Equal(FileVersionInfo.GetVersionInfo(file).FileVersion, module.GetProperty("version").GetString());
        }
    }

    [Fact]
    public async Task Download_ReturnsModuleFileFromItsFolder()
    {
        using var response = await _service.Http.GetAsync("Download?fileName=" + Modules[0]);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The module comes back with a Content-Disposition file name equal to its own name and
        // with its exact bytes.
        Assert.Equal(Modules[0], response.Content.Headers.ContentDisposition!.FileName);
        Assert.Equal(File.ReadAllBytes(Path.Combine(_service.BinDir, Modules[0])), await response.Content.ReadAsByteArrayAsync());
    }

    /// <summary>
    /// Both a relative step out of the folder and an absolute path must get 400.
    /// </summary>
    [Theory]
    [InlineData("../Rennodex.Analytic4.Calculations.dll")]
    [InlineData("/etc/hostname")]
    public async Task Download_RefusesPathOutsideItsFolder(string fileName)
    {
        using var response = await _service.Http.GetAsync("Download?fileName=" + Uri.EscapeDataString(fileName));

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }
}
