using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel3.Controllers;

namespace Rennodex.Panel3.Helpers
{
    /// <summary>
    /// Distributives of this program that a main server hands to local servers (update/manifest,
    /// update/getdistributive), kept in the Distributives folder of the data folder, one per
    /// operating system: "windows" (the installer, put there by hand) and "linux" (a tar of the
    /// running program under app/ with the install.sh shipped beside it, made at start).
    /// </summary>
    public static class UpdateDistributives
    {
        private const string Windows = "windows";
        private const string Linux = "linux";
        private const string InstallScript = "install.sh";

        public static string Folder => Path.Combine(StoragePathHelper.DataFolder, "Distributives");

        public static string CurrentOs => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? Windows : Linux;

        public static bool IsKnownOs(string os) => os == Windows || os == Linux;

        public static string GetFileName(string os) => os == Windows ? "Rennodex.Panel3.Setup.exe" : "Rennodex.Panel3.tar.gz";

        public static string GetPath(string os) => Path.Combine(Folder, GetFileName(os));

        public static UpdateManifest GetManifest(string os)
        {
            var file = new FileInfo(GetPath(os));
            var manifest = new UpdateManifest { os = os, available = file.Exists && file.Length > 0 };
            if (!manifest.available)
                return manifest;

            manifest.size = file.Length;
            using (var stream = file.OpenRead())
                manifest.sha256 = Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
            manifest.version = os == Windows ? GetWindowsVersion(file.FullName) : ReadLinuxVersion();
            return manifest;
        }

        /// <summary>Version the installer carries in its file version.</summary>
        public static string GetWindowsVersion(string file) => FileVersionInfo.GetVersionInfo(file).FileVersion;

        /// <summary>
        /// On Linux, packs the running program into the Linux distributive unless the one there is
        /// newer than the program; without an install.sh beside the program there is nothing to
        /// install with, and no distributive is made.
        /// </summary>
        public static void BuildLinuxDistributiveInBackground()
        {
            if (CurrentOs != Linux)
                return;
            Task.Run(async () =>
            {
                try
                {
                    var appFolder = AppContext.BaseDirectory;
                    var script = Path.Combine(appFolder, InstallScript);
                    var target = new FileInfo(GetPath(Linux));
                    var program = new FileInfo(Assembly.GetExecutingAssembly().Location);
                    if (!File.Exists(script) || target.Exists && target.LastWriteTimeUtc >= program.LastWriteTimeUtc)
                        return;

                    Directory.CreateDirectory(Folder);
                    var part = target.FullName + ".part";
                    // The program goes under app/, its install.sh to the top, where the installing
                    // server runs it; a data folder inside the program folder stays out.
                    var data = Path.GetRelativePath(appFolder, Path.GetFullPath(StoragePathHelper.DataFolder));
                    var result = await ProcessRunner.RunAsync("tar", [
                        "-czf", part, "--exclude=./" + data, "--transform=s,^\\./install\\.sh$,install.sh,;s,^\\.,app,", "-C", appFolder, "."
                    ], Folder, TimeSpan.FromMinutes(10), nameof(UpdateDistributives));
                    if (result.ExitCode != 0)
                    {
                        EventsLogger.Warning(nameof(UpdateDistributives), $"Дистрибутив для Linux не собран: tar {result.ExitCode}. {result.Output}");
                        File.Delete(part);
                        return;
                    }

                    File.Move(part, target.FullName, true);
                    EventsLogger.Info(nameof(UpdateDistributives), "Собран дистрибутив для Linux: " + target.FullName);
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(nameof(UpdateDistributives), ex, "{3E1D7B0A-55C2-4A8F-9B61-7D0C2E4F8A13}");
                }
            });
        }

        private static string ReadLinuxVersion() => Assembly.GetExecutingAssembly().GetName().Version?.ToString();
    }
}
