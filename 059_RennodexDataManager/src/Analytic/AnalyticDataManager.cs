/*
 * Keeps one process-wide cache of the latest chromatogram per project, keyed by project name and
 * loaded on demand from the database client. The indexer serves a cached entry or runs a blocking
 * three-step fetch. A "CalcExecuted" global event carrying a ChromatogramWrapper evicts that
 * project's entry and reloads it through the same indexer. It then raises ChromatogramUpdated with
 * the fresh result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Analytic4.Model;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using Rennodex.Panel.Instrument.Aggregator.Nc.Helpers;

namespace Rennodex.DataManager.Analytic
{
    public class AnalyticDataManager
    {
        /// <summary>
        /// Created when the type is first used, so the GlobalEvents subscription exists from then
        /// on for the life of the process.
        /// </summary>
        public static AnalyticDataManager Instance { get; private set; } = new AnalyticDataManager();

        /// <summary>
        /// Receives the project name and the reloaded chromatogram, which is null when the reload
        /// failed or found nothing.
        /// </summary>
        public event Action<string, Chromatogram> ChromatogramUpdated;

        private readonly DBClientWrapper _client = new DBClientWrapper(ChromatogramUploader.DBUrl);
        private readonly ConcurrentDictionary<string, Chromatogram> _chromatograms = new();

        private AnalyticDataManager()
        {
            GlobalEvents.OnEvent += OnCalcExecuted;
        }

        private void OnCalcExecuted(string eventName, object data)
        {
            if (eventName != "CalcExecuted")
                return;

            if (!(data is ChromatogramWrapper wrapper))
                return;

            RefreshChromatogram(wrapper.Metadata.Project);
        }

        /// <summary>
        /// Returns null for an empty project name, for any unsuccessful or empty response, and
        /// after logging any exception. Each Result call blocks the caller until its request
        /// finishes. A failed method request still yields a chromatogram, built with a null method.
        /// </summary>
        public Chromatogram this[string project]
        {
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(project))
                        return null;

                    if (_chromatograms.TryGetValue(project, out var chrom))
                    {
                        // A cache hit only refreshes the timestamp and never asks the database for
                        // a newer chromatogram. That happens only after RefreshChromatogram evicts
                        // the entry.
                        chrom.LastLoadTime = DateTime.Now;
                        return chrom;
                    }

                    var chromatogramResponse = _client.GetLastChromatogram(project).Result;
                    if (!chromatogramResponse.IsSuccessful || chromatogramResponse.item == null)
                        return null;
                
                    var dataResponse = _client.GetChromatogramById(project, chromatogramResponse.item.id).Result;
                    if (!dataResponse.IsSuccessful || dataResponse.item == null)
                        return null;

                    A4Method method = null;
                    if (dataResponse.item.method?.id != null)
                    {
                        var methodResponse = _client.GetMethodById(project, dataResponse.item.method.id).Result;
                        if (methodResponse.IsSuccessful)
                            method = methodResponse.item;
                    }

                    var chromTuple =
                        new Chromatogram(dataResponse.item, method) { LastLoadTime = DateTime.Now };
                    _chromatograms[project] = chromTuple;
                    return chromTuple;
                }
                catch (Exception e)
                {
                    EventsLogger.Error(this, e, "{960D93A1-352B-4A99-838A-6E443F5D3346}");
                }

                return null;
            }
        }

        private void RefreshChromatogram(string project)
        {
            // Eviction must come first, otherwise the indexer would hand back the cached copy
            // instead of querying the database.
            _chromatograms.Remove(project, out _);
            ChromatogramUpdated?.Invoke(project, this[project]);
        }
    }
}
