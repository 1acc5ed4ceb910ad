/*
 * Routes Microsoft.Extensions.Logging output into EventsLogger.Direct as JSON. Only log states
 * whose type name contains Finish are kept, and for key-value states only a short list of request
 * fields.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Converter.Logger;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Security.AccessControl;

namespace Rennodex.Panel3.Helpers
{
    public class PanelLoggerProvider : ILoggerProvider
    {
        public void Dispose()
        {
        }

        public ILogger CreateLogger(string categoryName)
        {
            // Every category gets a new logger; the category name is not used.
            return new PanelLogger();
        }
    }

    class PanelLogger : ILogger
    {
        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }

        /// <summary>
        /// Every level is enabled; filtering happens in Log by state type instead.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel)
        {
            return true;
        }
        static readonly string[] Approved = { "Method", "Host", "Path", "StatusCode", "ContentType", "ContentLength", "QueryString" };
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // Level, event id, exception and formatter are ignored; only the state is written.
            if (!state.GetType().FullName.Contains("Finish")) return;

            if (state is IEnumerable<KeyValuePair<string, object>> pairs)
            {
                // Keeps the first value of a repeated key, then drops keys outside Approved,
                // preserving the order of first appearance.
                pairs = Filter(pairs.GroupBy(p => p.Key).Select(g => g.First()));               

                EventsLogger.Direct(Serializer.JsonSerializeToString(pairs));
            }
            else
            {
                EventsLogger.Direct(Serializer.JsonSerializeToString(state));
            }
        }

        private static IEnumerable<KeyValuePair<string, object>> Filter(IEnumerable<KeyValuePair<string, object>> source)
        {
            foreach (var p in source)
                if (Approved.Contains(p.Key))
                    yield return p;
        }
    }
}
