using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using Rennodex.Panel4.Launcher;
using Xunit;

namespace Rennodex.Tests.Net48.Tools
{
    /// <summary>
    /// The launcher's watcher keeping the built panel server running. Its settings come from
    /// HKLM\Software\Rennodex\Panel4 (a file-backed key under Mono); the server is a copy of the
    /// panel build in a "Panel4Launcher" folder, the only place the watcher counts servers from.
    /// Linux only: the main server is told from its child by /proc/PID/cmdline.
    /// </summary>
    public sealed class Panel4LauncherTests : IDisposable
    {
        private const string Key = @"Software\Rennodex\Panel4";
        private readonly string _root = Path.Combine(Path.GetTempPath(), "p4launcher-" + Guid.NewGuid().ToString("N"));
        private readonly string _server;

        public Panel4LauncherTests()
        {
            var folder = Path.Combine(_root, "Panel4Launcher");
            CopyDirectory(PanelBuildFolder(), folder);
            _server = Path.Combine(folder, "Rennodex.Panel3");
        }

        [Fact]
        public void Watcher_StartsTheServerFromTheSettings_KeepsOneRunning_RestartsIt_AndStopEndsIt()
        {
            var port = FreePort();
            using (var key = Registry.LocalMachine.CreateSubKey(Key))
            {
                key.SetValue("Path", _server);
                key.SetValue("Port", port);
            }

            PanelWatcher.Start();
            try
            {
                // Without a panel URL nothing is started; the settings are read again on every pass.
                Thread.Sleep(2500);
                Assert.Empty(ServerProcesses());

                using (var key = Registry.LocalMachine.CreateSubKey(Key))
                    key.SetValue("pnl_url", "http://127.0.0.1:9");
                var first = WaitForMainServer(port);

                // While it runs, no second server is started.
                Thread.Sleep(2500);
                Assert.Single(ServerProcesses(), cmdline => cmdline.Contains("/main"));
                Assert.Equal(first, SessionId(port));

                // Once it is gone (with its power-monitor child), the next pass starts a new one.
                KillServers();
                var second = WaitForMainServer(port);
                Assert.NotEqual(first, second);
            }
            finally
            {
                PanelWatcher.Stop();
            }

            Assert.True(Wait(() => ServerProcesses().Length == 0), "the servers outlived Stop");
        }

        public void Dispose()
        {
            KillServers();
            Registry.LocalMachine.DeleteSubKeyTree(Key, false);
            try { Directory.Delete(_root, true); } catch { }
        }

        private string WaitForMainServer(int port)
        {
            string sessionId = null;
            Assert.True(Wait(() => (sessionId = SessionId(port)) != null, 30), "no main server answered on port " + port);
            return sessionId;
        }

        private static string SessionId(int port)
        {
            try
            {
                using (var client = new WebClient())
                {
                    var json = client.DownloadString($"http://127.0.0.1:{port}/ServerInfo");
                    return json.Contains("\"workMode\":\"Main\"")
                        ? Regex.Match(json, "\"sessionId\":\"(\\w+)\"").Groups[1].Value
                        : null;
                }
            }
            catch (WebException)
            {
                return null;
            }
        }

        // Command lines of the processes run from the copy (the main server and its power-monitor
        // child, which names itself by file name only), found as the watcher finds them.
        private string[] ServerProcesses()
        {
            return Servers().Select(p => ReadCmdline($"/proc/{p.Id}/cmdline")).Where(c => !string.IsNullOrEmpty(c)).ToArray();
        }

        private void KillServers()
        {
            foreach (var process in Servers())
                try { process.Kill(); } catch { }
        }

        private Process[] Servers()
        {
            return Process.GetProcessesByName("Rennodex.Panel3").Where(p =>
            {
                try { return p.MainModule.FileName == _server; } catch { return false; }
            }).ToArray();
        }

        private static string ReadCmdline(string path)
        {
            try { return File.ReadAllText(path); } catch { return null; }
        }

        private static bool Wait(Func<bool> condition, int seconds = 10)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > until) return false;
                Thread.Sleep(200);
            }
            return true;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // 070's build output beside this test build: <root>/070_RennodexPanel3/bin/<configuration>/net10.0.
        private static string PanelBuildFolder()
        {
            var testFolder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
            var configuration = testFolder.Parent.Name;
            var dir = testFolder;
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Rennodex.sln")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "070_RennodexPanel3", "bin", configuration, "net10.0");
        }

        private static void CopyDirectory(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(source))
                CopyDirectory(dir, Path.Combine(target, Path.GetFileName(dir)));
        }
    }
}
