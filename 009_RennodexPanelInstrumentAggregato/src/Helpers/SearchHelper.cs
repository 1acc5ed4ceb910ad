/*
 * Discovers connectable devices. Each plugin that supports searching runs on a worker thread and
 * reports through a callback, while the converter managers refresh alongside. A polling loop
 * decides when the search has run long enough. Converter entries are then added, and the result
 * set is closed to late reports and returned. Concurrent callers of Search share one running
 * search, and each receives its results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Rennodex.MoxaUtils;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.UsrManagement;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Instrument.Aggregator.Helpers
{
    public static class SearchHelper
    {
        /// <summary>
        /// Millisecond timings used by IsSearchComplete: no finish before MinSearchTime, a forced
        /// finish at MaxSearchTime, and in between a finish after QuietTime without a newly
        /// accepted result.
        /// </summary>
        private const int MinSearchTime = 2000;
        private const int QuietTime = 1000;
        private const int MaxSearchTime = 7000;
        private const int PollInterval = 100;

        /// <summary>
        /// The pattern is anchored at the start, so only the leading run of allowed characters is
        /// kept. A name starting with any other character yields an empty serial.
        /// </summary>
        private static readonly Regex SerialRegex = new Regex(@"^[a-zA-Z0-9_ +.#-]+");
        private static readonly object RunningSync = new object();

        /// <summary>
        /// Result set filled from plugin callbacks on several threads. The stopwatch starts with
        /// the object, so all times are relative to the search start.
        /// </summary>
        private sealed class SearchResults
        {
            private readonly object _sync = new object();
            private readonly Dictionary<string, ConnectionParameters> _items = new Dictionary<string, ConnectionParameters>();
            private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
            private bool _closed;
            private long _lastAcceptedMs;

            public long ElapsedMs { get { return _stopwatch.ElapsedMilliseconds; } }

            public long LastAcceptedMs
            {
                get { lock (_sync) { return _lastAcceptedMs; } }
            }

            /// <summary>
            /// Results are unique by address, port, serial and plugin id together. A repeat of the
            /// same four values is dropped, as is anything arriving after Close. Only accepted
            /// results move LastAcceptedMs, which drives the quiet-time check. Null parameters are
            /// ignored without logging.
            /// </summary>
            public void Add(string source, ConnectionParameters parameters)
            {
                if (parameters == null)
                {
                    return;
                }

                var key = parameters.Address + ":" + parameters.Port + ":" + parameters.Serial + ":" + parameters.PluginId;
                string reason;

                lock (_sync)
                {
                    if (_closed) { reason = "отброшен: поиск закрыт"; }
                    else if (_items.ContainsKey(key)) { reason = "дубликат"; }
                    else
                    {
                        _items.Add(key, parameters);
                        _lastAcceptedMs = ElapsedMs;
                        reason = "принят";
                    }
                }

                EventsLogger.Debug("SearchHelper", "+" + ElapsedMs + " мс " + source + ": " +
                    new IPAddress(parameters.Address) + ":" + parameters.Port + " " + parameters.Serial + " " +
                    parameters.PluginId + " — " + reason);
            }

            /// <summary>
            /// Once closed, no further Add is accepted, so the returned array stays final even if
            /// plugin callbacks keep firing.
            /// </summary>
            public ConnectionParameters[] Close()
            {
                lock (_sync)
                {
                    _closed = true;
                    return _items.Values.ToArray();
                }
            }
        }

        private static Task<ConnectionParameters[]> _running;

        /// <summary>
        /// Maps the device-type prefix of a converter serial to a plugin id. An unknown prefix is
        /// returned as the id itself, and null or empty gives an empty string.
        /// </summary>
        public class PeripheryPluginSearchHelper
        {
            private readonly Dictionary<string, string> _search = new Dictionary<string, string>()
                                                                {
                                                                    {"AS-24+4_", "Rennodex.Periphery.AS2M24"},
                                                                    {"TDA", "Rennodex.Periphery.TDS2"},
                                                                    {"GSC", "PM3"},
                                                                    {"PM31", "PM3"},

                                                                    { "HPLC_PUMP", "Rennodex.Panel.HPLC.Rennodex.Pump"},
                                                                    { "HPLC_THERMOSTAT", "Rennodex.Panel.HPLC.Rennodex.Oven"},
                                                                };
            public string this[string searchId]
            {
                get
                {
                    if (string.IsNullOrEmpty(searchId))
                    {
                        return string.Empty;
                    }
                    string pluginId;
                    return _search.TryGetValue(searchId, out pluginId) ? pluginId : searchId;
                }
            }

            private PeripheryPluginSearchHelper() { }

            public static readonly PeripheryPluginSearchHelper Instance = new PeripheryPluginSearchHelper();
        }

        /// <summary>
        /// Starts a new search only when none exists or the last one has completed; otherwise the
        /// caller attaches to the running one. Each continuation appends to its own caller's list,
        /// so two callers during one run get the same results. If the search faults, reading Result
        /// rethrows and the returned task faults.
        /// </summary>
        public static Task Search(List<ConnectionParameters> result)
        {
            Task<ConnectionParameters[]> task;
            lock (RunningSync)
            {
                if (_running == null || _running.IsCompleted)
                {
                    _running = Task.Factory.StartNew(SearchCore, TaskCreationOptions.LongRunning);
                }

                task = _running;
            }

            return task.ContinueWith(t => result.AddRange(t.Result), TaskContinuationOptions.ExecuteSynchronously);
        }

        private static ConnectionParameters[] SearchCore()
        {
            var results = new SearchResults();
            EventsLogger.Debug("SearchHelper", "Старт поиска. " + ThreadPoolState());

            foreach (var plugin in InstrumentPluginManager.Instance.Plugins)
            {
                var pluginSearch = plugin as IPluginSearch;
                if (pluginSearch == null) { continue; }

                var pluginId = plugin.Id;
                // A plugin that reports without a plugin id gets its own id filled in before the
                // result is stored.
                PanelThreadHelper.QueueUserWorkItem(() => pluginSearch.Search(parameters =>
                {
                    if (parameters != null && string.IsNullOrEmpty(parameters.PluginId))
                    {
                        parameters.PluginId = pluginId;
                    }
                    results.Add(pluginId, parameters);
                }));
            }

            // These refreshes run while the plugin searches proceed. Their lists are read only
            // after the wait loop.
            MoxaHelper.Instance.Refresh();
            UsrManager.Instance.Refresh();

            var states = InstrumentPluginManager.Instance.Plugins.OfType<IPluginSearchState>().ToArray();

            string reason;
            while (!IsSearchComplete(results, states, out reason))
            {
                Thread.Sleep(PollInterval);
            }

            // FromConverter returns null for an unusable name or address, and Add ignores null. A
            // throwing entry is logged and skipped so the remaining ones are still added.
            foreach (var moxa in MoxaHelper.Instance.Moxas)
            {
                try
                {
                    results.Add("MOXA", FromConverter(moxa.Serial, IPAddress.Parse(moxa.IpAddress), moxa.Port));
                }
                catch (Exception ex)
                {
                    EventsLogger.Error("SearchHelper", ex, "{7B88997E-DFEB-427E-B622-65E2F43FE272}");
                }
            }

            foreach (var usr in UsrManager.Instance.GetSnapshot())
            {
                try
                {
                    results.Add("USR", FromConverter(usr.Name, usr.IpAddress, usr.Port));
                }
                catch (Exception ex)
                {
                    EventsLogger.Error("SearchHelper", ex, "UsrManager");
                }
            }

            var closed = results.Close();

            closed.ProcessAll(cp => cp.LocalEndpoint = null);

            EventsLogger.Debug("SearchHelper",
                "Поиск закрыт (" + reason + "): " + results.ElapsedMs + " мс, найдено " + closed.Length +
                ". " + ThreadPoolState());
            EventsLogger.Debug("SearchHelper", string.Join("; ", closed.Select(
                r => new IPAddress(r.Address) + ": " + r.Port)));

            return closed;
        }

        /// <summary>
        /// The checks run in order. The 7000 ms cap wins outright, and before 2000 ms the search
        /// never finishes. After that it needs 1000 ms without an accepted result and no plugin
        /// reporting a pending search. Example: last accepted at 2500 ms and checked at 3400 ms
        /// gives 900 &lt; 1000, so polling goes on. With nothing accepted, LastAcceptedMs stays 0
        /// and the quiet test passes at 2000 ms. A state whose IsSearchPending throws is logged and
        /// treated as not pending.
        /// </summary>
        private static bool IsSearchComplete(SearchResults results, IPluginSearchState[] states, out string reason)
        {
            reason = null;

            long elapsed = results.ElapsedMs;

            if (elapsed >= MaxSearchTime)
            {
                reason = "по потолку";
                return true;
            }
            if (elapsed < MinSearchTime)
            {
                return false;
            }
            if (elapsed - results.LastAcceptedMs < QuietTime)
            {
                return false;
            }

            foreach (var state in states)
            {
                try
                {
                    if (state.IsSearchPending)
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    EventsLogger.Error("SearchHelper", ex, "IsSearchPending");
                }
            }

            reason = "по тишине";
            return true;
        }

        /// <summary>
        /// Busy workers are computed as max minus available worker threads. The io counts are read
        /// and overwritten but not reported.
        /// </summary>
        private static string ThreadPoolState()
        {
            int available, max, min, io;
            ThreadPool.GetAvailableThreads(out available, out io);
            ThreadPool.GetMaxThreads(out max, out io);
            ThreadPool.GetMinThreads(out min, out io);
            return "Пул: занято " + (max - available) + ", всего " + ThreadPool.ThreadCount + ", минимум " + min +
                   ", в очереди " + ThreadPool.PendingWorkItemCount;
        }

        /// <summary>
        /// Splits the matched serial at '#': text before the first '#' is the device type for the
        /// plugin lookup, and text after the last '#' is the serial. Example: "TDA#123" gives type
        /// TDA, serial 123 and plugin id Rennodex.Periphery.TDS2. Without a '#', the whole string
        /// is the serial and the type is empty. Address packs the address bytes with
        /// BitConverter.ToUInt32.
        /// </summary>
        private static ConnectionParameters FromConverter(string name, IPAddress address, int port)
        {
            var serial = GetSerial(name);

            if (serial.Length == 0 || address == null)
            {
                return null;
            }

            var idx = serial.IndexOf('#');
            var serialPluginType = idx < 0 ? string.Empty : serial.Substring(0, idx);
            var actualSerial = serial.Substring(serial.LastIndexOf('#') + 1);

            return new ConnectionParameters
            {
                Address = BitConverter.ToUInt32(address.GetAddressBytes(), 0),
                Port = port,
                Serial = actualSerial,
                PluginId = PeripheryPluginSearchHelper.Instance[serialPluginType]
            };
        }

        private static string GetSerial(string source)
        {
            return string.IsNullOrEmpty(source) ? string.Empty : SerialRegex.Match(source).Value;
        }
    }
}
