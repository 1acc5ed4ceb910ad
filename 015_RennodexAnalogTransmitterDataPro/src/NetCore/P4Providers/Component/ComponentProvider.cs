/*
 * Produces one transmitter value by summing a chosen field over matching components of a project's
 * current chromatogram. Assigning the JSON Settings, or a ChromatogramUpdated event for the
 * configured project, rearms a one-shot timer so Update runs one second later. Update fetches the
 * chromatogram, applies the optional sampling-place filter, selects components by name or by peak
 * group, sums the requested category into _value and raises data changed. GetDataItem then returns
 * that value. Exceptions inside Update are logged and keep the previous value.
 */
using System;
using System.Linq;
using System.Threading;
using Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.Base;
using Rennodex.Converter.Logger;
using Rennodex.DataManager.Analytic;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.Component
{
    public class ComponentProvider : Provider, IDisposable
    {
        private readonly Timer _updateTimer;
        /// <summary>
        /// NaN until the first successful Update; early returns in Update keep the last value
        /// rather than resetting it.
        /// </summary>
        private double _value = double.NaN;

        public ComponentProviderSettings ComponentProviderSettings { get; set; } = new ComponentProviderSettings();

        public ComponentProvider()
        {
            _updateTimer = PanelThreadHelper.CreateTimer(Update);
            AnalyticDataManager.Instance.ChromatogramUpdated += ChromatogramUpdated;
        }

        public override string Settings
        {
            get => ComponentProviderSettings.JsonSerializeToString(null);
            set
            {
                try
                {
                    // A null result and a parse exception both fall back to empty settings, whose
                    // empty Project makes Update stop early; the timer is rearmed either way.
                    ComponentProviderSettings = value.JsonDeserializeFromString<ComponentProviderSettings>(null) ?? new ComponentProviderSettings();
                }
                catch
                {
                    ComponentProviderSettings = new ComponentProviderSettings();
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
            // Only a matching project name restarts the timer; string.Equals here is ordinal and
            // case-sensitive, and with a null Project only a null event project matches.
            if (string.Equals(project, ComponentProviderSettings?.Project))
            {
                LaunchUpdate();
            }
        }

        private void LaunchUpdate()
        {
            // One second due time and infinite period make the timer fire once; each call restarts
            // the countdown, so several updates within a second collapse into one Update run.
            _updateTimer.Change(1000, Timeout.Infinite);
        }

        private void Update()
        {
            try
            {
                var settings = ComponentProviderSettings;
                // ComponentName is not checked here; a null name only matches components whose
                // name or group is also null.
                if (settings == null || string.IsNullOrEmpty(settings.Project))
                {
                    return;
                }

                var current = AnalyticDataManager.Instance[settings.Project];
                if (current == null)
                {
                    return;
                }

                // The filter match ignores case; with a filter set, a chromatogram without a
                // passport is skipped because its place reads as null.
                if (!string.IsNullOrEmpty(settings.SamplingPlaceFilter))
                {
                    if (!string.Equals(current.Passport?.sampling_place, settings.SamplingPlaceFilter, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return;
                    }
                }

                // Group mode compares ComponentName with each peak's calculation group, and any
                // other Source value compares it with the component name. Several components can
                // match, for example two peaks in one group, and their values are then summed.
                var peaks = settings.Source == ComponentProviderSource.Group
                    ? current.Components.Where(c => string.Equals(settings.ComponentName, c.Peak?.calculation?.group)).ToArray()
                    : current.Components.Where(c => string.Equals(settings.ComponentName, c.Name)).ToArray();

                _value = GetValue(peaks, settings.Category);
                RaiseDataChanged();
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{4B7E2C1A-5D3F-4E8B-9A61-0C2F7D8E3B54}");
            }
        }

        /// <summary>
        /// No match gives NaN, which is distinct from a zero sum. Otherwise each matched peak adds
        /// its selected field, and a missing peak, calculation or field counts as 0. For example,
        /// concentrations 1.5 and null over two peaks sum to 1.5, and if all are missing the result
        /// is 0. An unknown category throws, which Update catches and logs.
        /// </summary>
        private static double GetValue(ComponentBundle[] peaks, ComponentProviderValueCategory category)
        {
            if (peaks.Length == 0)
            {
                return double.NaN;
            }

            switch (category)
            {
                case ComponentProviderValueCategory.Concentration:
                    return peaks.Sum(p => ToDouble(p.Peak?.calculation?.concentration?.value));
                case ComponentProviderValueCategory.Area:
                    return peaks.Sum(p => ToDouble(p.Peak?.calculation?.area));
                case ComponentProviderValueCategory.Height:
                    return peaks.Sum(p => ToDouble(p.Peak?.calculation?.height));
                case ComponentProviderValueCategory.Time:
                    return peaks.Sum(p => ToDouble(p.Peak?.calculation?.time));
                case ComponentProviderValueCategory.Number0:
                    return peaks.Sum(p => ToDouble(p.Peak?.extra?.number0));
                case ComponentProviderValueCategory.Number1:
                    return peaks.Sum(p => ToDouble(p.Peak?.extra?.number1));
                case ComponentProviderValueCategory.Number2:
                    return peaks.Sum(p => ToDouble(p.Peak?.extra?.number2));
                case ComponentProviderValueCategory.Number3:
                    return peaks.Sum(p => ToDouble(p.Peak?.extra?.number3));
                case ComponentProviderValueCategory.Number4:
                    return peaks.Sum(p => ToDouble(p.Peak?.extra?.number4));
                case ComponentProviderValueCategory.Number5:
                    return peaks.Sum(p => ToDouble(p.Peak?.extra?.number5));
                case ComponentProviderValueCategory.Number6:
                    return peaks.Sum(p => ToDouble(p.Peak?.extra?.number6));
                case ComponentProviderValueCategory.Number7:
                    return peaks.Sum(p => ToDouble(p.Peak?.extra?.number7));
                case ComponentProviderValueCategory.Number8:
                    return peaks.Sum(p => ToDouble(p.Peak?.extra?.number8));
                case ComponentProviderValueCategory.Number9:
                    return peaks.Sum(p => ToDouble(p.Peak?.extra?.number9));
                // These categories read from CalcComponent formula results instead of the peak, so
                // a component without CalcComponent adds 0.
                case ComponentProviderValueCategory.UserFunctionResult0:
                    return peaks.Sum(p => ToDouble(p.CalcComponent?.formulaResults?.result0));
                case ComponentProviderValueCategory.UserFunctionResult1:
                    return peaks.Sum(p => ToDouble(p.CalcComponent?.formulaResults?.result1));
                case ComponentProviderValueCategory.UserFunctionResult2:
                    return peaks.Sum(p => ToDouble(p.CalcComponent?.formulaResults?.result2));
                case ComponentProviderValueCategory.UserFunctionResult3:
                    return peaks.Sum(p => ToDouble(p.CalcComponent?.formulaResults?.result3));
                case ComponentProviderValueCategory.UserFunctionResult4:
                    return peaks.Sum(p => ToDouble(p.CalcComponent?.formulaResults?.result4));
                case ComponentProviderValueCategory.UserFunctionResult5:
                    return peaks.Sum(p => ToDouble(p.CalcComponent?.formulaResults?.result5));
                case ComponentProviderValueCategory.UserFunctionResult6:
                    return peaks.Sum(p => ToDouble(p.CalcComponent?.formulaResults?.result6));
                case ComponentProviderValueCategory.UserFunctionResult7:
                    return peaks.Sum(p => ToDouble(p.CalcComponent?.formulaResults?.result7));
                case ComponentProviderValueCategory.UserFunctionResult8:
                    return peaks.Sum(p => ToDouble(p.CalcComponent?.formulaResults?.result8));
                case ComponentProviderValueCategory.UserFunctionResult9:
                    return peaks.Sum(p => ToDouble(p.CalcComponent?.formulaResults?.result9));
                default:
                    throw new ArgumentOutOfRangeException(nameof(category), category, null);
            }
        }

        private static double ToDouble(object value)
        {
            return value == null ? 0.0 : Convert.ToDouble(value);
        }

        /// <summary>
        /// Unsubscribing first stops new events from rearming the timer before it is disposed.
        /// </summary>
        public void Dispose()
        {
            AnalyticDataManager.Instance.ChromatogramUpdated -= ChromatogramUpdated;
            _updateTimer.Dispose();
        }
    }
}
