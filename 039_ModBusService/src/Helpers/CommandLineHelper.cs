/*
 * Collects command-line switches that start with "/" into a set of lower-cased flags, so callers
 * can ask whether a switch was given. Parsing runs once in the constructor, and the indexer
 * lower-cases the key before lookup.
 */
using System.Collections.Generic;

namespace ModBusService.Helpers
{
    internal class CommandLineHelper
    {
        private readonly Dictionary<string, string> _commandLineParams = new Dictionary<string, string>();

        private readonly string[] _args;

        internal const string DebugLogKey = "log";
        internal const string ProfileKey = "profile";

        internal CommandLineHelper(string[] args)
        {
            _args = args;
            Parse();
        }

        /// <summary>
        /// Indexator
        /// </summary>
        internal string this[string key]
        {
            get
            {
                if (string.IsNullOrEmpty(key))
                {
                    // A null or empty key, like a missing switch, gives null, so callers can test
                    // with string.IsNullOrEmpty.
                    return null;
                }

                string value;
                _commandLineParams.TryGetValue(key.ToLower(), out value);
                return value;
            }
        }

        private void Parse()
        {
            foreach (string str in _args)
            {
                if (str.IndexOf("/", System.StringComparison.Ordinal) != 0)
                {
                    continue;
                }
                // Everything after the slash becomes the key, so "/Log" is stored as "log" with
                // the marker value "Exists". A repeated switch just overwrites the same entry.
                _commandLineParams[str.Substring(1).ToLower()] = "Exists";
            }
        }
    }
}
