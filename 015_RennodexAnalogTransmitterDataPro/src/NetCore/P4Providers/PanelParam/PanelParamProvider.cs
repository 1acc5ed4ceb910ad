/*
 * Watches one instrument parameter and publishes its current value as a double. The Settings
 * setter swaps in a new configuration, drops the current parameter and schedules an immediate
 * Update. Under _sync, Update resolves the parameter via ParamFinder, reads the chosen value kind,
 * converts it and raises DataChanged when it differs or a raise is forced. It then re-arms the
 * timer for the next poll. Parameter PropertyChanged events request an update one second later,
 * the _updateScheduled flag merges repeated requests, and a parameter that stays silent for five
 * seconds is looked up again.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Rennodex.AnalogTransmitter.DataProvider;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.PanelParam
{
    public class PanelParamProvider : Provider, IDisposable
    {
        private const int UpdateIntervalMs = 1000;
        private const int RetryIntervalMs = 5000;
        private const int SilenceIntervalMs = 5000;

        private readonly Timer _updateTimer;
        private readonly object _sync = new object();
        /// <summary>
        /// NaN means "no value"; GetDataItem returns NaN until the first successful read.
        /// </summary>
        private double _value = double.NaN;
        
        private Param _param;
        private bool _disposed;
        /// <summary>
        /// Starts true so the first Update publishes even when the value is still NaN.
        /// </summary>
        private bool _forceRaise = true;
        private DateTime _lastParamEvent;
        /// <summary>
        /// 1 while an event-driven or settings-driven update is pending, 0 once Update has started;
        /// accessed only through Interlocked and Volatile.
        /// </summary>
        private int _updateScheduled;

        public PanelParamProviderSettings PanelParamProviderSettings { get; set; } = new PanelParamProviderSettings();

        public PanelParamProvider()
        {
            // The timer calls Update, and it is re-armed only through LaunchUpdate, always as a
            // one-shot.
            _updateTimer = PanelThreadHelper.CreateTimer(Update);
        }

        public override string Settings
        {
            get => Serializer.JsonSerializeToString(PanelParamProviderSettings);
            set
            {
                PanelParamProviderSettings settings;
                try
                {
                    // A JSON null result and any parse exception both fall back to default
                    // settings, which leave the value NaN because the ids are empty.
                    settings = Serializer.JsonDeserializeFromString<PanelParamProviderSettings>(value)
                        ?? new PanelParamProviderSettings();
                }
                catch
                {
                    settings = new PanelParamProviderSettings();
                }

                lock (_sync)
                {
                    PanelParamProviderSettings = settings;
                    // Dropping the parameter forces the next Update to look it up again with the
                    // new ids.
                    SetParam(null);
                    _forceRaise = true;
                    // A dueTime of 0 with soon=true reschedules even if an update is already
                    // pending, so new settings take effect at once.
                    LaunchUpdate(0, true);
                }
            }
        }

        public override double GetDataItem()
        {
            // Returns the last published value without locking; Update is the only code that
            // writes it.
            return _value;
        }

        /// <summary>
        /// Polling starts from the Settings setter, not from here.
        /// </summary>
        public override void Initialize()
        {
        }

        private void LaunchUpdate(int dueTime, bool soon)
        {
            if (_disposed)
            {
                return;
            }

            // With soon=true, the call marks an update pending, and if one was already pending
            // with a positive delay it returns, so a burst of parameter events does not keep
            // pushing the update later.
            if (soon)
            {
                if (Interlocked.Exchange(ref _updateScheduled, 1) != 0 && dueTime > 0)
                {
                    return;
                }
            }
            else if (Volatile.Read(ref _updateScheduled) != 0)
            {
                // The periodic re-arm from Update is skipped when an event already set the flag
                // during that run, leaving the shorter event-driven schedule in place.
                return;
            }

            _updateTimer.Change(dueTime, Timeout.Infinite);
        }

        private void Update()
        {
            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }

                // The flag is cleared before the work starts, so events that arrive while this run
                // executes can schedule another update.
                Interlocked.Exchange(ref _updateScheduled, 0);
                var nextDueTime = RetryIntervalMs;

                try
                {
                    var value = double.NaN;
                    var settings = PanelParamProviderSettings;
                    // Without both an instrument id and a parameter id, nothing is looked up and
                    // NaN is published.
                    if (settings != null
                        && !string.IsNullOrEmpty(settings.InstrumentId)
                        && !string.IsNullOrEmpty(settings.ParameterId))
                    {
                        // A parameter with no event for 5 s is looked up again; if Find returns
                        // the same object, SetParam only resets the timestamp (event at t=0,
                        // update at t=5.2 s, re-find, silence clock restarts).
                        if (_param != null && DateTime.UtcNow - _lastParamEvent >= TimeSpan.FromMilliseconds(SilenceIntervalMs))
                        {
                            SetParam(Find(settings));
                        }

                        if (_param == null)
                        {
                            SetParam(Find(settings));
                        }

                        if (_param == null)
                        {
                            nextDueTime = RetryIntervalMs;
                        }
                        else
                        {
                            value = ToDouble(Read(_param, settings.ParamType));
                        }
                    }

                    // double.Equals treats NaN as equal to NaN (unlike ==), so a parameter that
                    // stays unreadable does not raise DataChanged on every poll.
                    if (_forceRaise || !_value.Equals(value))
                    {
                        _forceRaise = false;
                        _value = value;
                        RaiseDataChanged();
                    }
                }
                catch (Exception exception)
                {
                    // Errors are logged, and the timer below is still re-armed, so polling keeps
                    // going after a failure.
                    EventsLogger.Error(this, exception, "{3F27C8B5-64A0-41ED-9D3C-7B8E05A1642F}");
                }

                // soon=false, so this periodic re-arm gives way to any update an event scheduled
                // meanwhile.
                LaunchUpdate(nextDueTime, false);
            }
        }

        private static Param Find(PanelParamProviderSettings settings)
        {
            return ParamFinder.Find(new ParamId
            {
                InstrumentId = settings.InstrumentId,
                DeviceId = settings.DeviceId,
                DeviceNumber = settings.DeviceNumber,
                ParameterId = settings.ParameterId
            });
        }

        private void SetParam(Param param)
        {
            // Updated before the reference check, so re-finding the same parameter still counts as
            // activity for the silence test.
            _lastParamEvent = DateTime.UtcNow;

            if (ReferenceEquals(_param, param))
            {
                return;
            }

            if (_param != null)
            {
                _param.PropertyChanged -= ParamPropertyChanged;
            }

            _param = param;

            if (_param != null)
            {
                _param.PropertyChanged += ParamPropertyChanged;
            }
        }

        private void ParamPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events from a parameter that has already been replaced are ignored.
            if (!ReferenceEquals(sender, _param))
            {
                return;
            }

            _lastParamEvent = DateTime.UtcNow;
            // The first event in a quiet period schedules an update 1 s out; later events before
            // it runs are merged into it.
            LaunchUpdate(UpdateIntervalMs, true);
        }

        private static object Read(Param param, PanelParamType paramType)
        {
            switch (paramType)
            {
                case PanelParamType.Measured:
                    return ParamValueHelper.GetValues<object>(param, p => p.Measured).FirstOrDefault();
                case PanelParamType.Assigned:
                    return ParamValueHelper.GetValues<object>(param, p => p.Assigned).FirstOrDefault();
                case PanelParamType.Controlled:
                    return ParamValueHelper.GetValues<object>(param, p => p.Controlled).FirstOrDefault();
                case PanelParamType.Wrong:
                    return param.Wrong;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Converts a read value to a double: true gives 1, "3.5" gives 3.5 in invariant culture,
        /// "3,5" gives NaN because thousands separators are not allowed, an int 7 gives 7, and an
        /// IConvertible that cannot convert (such as a DateTime) gives NaN.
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
                case string text:
                    return double.TryParse(
                        text,
                        System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture,
                        out var parsed)
                        ? parsed
                        : double.NaN;
                case IConvertible convertible:
                    try
                    {
                        return convertible.ToDouble(System.Globalization.CultureInfo.InvariantCulture);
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
            lock (_sync)
            {
                // Set first so that a pending Update and any later LaunchUpdate return without
                // touching the disposed timer.
                _disposed = true;
                SetParam(null);
                _updateTimer.Dispose();
            }
        }
    }
}
