/*
 * Updates and reboots a touch-screen device from the panel UI over SSH. UpdateTouch asks for a
 * package file, lets the user edit connection and setup values, uploads the package while showing
 * progress, then runs the remote setup and reports the outcome in pop-ups. Reboot connects and
 * keeps sending a forced reboot until the connection drops.
 */
using System.Diagnostics.CodeAnalysis;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Renci.SshNet.Sftp;

namespace Rennodex.Panel.Updater;


public static class TouchScreenUpdater
{
    /// <summary>
    /// Opaque red in ARGB, used for every pop-up here.
    /// </summary>
    private const uint Red = 0xFFFF0000;

    public static void UpdateTouch(string serverIp, string address, int port)
    {
        var filePath = FileNameHelper.GetOpenFileName("", "Image file");
        if (filePath is null || !File.Exists(filePath))
        {
            MessageHelper.PopupMessage("File \"{0}\" does not exists", Ph.P(filePath), Red);
            return;
        }

        string login = "pi";
        string password = "raspberry";
        string monitorType = "2";
        var newServerIp = serverIp;
        var wifiSsid = "HuaweiRES3";
        var wifiPassword = "<wifi-password>";
        const string title = "Parameters";
        // Each item reads and writes a local through closures, so values changed in the editor
        // reach the connection and script calls below; a non-numeric port makes int.Parse throw.
        EditableItem<string>[] items =
        [
            new("Login:", () => login, s => login = s),
            new("Password:", () => password, s => password = s),
            new("MonitorType (1 - Legacy 7\"(before 07.2026); 2 - 7\"; 3 - 10\"):", () => monitorType, s => monitorType = s),
            new("Server IP:", () => serverIp, s => serverIp = s),
            new("New Server IP:", () => newServerIp, s => newServerIp = s),
            new("New Gc IP:", () => address, s => address = s),
            new("New Gc Port:", () => port.ToString() ?? "", s => port = int.Parse(s)),
            new("Wi-Fi SSID:", () => wifiSsid, s => wifiSsid = s),
            new("Wi-Fi PASSWORD:", () => wifiPassword, s => wifiPassword = s)
        ];
        if (!MessageHelper.Edit(title, items))return;
        // Script output lines starting with ### are shown to the user with the marker removed;
        // every line is logged.
        using var ssh = new SSHHelper(serverIp, login, password, s =>
        {
            EventsLogger.Info("TouchScreenUpdaterSSH", s);
            if(s.StartsWith("###"))
                MessageHelper.PopupMessage(s.Replace("###", ""), Ph.P(), Red);
            if (s.IndexOf("Installation complete", StringComparison.InvariantCultureIgnoreCase) > -1)
                EventsLogger.Info("TouchScreenUpdater", $"Обновление малины прошло успешно!");
        });
        if (!ssh.Connect())
        {
            MessageHelper.PopupMessage($"Could not connect to remote device...", Ph.P(), Red);
            return;
        }

        try
        {
            MessageHelper.PopupMessage("Загрузка ПО", Ph.P(), Red);
            ssh.Upload(filePath, (pair, d) =>
            {
                EventsLogger.Info("TouchScreenUpdater SFTP File Copy", pair.Key);
                ProgressHelperEx.Title = $"Firmware uploading: {Path.GetFileName(pair.Key).Replace("Microsoft.", "").Replace("AspNetCore.", "")}";
                // d is the share of parts sent before this one, e.g. 0, 25, 50 and 75 for four
                // parts, so it never reaches 100.
                ProgressHelperEx.Percents = d;
            });
        }
        catch (NotSignedException)
        {
            // Thrown by the package reader when the signature check fails; any other upload error
            // is reported as a file format problem.
            MessageHelper.PopupMessage("File not signed.", Ph.P(), Red);
            return;
        }
        catch (Exception)
        {
            MessageHelper.PopupMessage($"Error: unknown file format", Ph.P(), Red);
            return;
        }
        MessageHelper.PopupMessage("Установка ПО", Ph.P(), Red);
        // The script receives the new server IP, while the connection above used the current one.
        var result = ssh.RunScripts(newServerIp, address, port, monitorType, wifiSsid, wifiPassword);
        if(result)MessageHelper.PopupMessage("Установка завершена успешно", Ph.P(), Red);
        else MessageHelper.PopupMessage("Установка завершена некорректно", Ph.P(), Red);
    }
    
    public static bool Reboot(string serverIp)
    {
        using var ssh = new SSHHelper(serverIp, "pi", "raspberry", s =>
        {
            EventsLogger.Info("TouchScreenUpdaterSSH", s);
        });
        if (!ssh.Connect())
        {
            MessageHelper.PopupMessage($"Could not connect to remote device...", Ph.P(), Red);
            return false;
        }
        ssh.RunCommand("sudo su");
        var ticks = 0;
        // The check happens before the increment, so there are at most 15 attempts one second
        // apart; true is returned even if the device stays connected.
        while (ssh.Isconnected && ticks++ < 15)
        {
            Thread.Sleep(1000);
            ssh.RunCommand("reboot -f");
        }
        return true;
    }
}
