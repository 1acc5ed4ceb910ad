/*
 * Wraps an SSH shell and an SFTP session to one device: Upload copies every part of a package into
 * matching folders under the desktop directory, and RunScripts feeds answers to the setup script
 * through the shell. Connect must succeed first, because it opens both sessions and the shell
 * stream the other calls write to. A static event shared by all instances marks an update in
 * progress: RunScripts resets it, shell output containing the completion marker sets it, and a new
 * instance waits up to one second for it.
 */
using System.Text;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;

namespace Rennodex.Panel.Updater;

public class SSHHelper : IDisposable
{
    private static readonly ManualResetEvent _finishedEvent = new(true);
    private readonly string _ip;
    private readonly Action<string> _onMessage;
    private readonly SshClient _ssh;
    private readonly SftpClient _sftp;
    private const string Root = "/home/pi/Desktop";
    private const string Setup = "/home/pi/Desktop/Setup/";
    private ShellStream? _shellStream;
    private readonly Dictionary<string, bool> _dirs = new();

    public SSHHelper(string ip, string userName, string password, Action<string> onMessage)
    {
        if (!_finishedEvent.WaitOne(1000)) throw new Exception("Previous update not finished...");
        _ip = ip;
        _onMessage = onMessage;
        _ssh = new SshClient(ip, userName, password);
        _sftp = new SftpClient(ip, userName, password);
    }

    public bool Upload(string path, Action<KeyValuePair<string, Stream>, double> action)
    {
        _dirs.Clear();
        foreach (var pair in FilesSource.GetFiles(path))
        {
            var dir = ConstructDir(Root, Path.GetDirectoryName(pair.Key));
            CreateDirectory(_sftp, dir);
            using (var file = _sftp.Create(Path.Combine(dir, Path.GetFileName(pair.Key)??"").Replace('\\', '/')))
            {
                using var stream = pair.Value.Key;
                stream.CopyTo(file);
                file.Flush();
            }
            action.Invoke(new KeyValuePair<string, Stream>(pair.Key, pair.Value.Key), pair.Value.Value);
        }
        return true;
    }

    public bool RunScripts(string serverIp, string gcIp, int gcPort, string monitorType, string wifiSsid, string wifiPassword)
    {
        _finishedEvent.Reset();
        var stream = _shellStream!;
        stream.WriteLine("sudo su");
        stream.WriteLine("cd /home/pi/Desktop/Setup/");
        stream.WriteLine("sudo chmod 777 setupPi.sh");
        // Nothing waits for output from the earlier commands, so this pause gives them time to run
        // before the script starts.
        Thread.Sleep(3000);
        // printf prints each quoted argument on its own line, so the script reads monitor type,
        // server IP, device IP, port, SSID and password as successive input lines.
        stream.WriteLine($"printf '%s\\n' {Quote(monitorType)} {Quote(serverIp)} {Quote(gcIp??"192.168.55.99")} {Quote(gcPort.ToString())} {Quote(wifiSsid)} {Quote(wifiPassword)} | ./setupPi.sh");
        var finished = _finishedEvent.WaitOne(TimeSpan.FromMinutes(10));
        // The event is set again even after a timeout, so a later instance is not blocked.
        _finishedEvent.Set();
        return finished;
    }

    /// <summary>
    /// POSIX single-quoting: each embedded quote closes, escapes and reopens the string, so it's
    /// becomes 'it'\''s', and null becomes ''.
    /// </summary>
    private static string Quote(string? value) => $"'{(value ?? "").Replace("'", "'\\''")}'";

    public void RunCommand(string? command)
    {
        _shellStream!.WriteLine(command??"");
    }

    public bool Isconnected => _ssh?.IsConnected ?? false;

    public bool Connect()
    {
        try
        {
            _ssh.Connect();
            _sftp.Connect();
            _shellStream = _ssh.CreateShellStream("xterm-mono", 64, 128, 1000, 800, 1024*64); 
            _shellStream.DataReceived += ShellDataReceived;
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private void ShellDataReceived(object? sender, ShellDataEventArgs e)
    {
        var message = Encoding.UTF8.GetString(e.Data);
        if (message == "\r\n") return;
        if (message.Contains("Installation complete")) _finishedEvent.Set();
        _onMessage(message);
    }

    public void Disconnect()
    {
        _sftp.Disconnect();
        _ssh.Disconnect();
    }

    public void Dispose()
    {
        Disconnect();
        _ssh?.Dispose();
        _sftp?.Dispose();
    }

    private void CreateDirectory(SftpClient sftp, string directory)
    {
        if (_dirs.TryGetValue(directory, out _)) return;
        var dirs = new List<string>();
        // Collects the path and each ancestor down to, but not including, the root;
        // /home/pi/Desktop/bin yields itself, /home/pi/Desktop, /home/pi and /home, and the
        // reversal then creates parents first.
        while (directory.Length > 1)
        {
            dirs.Add(directory);
            directory = Path.GetDirectoryName(directory)!.Replace('\\', '/');
        }
        dirs.Reverse();
        foreach (var d in dirs)
        {
            _dirs[d] = true;
            try
            {
                // Listing throws when the directory is absent, which triggers its creation.
                sftp.ListDirectory(d);
            }
            catch (Exception)
            {
                sftp.CreateDirectory(d);
            }
        }
    }

    private static string ConstructDir(string root, string? dir)
        => $"{root}/{dir!.TrimStart('/', '\\').Replace('\\', '/').ToString().TrimEnd('/')}";

    private static void Callback(IAsyncResult ar)
    {
        var stream = ar.AsyncState as MemoryStream;
        stream!.Position = 0;
        var sr = new StreamReader(stream);
        sr.ReadToEnd();
    }

}
