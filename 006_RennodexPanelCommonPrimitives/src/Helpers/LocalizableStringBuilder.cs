/*
 * Builds one LocalizableString from several formatted pieces, each with its own zero-based
 * placeholders, by renumbering each piece's placeholders past the arguments already collected and
 * appending its arguments as strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Rennodex.Panel.Common.Primitives.Helpers
{
    public class LocalizableStringBuilder
    {
        private readonly StringBuilder _stringBuilder = new StringBuilder();
        private readonly List<string> _parameters = new List<string>();

        public LocalizableString GetResult()
        {
            return new LocalizableString
            {
                Str = _stringBuilder.ToString(),
                Params = _parameters.ToArray(),
            };
        }   

        public void AppendLine(string str, params object[] parameters)
        {
            _stringBuilder.AppendLine(AddNewString(str, parameters));
        }

        public void Append(string str, params object[] parameters)
        {
            _stringBuilder.Append(AddNewString(str, parameters));
        }

        private string AddNewString(string str, params object[] parameters)
        {
            var rgx = new Regex(@"\{(\d+)\}");
            // Indices are offset by the count before adding, e.g. after two arguments "{0} of {1}"
            // becomes "{2} of {3}"; null arguments become empty strings.
            var result = rgx.Replace(str, match => $"{{{Convert.ToInt32(match.Groups[1].Value) + _parameters.Count}}}");
            _parameters.AddRange(parameters.Select(p => p?.ToString() ?? ""));

            return result;
        }

    }
}
