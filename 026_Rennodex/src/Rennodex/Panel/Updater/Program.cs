/*
 * Console entry point that either installs a software package on a remote device over SSH or,
 * given a source folder and an output file on the command line, builds that package. Install
 * collects connection and setup answers from the console, uploads the first .dat file found beside
 * the executable, then runs the remote setup script with those answers.
 */
using System.Reflection;
using Renci.SshNet.Common;

namespace Rennodex.Panel.Updater;

internal class Program
{
    private static void Main(string[] args)
    {
        // The install switch takes precedence; any package-building arguments are then ignored.
        if (CommandLine.Install)
        {
            Install();
            return;
        }
            
        // Building needs an existing source directory and a non-empty output path; otherwise
        // nothing is written.
        if (string.IsNullOrEmpty(CommandLine.DistributivePath) || !Directory.Exists(CommandLine.DistributivePath) || string.IsNullOrEmpty(CommandLine.TargetPath))
        {
            Console.WriteLine("Nothing to do...");
            return;
        }
        FilesSource.CreatePackage(CommandLine.DistributivePath, CommandLine.TargetPath);
    }

    private static void Install()
    {
        var color = Console.ForegroundColor;
        Console.ForegroundColor = ConsoleColor.Magenta;
        ReadFromConsole("Login: ", out var login);
        ReadFromConsole("Password: ", out var password);
        ReadFromConsole("MonitorType (1 - Old; 2 - New; 3 - New10): ", out var monitorType);
        ReadFromConsole("Server IP: ", out var serverIp);
        ReadFromConsole("New server IP: ", out var newServerIp);
        ReadFromConsole("Chromatograph IP: ", out var gcIp);
        ReadFromConsole("Chromatograph Port: ", out var gcPortS);
        ReadFromConsole("Wi-Fi SSID: ", out var wifiSsid);
        ReadFromConsole("Wi-Fi PASSWORD: ", out var wifiPassword);
        var directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        // Only the first .dat file in enumeration order is used; with none, the method returns
        // before connecting.
        var file = Directory.EnumerateFiles(directory!, "*.dat").FirstOrDefault();
        if (file is null) return;
        var ssh = new SSHHelper(serverIp!, login!, password!, Console.WriteLine);
        if (!ssh.Connect())
        {
            Console.ForegroundColor = color;
            return;
        }
        ssh.Upload(file, (pair, d) => Console.WriteLine(pair.Key));
        // A port that does not parse as an integer falls back to 2010.
        ssh.RunScripts(newServerIp!, gcIp!, int.TryParse(gcPortS, out var port) ? port : 2010, monitorType!, wifiSsid!, wifiPassword!);
        Console.ForegroundColor = color;
    }

    private static void ReadFromConsole(string title, out string? result)
    {
        Console.Write(title);
        result = Console.ReadLine()?.TrimEnd(' ');
    }
}
