/*
 * Parses the process command line once, in the static constructor, into a map of lower-cased
 * names. A switch such as /Close is stored with the value "Exists", and Name=Value pairs are
 * stored with quotes removed. Each property looks itself up by its own getter name, so the
 * property name is the option name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    public static class CommandLine
    {
        static CommandLine()
        {
            Params = new Dictionary<string, string>();
            FillParams();
        }

        private static void FillParams()
        {
            var args = Environment.GetCommandLineArgs();
            // The first element is the program path, not an argument.
            foreach (var item in args.Skip(1))
            {
                if (item.IndexOf("/", StringComparison.Ordinal) == 0)
                {
                    Params[item.Substring(1).ToLower()] = "Exists";
                    continue;
                }
                var index = item.IndexOf("=", StringComparison.Ordinal);
                // Arguments with no "=" or starting with it are dropped; a later duplicate
                // overwrites an earlier one.
                if (index <= 0) continue;
                var name = item.Substring(0, index).ToLower();
                var value = item.Substring(index + 1).Replace("\"", "");
                Params[name] = value;
            }
        }

        private static string GetParam(string key)
        {
            return Params.TryGetValue(key.ToLower(), out string param) ? param : null;
        }

        private static string GetParam(MethodBase method)
        {
            // A property getter is named get_Config, so cutting four characters leaves Config,
            // which is then looked up as config.
            return GetParam(method.Name.Substring(4));
        }

        private static readonly Dictionary<string, string> Params;

        public static string Config => GetParam(MethodBase.GetCurrentMethod());

        public static bool Close => GetParam(MethodBase.GetCurrentMethod()) != null;

        public static string ImportAddress => GetParam(MethodBase.GetCurrentMethod());

        public static string TargetFileName => GetParam(MethodBase.GetCurrentMethod());

        public static int? GcPort
        {
            get
            {
                var value = GetParam(MethodBase.GetCurrentMethod());
                if (string.IsNullOrEmpty(value)) return null;
                // GcPort=5000 yields 5000; a missing, empty or non-numeric value yields null.
                return int.TryParse(value, out var intValue) ? intValue : null;
            }
        }

        public static string EmulatorConfig => GetParam(MethodBase.GetCurrentMethod());

        public static string EmulatorSerial => GetParam(MethodBase.GetCurrentMethod());
    }
}
