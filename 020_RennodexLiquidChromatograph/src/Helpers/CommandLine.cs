/*
 * Reads the process arguments once, in the static constructor, into a dictionary keyed by
 * lower-cased name. An argument starting with / becomes a flag, key=value stores the value with
 * double quotes removed, and anything else is ignored. Each property finds its key from its own
 * getter name by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Rennodex.LiquidChromatograph.Helpers
{
    /// <summary> Параметры командной строки. Формат записи: /ключ или ключ=значение </summary>
    internal static class CommandLine
    {
        private static readonly Dictionary<string, string> Params;

        static CommandLine()
        {
            Params = new Dictionary<string, string>();
            FillParams();
        }

        private static void FillParams()
        {
            foreach (var item in Environment.GetCommandLineArgs().Skip(1))
            {
                //ключи без значений
                if (item.IndexOf("/", StringComparison.Ordinal) == 0)
                {
                    Params[item.Substring(1).ToLower()] = "Exists";
                    continue;
                }

                //ключи с обычным значением
                int indexEq = item.IndexOf("=", StringComparison.Ordinal);
                // Skips arguments with no '=' and arguments that start with '=', since either
                // would give an empty key.
                if (indexEq <= 0)
                    continue;

                string paramKey = item.Substring(0, indexEq).ToLower();
                string paramValue = item.Substring(indexEq + 1).Replace("\"", "");

                // A repeated key keeps its last value.
                Params[paramKey] = paramValue;
            }
        }

        /// <summary> Значение параметра. Если параметра нет - вернёт null </summary>
        private static string GetParam(string key)
        {
            string value;
            return Params.TryGetValue(key.ToLower(), out value) ? value : null;
        }

        private static string GetParam(MethodBase method)
        {
            // A property getter is named like get_Port, so dropping four characters gives Port,
            // which is matched case-insensitively.
            return GetParam(method.Name.Substring(4));
        }

        public static int Port
        {
            get
            {
                int indexPort;
                // Returns -1 when the argument is absent or is not an integer.
                return int.TryParse(GetParam(MethodBase.GetCurrentMethod()), out indexPort) ? indexPort : -1;
            }
        }

        public static bool Autoconnect { get { return GetParam(MethodBase.GetCurrentMethod()) != null; } }
    }
}
