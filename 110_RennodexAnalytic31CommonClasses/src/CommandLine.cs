using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Rennodex.Analytic31.CommonClasses
{
    /// <summary>
    /// The program's command line: the executable, then "/flag" and "key=value" arguments (as the data system's
    /// engine reads them).
    /// </summary>
    public static class CommandLine
    {
        private static Dictionary<string, string> _values;

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_values != null) return _values;
                var values = new Dictionary<string, string>();
                var args = Environment.GetCommandLineArgs();
                for (var i = 1; i < args.Length; i++)
                {
                    if (args[i].StartsWith("/")) values[args[i].Substring(1).ToLower()] = "1";
                    else if (args[i].IndexOf('=') > 0) values[args[i].Substring(0, args[i].IndexOf('=')).ToLower()] = args[i].Substring(args[i].IndexOf('=') + 1);
                }
                return _values = values;
            }
        }

        /// <summary>The executable as the command line names it.</summary>
        public static string ExeNameOriginal
        {
            get { return Environment.GetCommandLineArgs()[0]; }
        }

        /// <summary>Full path of the executable.</summary>
        public static string ExeName
        {
            get { return Process.GetCurrentProcess().MainModule.FileName; }
        }

        /// <summary>Started by the instrument panel: it passes the session and the device.</summary>
        public static bool IsStartFromPanel
        {
            get { return Values.ContainsKey("sessionid") && Values.ContainsKey("deviceid"); }
        }
    }

    /// <summary>Starting outside programs.</summary>
    public static class External
    {
        public static void Run(string fileName, string arguments)
        {
            Process.Start(fileName, arguments);
        }
    }
}
