/*
 * Turns the error state of one global error bus into a numeric transmitter value. The constructor
 * subscribes to the provider's own settings object and to the shared GlobalErrorsBuses registry,
 * so both a settings edit and a change on the configured channel raise DataChanged and prompt
 * consumers to call GetDataItem again. GetDataItem finds the bus by channel. It then reports
 * either a combined HasError check over three masks (double.MaxValue or 0) or one masked bit of a
 * chosen source. CorrectValue inverts that result when ErrorSignalMeaning is Off.
 */
using System;
using Rennodex.AnalogTransmitter.DataProvider.Helpers;
using Rennodex.Converter.Logger;
using Rennodex.GlobalError.Storage;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Serializer = Rennodex.Panel.Common.Primitives.Helpers.Serializer;

namespace Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.GlobalError
{
    public class GlobalErrorDataProvider : Provider, IBoolTransmitterDataProvider
    {
        /// <summary>
        /// Created with the instance so the constructor can hook its PropertyChanged before any
        /// settings are loaded.
        /// </summary>
        private GlobalErrorDataProviderSettings _globalErrorDataProviderSettings = new GlobalErrorDataProviderSettings();
        public const string GlobalErrorDataProviderSettingsPropertyName = nameof(GlobalErrorDataProviderSettings);

        public GlobalErrorDataProvider()
        {
            _globalErrorDataProviderSettings.PropertyChanged += OnSettingsChanged;
            // The registry is a singleton, so every provider hears changes on every bus and
            // filters them in ItemChanged.
            GlobalErrorsBuses.Instance.ItemChanged += ItemChanged;
        }

        private void ItemChanged(GlobalErrorsBus bus)
        {
            // Only the bus whose channel matches the current settings is relevant; changes on
            // other channels are dropped.
            if (bus.Channel != GlobalErrorDataProviderSettings.Channel)
            {
                return;
            }

            RaiseDataChanged();
        }

        public override string Settings
        {
            get => Serializer.JsonSerializeToString(GlobalErrorDataProviderSettings);
            set
            {
                // If the JSON cannot be parsed, the error is logged and the previous settings stay
                // in force, but both change events below are still raised.
                try
                {
                    GlobalErrorDataProviderSettings = Serializer.JsonDeserializeFromString<GlobalErrorDataProviderSettings>(value);
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{0236BC2B-16CF-474B-ADFA-C35959205A73}");
                }
                RaisePropertyChanged(nameof(Settings));

                RaiseDataChanged();
            }
        }

        public GlobalErrorDataProviderSettings GlobalErrorDataProviderSettings
        {
            get
            {
                return _globalErrorDataProviderSettings;
            }
            set
            {
                // The handler is removed from the old instance first, so edits to a replaced
                // settings object no longer trigger events here.
                if (_globalErrorDataProviderSettings != null)
                {
                    _globalErrorDataProviderSettings.PropertyChanged -= OnSettingsChanged;
                }

                // Null is replaced with defaults, so GetDataItem and the other readers never see a
                // null settings object.
                if (value == null)
                {
                    value = new GlobalErrorDataProviderSettings();
                }

                SetProperty(ref _globalErrorDataProviderSettings, value);

                if (_globalErrorDataProviderSettings != null)
                {
                    _globalErrorDataProviderSettings.PropertyChanged += OnSettingsChanged;
                }
            }
        }

        private void OnSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaiseSettingsChanged();
            RaiseDataChanged();
        }

        public override double GetDataItem()
        {
            var bus = GlobalErrorsBuses.Instance.Get(GlobalErrorDataProviderSettings.Channel);

            // A channel with no bus counts as "no error" (0), and it still passes through
            // CorrectValue, so with ErrorSignalMeaning Off it yields double.MaxValue.
            if (bus == null)
            {
                return CorrectValue(0);
            }

            var settings = GlobalErrorDataProviderSettings;

            if (settings.IsCommonResult)
            {
                // In common mode, Source and Bit are ignored and the masks decide which error bits
                // HasError considers.
                return CorrectValue(bus.HasError(settings.PanelMask, settings.AnalyticMask, settings.AnalogTransmitterMask) ? double.MaxValue : 0);
            }

            Bits bit = GlobalErrorDataProviderSettings.Bit;

            switch (GlobalErrorDataProviderSettings.Source)
            {
                case GlobalErrorSource.Analytic:
                    // GetValue returns the bit's weight rather than 1: for a source of 0x0C and a
                    // bit whose value is 4, the result is 4.
                    return CorrectValue(GetValue(bus.Analytic, bit));
                case GlobalErrorSource.ControlPanel:
                    return CorrectValue(GetValue(bus.Panel, bit));
                case GlobalErrorSource.AnalogTransmitter:
                    return CorrectValue(GetValue(bus.AnalogTransmitter, bit));
                default:
                    // Any Source outside the three handled members throws instead of returning a
                    // value.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private double CorrectValue(double value)
        {
            switch (GlobalErrorDataProviderSettings.ErrorSignalMeaning)
            {
                case ErrorSignalMeaning.On:
                    return value;
                case ErrorSignalMeaning.Off:
                    // Off inverts the signal: any positive value becomes 0 and 0 becomes
                    // double.MaxValue.
                    return value > 0 ? 0 : double.MaxValue;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private double GetValue(uint source, Bits bit)
        {
            return source & (uint)bit;
        }

        public override void Initialize()
        {
            RaiseDataChanged();
        }
    }
}
