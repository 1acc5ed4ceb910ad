/*
 * Supplies one numeric reading taken from measurement report results. Settings arrive as JSON and
 * pick a project, value path, occurrence and optional filter. A settings change, or a result
 * update for the configured project, schedules a lookup one second later on a one-shot timer. The
 * lookup asks ReportDataManager for the value, converts it to a double, caches it and raises
 * DataChanged. GetDataItem only returns the cached number, which is NaN until a lookup succeeds,
 * and Dispose detaches the provider from the manager's event.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.DataManager.Analytic.Report;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.Report
{
    public class ReportProvider : Provider, IDisposable
    {
        private readonly Timer _updateTimer;
        /// <summary>
        /// Cached reading; NaN means there is no value yet or the source just changed.
        /// </summary>
        private double _value = double.NaN;

        public ReportProvider()
        {
            _updateTimer = PanelThreadHelper.CreateTimer(Update);
            // Once subscribed, the singleton manager keeps a reference to this provider until
            // Dispose removes the handler.
            ReportDataManager.Instance.ResultUpdated += ResultUpdated;
        }

        public ReportProviderSettings ReportProviderSettings { get; set; } = new ReportProviderSettings();

        public override string Settings
        {
            get => Serializer.JsonSerializeToString(ReportProviderSettings);
            set
            {
                var oldSettings = ReportProviderSettings;

                try
                {
                    // Invalid JSON and a JSON null both fall back to default settings; the
                    // previous settings are not kept.
                    ReportProviderSettings = Serializer.JsonDeserializeFromString<ReportProviderSettings>(value) ??
                                             new ReportProviderSettings();
                }
                catch
                {
                    ReportProviderSettings = new ReportProviderSettings();
                }

                // Only Project, ValuePath and Occurrence count as the source, so a change to the
                // filter alone keeps the old value until the next lookup replaces it.
                if (!SameSource(oldSettings, ReportProviderSettings))
                {
                    _value = double.NaN;
                }

                LaunchUpdate();
            }
        }

        public override double GetDataItem()
        {
            return _value;
        }

        public override void Initialize()
        {
        }

        private void ResultUpdated(string project)
        {
            if (!string.Equals(project, ReportProviderSettings?.Project))
            {
                return;
            }

            LaunchUpdate();
        }

        private void LaunchUpdate()
        {
            // Each call restarts a single one-second countdown, so a burst of settings changes or
            // result events within one second leads to only one lookup.
            _updateTimer.Change(1000, Timeout.Infinite);
        }

        private void Update()
        {
            try
            {
                // The settings are read once, so the whole lookup uses one settings object even if
                // Settings is replaced meanwhile.
                var set = ReportProviderSettings;

                if (set == null || string.IsNullOrEmpty(set.Project) ||
                    string.IsNullOrEmpty(set.ValuePath))
                {
                    return;
                }

                if (!ReportDataManager.Instance.TryGetValue(
                    set.Project,
                    set.ValuePath,
                    set.Occurrence,
                    set.FilterPath,
                    set.FilterValue,
                    out var value))
                {
                    // A miss leaves the previous reading in place and raises no event.
                    return;
                }

                _value = ToDouble(value);

                RaiseDataChanged();
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{5C8E2A46-9B31-4D07-A6F2-3E14B8D905C7}");
            }
        }

        private static bool SameSource(ReportProviderSettings a, ReportProviderSettings b)
        {
            if (a == null || b == null)
            {
                return false;
            }

            return a.Project == b.Project &&
                   a.ValuePath == b.ValuePath &&
                   a.Occurrence == b.Occurrence;
        }

        /// <summary>
        /// Examples: true gives 1, the string "2.5" gives 2.5, but "2,5" gives NaN under the
        /// invariant culture; an int 7 gives 7, and a DateTime gives NaN because its IConvertible
        /// conversion throws.
        /// </summary>
        private static double ToDouble(object value)
        {
            switch (value)
            {
                case null:
                    return double.NaN;
                case bool boolean:
                    return boolean ? 1 : 0;
                case double d:
                    return d;
                case string s:
                    return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var result)
                        ? result
                        : double.NaN;
                case IConvertible convertible:
                    try
                    {
                        return convertible.ToDouble(CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        return double.NaN;
                    }
                default:
                    return double.NaN;
            }
        }

        public void Dispose()
        {
            ReportDataManager.Instance.ResultUpdated -= ResultUpdated;
            _updateTimer.Dispose();
        }
    }
}
