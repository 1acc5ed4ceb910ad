/*
 * Stores a format string together with its arguments as strings, and builds the text only when
 * ToString is called. Formatter creates these from arbitrary objects or from a peripheral stage
 * result, turning null arguments into null or empty strings.
 */
using System;
using System.Linq;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis
{
    internal class LocalizableMassage
    {
        public string Message { get; set; }
        public string[] Params { get; set; }

        public LocalizableMassage(string message, params string[] pms)
        {
            Message = message;
            Params = pms;
        }

        public override string ToString()
        {
            // If formatting fails, for example with "{2}" and two params or with a null message,
            // it returns the raw message and the params joined by "; " instead of throwing.
            try
            {
                return string.Format(Message, Params);
            }
            catch (Exception)
            {
                return "Formatting error message " + Message + "; Params " + string.Join("; ", Params ?? Array.Empty<string>());
            }
        }
    }
    internal static class Formatter
    {
        public static LocalizableMassage Format(string message, params object[] pms)
        {
            return new LocalizableMassage(
                message,
                pms.Select(p => p?.ToString()).ToArray());
        }

        public static LocalizableMassage ToMessage(this Peripheral.Common.PeripheralStageExecutionResult source)
        {
            // Null MessageParams become an empty array, and null entries become empty strings.
            return new LocalizableMassage(source.Message, source.MessageParams?.Select(p => p?.ToString() ?? "").ToArray() ?? Array.Empty<string>());
        }
    }
}
