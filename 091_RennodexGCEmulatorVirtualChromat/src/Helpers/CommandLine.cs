/*
 * Parses the process's command-line arguments once, in the static constructor, into a dictionary
 * with lowercase keys, and exposes selected options as static properties. Each property looks up
 * its own name: the reflected getter name without its first four characters, so the Config getter
 * looks up "config". Arguments that start with a slash become flags with a non-null marker value.
 * Arguments of the form key=value store the value with double quotes removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    public static class CommandLine
    {
        private static readonly Dictionary<string, string> Params;

        static CommandLine()
        {
            Params = new Dictionary<string, string>();
            FillParams();
        }

        private static void FillParams()
        {
            // Skip(1) drops the first element, which is the program's own path.
            var arguments = Environment.GetCommandLineArgs().Skip(1);
            foreach (var argument in arguments)
            {
                // Only a slash at position zero marks a flag; for example, "/Close" stores the key
                // "close".
                if (argument.IndexOf("/", StringComparison.Ordinal) == 0)
                {
                    Params[argument.Substring(1).ToLower()] = "Exists";
                }
                else
                {
                    int pos = argument.IndexOf("=", StringComparison.Ordinal);
                    // pos > 0 requires a non-empty key, so an argument that starts with '=' or has
                    // no '=' is ignored. A repeated key overwrites the earlier value.
                    if (pos > 0)
                    {
                        // For example, GcPort="5000" stores the key "gcport" with the value 5000.
                        Params[argument.Substring(0, pos).ToLower()] =
                            argument.Substring(pos + 1).Replace("\"", "");
                    }
                }
            }
        }

        private static string GetParam(string key)
        {
            string value;
            return Params.TryGetValue(key.ToLower(), out value) ? value : null;
        }

        private static string GetParam(System.Reflection.MethodBase method)
        {
            // Substring(4) strips the "get_" prefix of a property getter's name, so get_GcPort
            // becomes GcPort, which is looked up as "gcport".
            return GetParam(method.Name.Substring(4));
        }

        public static string Config
        {
            get { return GetParam(System.Reflection.MethodInfo.GetCurrentMethod()); }
        }

        public static bool Close
        {
            // True whenever /close or close=... was given, whatever the value.
            get { return GetParam(System.Reflection.MethodInfo.GetCurrentMethod()) != null; }
        }

        public static string ImportAddress
        {
            get { return GetParam(System.Reflection.MethodInfo.GetCurrentMethod()); }
        }

        public static string TargetFileName
        {
            get { return GetParam(System.Reflection.MethodInfo.GetCurrentMethod()); }
        }

        public static int? GcPort
        {
            get
            {
                var p = GetParam(System.Reflection.MethodInfo.GetCurrentMethod());
                // A missing key or a value that is not a valid integer gives null.
                if (string.IsNullOrEmpty(p)) return null;
                int result;
                if (int.TryParse(p, out result)) return result; 
                return null;
            }
        }

        public static string EmulatorConfig
        {
            get { return GetParam(System.Reflection.MethodInfo.GetCurrentMethod()); }
        }
    }
}
