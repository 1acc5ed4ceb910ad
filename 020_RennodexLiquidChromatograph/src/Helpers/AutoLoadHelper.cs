/*
 * Turns launch at Windows logon on or off by keeping or removing a shortcut to the running
 * assembly in the current user's Startup folder. IsEnabled reports whether that shortcut exists.
 * Setting it true writes the shortcut through the Windows Script Host object model, and setting it
 * false deletes it.
 */
using System;
using System.IO;
using System.Reflection;

namespace Rennodex.LiquidChromatograph.Helpers
{
    internal class AutoLoadHelper
    {
        private static readonly AutoLoadHelper _instance = new AutoLoadHelper();
        private static string _linkPath;
        private const string LinkName = "ConfiguratorHPLC";
        private const string LinkExtension = ".lnk";

        public static AutoLoadHelper Instance { get { return _instance; } }

        public bool IsEnabled
        {
            get { return File.Exists(LinkPath); }
            set
            {
                if (value)
                {
                    // The shortcut starts the program with /Autoconnect, which CommandLine reads
                    // back as the Autoconnect flag.
                    CreateShortCut(LinkPath, "/Autoconnect");
                    return;
                }

                File.Delete(LinkPath);
            }
        }

        private static string LinkPath
        {
            // The path is computed on first use and then cached for the rest of the process.
            get { return _linkPath ?? (_linkPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), LinkName + LinkExtension)); }
        }

        private static void CreateShortCut(string linkPath, string arguments)
        {
            string exePath = Assembly.GetExecutingAssembly().Location;

            IWshRuntimeLibrary.IWshShortcut w = ((IWshRuntimeLibrary.IWshShortcut)(new IWshRuntimeLibrary.WshShell().CreateShortcut(linkPath)));


            w.TargetPath = exePath;
            w.IconLocation = exePath;
            w.Arguments = arguments;
            w.WorkingDirectory = Path.GetDirectoryName(exePath);
            w.Save();
        }
    }
}
