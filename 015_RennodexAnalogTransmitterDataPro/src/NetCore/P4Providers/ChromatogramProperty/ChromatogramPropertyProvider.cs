/*
 * Supplies one transmitter value taken from a single property of a configured project's current
 * chromatogram. Assigning the JSON Settings, or a ChromatogramUpdated event for the same project,
 * rearms a one-shot timer so Update runs a second later. Update looks up the chromatogram, applies
 * the optional sampling-place filter, reads the property at ValuePath through a
 * ChromatogramWrapper, converts it to double and raises data changed. GetDataItem returns the
 * cached result, and Dispose detaches the event and frees the timer.
 */
using System;
using System.Globalization;
using System.Threading;
using Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.Base;
using Rennodex.Converter.Logger;
using Rennodex.DataManager.Analytic;
using Rennodex.DataManager.Analytic.Wrappers;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.ChromatogramProperty
{
    public class ChromatogramPropertyProvider : Provider, IDisposable
    {
        private readonly Timer _updateTimer;
        /// <summary>
        /// NaN until the first successful Update; early returns and logged failures leave the last
        /// value in place.
        /// </summary>
        private double _value = double.NaN;

        public ChromatogramPropertyProviderSettings ChromatogramPropertyProviderSettings { get; set; } = new ChromatogramPropertyProviderSettings();

        public ChromatogramPropertyProvider()
        {
            _updateTimer = PanelThreadHelper.CreateTimer(Update);
            AnalyticDataManager.Instance.ChromatogramUpdated += ChromatogramUpdated;
        }

        public override string Settings
        {
            get => ChromatogramPropertyProviderSettings.JsonSerializeToString(null);
            set
            {
                try
                {
                    // A null result and a parse exception both fall back to empty settings, which
                    // make Update return early.
                    ChromatogramPropertyProviderSettings = value.JsonDeserializeFromString<ChromatogramPropertyProviderSettings>(null) ?? new ChromatogramPropertyProviderSettings();
                }
                catch
                {
                    ChromatogramPropertyProviderSettings = new ChromatogramPropertyProviderSettings();
                }

                LaunchUpdate();
            }
        }

        public override double GetDataItem()
        {
            return _value;
        }

        public override void Initialize() { }

        private void ChromatogramUpdated(string project, Chromatogram chromatogram)
        {
            if (string.Equals(project, ChromatogramPropertyProviderSettings?.Project))
            {
                LaunchUpdate();
            }
        }

        private void LaunchUpdate()
        {
            // A one second due time with an infinite period fires the timer once; each call
            // restarts the countdown, so a burst of updates leads to a single Update.
            _updateTimer.Change(1000, Timeout.Infinite);
        }

        private void Update()
        {
            try
            {
                var settings = ChromatogramPropertyProviderSettings;
                if (settings == null || string.IsNullOrEmpty(settings.Project) || string.IsNullOrEmpty(settings.ValuePath))
                {
                    return;
                }

                var current = AnalyticDataManager.Instance[settings.Project];
                if (current == null)
                {
                    return;
                }

                if (!string.IsNullOrEmpty(settings.SamplingPlaceFilter))
                {
                    if (!string.Equals(current.Passport?.sampling_place, settings.SamplingPlaceFilter, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return;
                    }
                }

                var root = new ChromatogramWrapper(null, "Chromatogram", current);
                var property = root[settings.ValuePath];
                _value = ToDouble(property?.Value);
                RaiseDataChanged();
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{9E3A6D52-1B7C-4F0D-8C24-6A5E1F9B7D03}");
            }
        }

        /// <summary>
        /// Null gives NaN, bool gives 1 or 0, and DateTime gives its OLE Automation date. Strings
        /// are parsed with the invariant culture, so "12.5" gives 12.5 while "12,5" gives NaN.
        /// Other IConvertible values are converted with the invariant culture, and any conversion
        /// failure becomes NaN.
        /// </summary>
        private static double ToDouble(object value)
        {
            switch (value)
            {
                case null:
                    return double.NaN;
                case bool b:
                    return b ? 1.0 : 0.0;
                case DateTime d:
                    return d.ToOADate();
                case string s:
                    return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : double.NaN;
                case IConvertible c:
                    try { return c.ToDouble(CultureInfo.InvariantCulture); } catch { return double.NaN; }
                default:
                    return double.NaN;
            }
        }

        public void Dispose()
        {
            AnalyticDataManager.Instance.ChromatogramUpdated -= ChromatogramUpdated;
            _updateTimer.Dispose();
        }
    }
}
