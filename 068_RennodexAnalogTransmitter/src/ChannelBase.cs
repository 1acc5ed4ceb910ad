/*
 * Base for all channel types. It holds the scale, number, comment and id, and owns an optional
 * data provider chosen by DataProviderId. Selecting an id looks up the plugin and creates its
 * provider; the Provider setter disposes the old provider and attaches the new one with the
 * current settings string. Provider events flow back in: data changes become SetLastValue calls,
 * and settings changes update DataProviderSettings. Proxy helpers translate the settings string to
 * and from typed settings objects for the five known provider ids.
 */
using System;
using System.ComponentModel;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Rennodex.AnalogTransmitter.DataProvider;
using Rennodex.AnalogTransmitter.DataProvider.Helpers;
using Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.Component;
using Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.ChromatogramProperty;
using Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.Report;
using Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.PanelParam;
using Rennodex.AnalogTransmitter.DataProvider.NetCore.P4Providers.GlobalError;
using Rennodex.AnalogTransmitter.NetCore.ProxyModel.Channels;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.AnalogTransmitter
{
    /// <summary>
    /// JSON polymorphism lets a ChannelBase-typed value round-trip as one of these three concrete
    /// types.
    /// </summary>
    [JsonPolymorphic]
    [JsonDerivedType(typeof(OutputChannel))]
    [JsonDerivedType(typeof(DigitalDeviceChannel))]
    [JsonDerivedType(typeof(AnalogDeviceChannel))]
    public abstract class ChannelBase : NotifyPropertyChanged
    {
        private double _scaleMin;
        private double _scaleMax = 0.001;
        private int _number;
        private string _dataProviderId;
        private ITransmitterDataProvider _provider;
        /// <summary>
        /// Random 32-hex-digit id with no dashes. AnalogDevice.FromProxy matches proxy channels to
        /// channels by this id.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        private string _dataProviderSettings;

        public abstract void SetLastValue(double value);

        public abstract ChannelBase FromProxy(ChannelBaseProxy proxy);

        public abstract ChannelBaseProxy ToProxy();

        public virtual double ScaleMax
        {
            get { return _scaleMax; }
            set { SetProperty(ref _scaleMax, value, "ScaleMax"); }
        }

        public virtual double ScaleMin
        {
            get { return _scaleMin; }
            set { SetProperty(ref _scaleMin, value, "ScaleMin"); }
        }

        public string DataProviderSettings
        {
            get { return _dataProviderSettings; }
            set
            {
                // Пришли настройки тем же значением – не рубим провайдер
                if (!SetProperty(ref _dataProviderSettings, value, "DataProviderSettings")) return;
                // The value is pushed only when it differs from the provider's own. This also
                // stops an echo when the change came from ProviderSettingsChanged.
                if (_provider != null && _provider.Settings != value)
                {
                    _provider.Settings = value;
                }     
            }
        }

        public string DataProviderId
        {
            get { return _dataProviderId; }
            set
            {
                // Only a real change creates a provider. An id unknown to the plugin manager gives
                // a null provider, which still releases the previous one through the Provider
                // setter.
                if (SetProperty(ref _dataProviderId, value, "DataProviderId"))
                {
                    var p = ProviderPluginManager.Instance[value];
                    this.Provider = p == null ? null : p.GetProvider();
                }
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public ITransmitterDataProvider Provider
        {
            get
            {
                return _provider;
            }
            // The old provider is unsubscribed and disposed if it is IDisposable. The new one gets
            // the current settings string before its events are subscribed.
            set
            {
                if (_provider != null)
                {
                    _provider.DataChanged -= ProviderDataChanged;
                    _provider.SettingsChanged -= ProviderSettingsChanged;
                    if (_provider is IDisposable d)
                    {
                        d.Dispose();
                    }
                }

                _provider = value;
                if (_provider != null)
                {
                    _provider.Settings = this.DataProviderSettings;
                    _provider.DataChanged += ProviderDataChanged;
                    _provider.SettingsChanged += ProviderSettingsChanged;
                }
                RaisePropertyChanged(nameof(Provider));
            }
        }

        /// <summary>
        /// The field is cleared before unsubscribing and disposing. Unlike the Provider setter, no
        /// PropertyChanged is raised and DataProviderId is left as is.
        /// </summary>
        public void ReleaseProvider()
        {
            var prov = _provider;
            if (prov == null) return;

            _provider = null;

            prov.DataChanged -= ProviderDataChanged;
            prov.SettingsChanged -= ProviderSettingsChanged;

            if (prov is IDisposable d) d.Dispose();
        }

        /// <summary>
        /// The new settings flow into DataProviderSettings. Its setter finds them equal to the
        /// provider's, so they are not sent back.
        /// </summary>
        private void ProviderSettingsChanged(object sender, EventArgs e)
        {
            if (Provider == null) return;

            DataProviderSettings = Provider.Settings;
        }

        /// <summary>
        /// Errors from reading or applying the value are logged, so they do not propagate out of
        /// this handler.
        /// </summary>
        private void ProviderDataChanged(object sender, EventArgs e)
        {
            try
            {
                SetLastValue(Provider.GetDataItem());
            }
            catch (Exception exc)
            {
                EventsLogger.Error(this, exc, "{55563DF6-21D1-461D-942F-FA82D13BC6C7}");
            }
        }

        public int Number
        {
            get { return _number; }
            set { SetProperty(ref _number, value, "Number"); }
        }

        public const string CommentPropertyName = "Comment";
        private string _comment;

        public string Comment
        {
            get { return _comment; }
            set { SetProperty(ref _comment, value, CommentPropertyName);}
        }

        public string DeviceId { get; set; }

        /// <summary>
        /// Fills only the proxy settings field that matches DataProviderId. A null or unknown id
        /// leaves the proxy as it was.
        /// </summary>
        protected TProxy FillProviderSettings<TProxy>(TProxy proxy) where TProxy: ChannelBaseProxy
        {
            var providerId = this.DataProviderId;
            switch (providerId)
            {
                case "ComponentProvider":
                    proxy.ComponentProviderSettings = ReadProviderSettings<ComponentProviderSettings>();
                    break;
                case "ChromatogramPropertyProvider":
                    proxy.ChromatogramPropertyProviderSettings = ReadProviderSettings<ChromatogramPropertyProviderSettings>();
                    break;
                case "ReportProvider":
                    proxy.ReportProviderSettings = ReadProviderSettings<ReportProviderSettings>();
                    break;
                    case "PanelParamProvider":
                        proxy.PanelParamProviderSettings = ReadProviderSettings<PanelParamProviderSettings>();
                        break;
                case "GlobalErrorDataProvider":
                    proxy.GlobalErrorDataProviderSettings = ReadProviderSettings<GlobalErrorDataProviderSettings>();
                    break;
            }

            return proxy;
        }

        /// <summary>
        /// Serializes the typed settings for the current DataProviderId into DataProviderSettings.
        /// That setter then pushes them to the provider. Null settings or an unknown id change
        /// nothing.
        /// </summary>
        protected void ApplyProviderSettings(ChannelBaseProxy proxy)
        {
            var providerId = this.DataProviderId;
            switch (providerId)
            {
                case "ComponentProvider":
                    if (proxy.ComponentProviderSettings != null)
                    {
                        DataProviderSettings = proxy.ComponentProviderSettings.JsonSerializeToString();
                    }
                    break;
                case "ChromatogramPropertyProvider":
                    if (proxy.ChromatogramPropertyProviderSettings != null)
                    {
                        DataProviderSettings = proxy.ChromatogramPropertyProviderSettings.JsonSerializeToString();
                    }
                    break;
                case "ReportProvider":
                    if (proxy.ReportProviderSettings != null)
                    {
                        DataProviderSettings = proxy.ReportProviderSettings.JsonSerializeToString();
                    }
                    break;
                case "PanelParamProvider":
                    if (proxy.PanelParamProviderSettings != null)
                    {
                        DataProviderSettings = proxy.PanelParamProviderSettings.JsonSerializeToString();
                    }
                    break;
                    case "GlobalErrorDataProvider":
                        if (proxy.GlobalErrorDataProviderSettings != null)
                        {
                            DataProviderSettings = proxy.GlobalErrorDataProviderSettings.JsonSerializeToString();
                        }
                        break;
            }
        }

        /// <summary>
        /// A null or empty string, a null result, or a parse error all yield a default-constructed
        /// T.
        /// </summary>
        private T ReadProviderSettings<T>() where T : new()
        {
            if (string.IsNullOrEmpty(DataProviderSettings)) return new T();
            try
            {
                var res = DataProviderSettings.JsonDeserializeFromString<T>();
                return res ?? new T();
            }
            catch // на всякий случай
            {
                return new T();
            }
        }
    }
}
