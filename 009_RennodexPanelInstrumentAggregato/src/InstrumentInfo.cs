/*
 * Holds the bindable settings of one instrument: plugin, name, connection, start channel,
 * activity, identity, serial number and version, and each setter raises change notification
 * through SetProperty. The connection is held as a ConnectionParameters object but is exposed for
 * serialization as the string ConnectionSettings; XmlIgnore keeps the object itself out of XML. A
 * new instance starts active, with a placeholder name and a fresh Guid id in "N" format, which is
 * 32 hex digits without hyphens.
 */
using System;
using System.Xml.Serialization;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.CommonPM3.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator
{
    [Serializable]
    public class InstrumentInfo : NotifyPropertyChanged
    {
        /// <summary>
        /// Used as the change name for Version, where the other properties use nameof.
        /// </summary>
        public static string VersionPropertyName = "Version";

        private string _name = "Неизвестное устройство";
        private string _pluginId;
        private bool _isActive = true;
        private string _id = Guid.NewGuid().ToString("N");
        private string _instrumentSettings;
        private ConnectionParameters _connectionParameters = new ConnectionParameters();
        private int _startChannel;
        private IPlugin _plugin;
        private int _index;
        private string _serialNumber;
        private string _version;

        public string PluginId
        {
            get { return _pluginId; }
            set
            {
                // Also raises changes for "Plugin" and "PluginUi", then copies the id into the
                // current ConnectionParameters. Setting ConnectionSettings afterwards replaces
                // that object, so its plugin id then comes from the deserialized string.
                SetProperty(ref _pluginId, value, nameof(PluginId), "Plugin", "PluginUi");
                ConnectionParameters.PluginId = value;
            }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, nameof(Name)); }
        }
        public string InstrumentSettings
        {
            get { return _instrumentSettings; }
            set { SetProperty(ref _instrumentSettings, value, nameof(InstrumentSettings)); }
        }

        public string ConnectionSettings
        {
            // The object is serialized again on every read, so the string always reflects its
            // current state.
            get { return _connectionParameters.SerializeToStrig(); }
            set
            {
                // Null or empty input resets to default parameters instead of being deserialized.
                if (string.IsNullOrEmpty(value))
                {
                    _connectionParameters = new ConnectionParameters();
                }
                else
                {
                    _connectionParameters = value.DeserializeFromString<ConnectionParameters>();
                }
                // Both names are raised because one backing field feeds both properties.
                RaisePropertyChanged(nameof(ConnectionSettings), nameof(ConnectionParameters));
            }
        }

        [XmlIgnore]
        public ConnectionParameters ConnectionParameters
        {
            get { return _connectionParameters; }
            set { SetProperty(ref _connectionParameters, value, nameof(ConnectionParameters)); }
        }

        public int StartChannel
        {
            get { return _startChannel; }
            set { SetProperty(ref _startChannel, value, nameof(StartChannel)); }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set { SetProperty(ref _isActive, value, nameof(IsActive)); }
        }

        public string Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value, nameof(Id)); }
        }

        public int Index
        {
            get { return _index; }
            set { SetProperty(ref _index, value, nameof(Index)); }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            set { SetProperty(ref _serialNumber, value, nameof(SerialNumber)); }
        }

        public string Version
        {
            get { return _version; }
            set { SetProperty(ref _version, value, VersionPropertyName); }
        }

        public string Description
        {
            get; set;

        }
    }
}
