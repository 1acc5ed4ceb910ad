/*
 * Holds the settings of one aggregator session as bindable properties, with each setter going
 * through SetProperty from the NotifyPropertyChanged base. ChannelsSettings, IsDynamic and
 * SampleInfoId pass the name held in their matching public static field. The other setters give no
 * name.
 */
using System.Xml.Serialization;
using Rennodex.Panel.Instrument.Aggregator.Nc.Channels;
using Rennodex.Panel.Instrument.Aggregator.Nc.Helpers;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator.Nc
{
    public class AggregatorSession : NotifyPropertyChanged
    {
        public static string ChannelsSettingsPropertyName = "ChannelsSettings";
        public static string IsDynamicPropertyName = "IsDynamic";
        public static string SampleInfoIdPropertyName = "SampleInfoId";

        /// <summary>
        /// Each new instance gets a fresh GUID in "N" format, which is 32 hex digits without
        /// hyphens. Assigning Id replaces it.
        /// </summary>
        private string _id = System.Guid.NewGuid().ToString("N");
        private string _name;
        private int _startChannel;
        private string _project;
        private string _method;
        private bool _synchronizeTime;
        private double _analysisTime;
        private string _channelsSettings;
        private bool _isDynamic;
        private string _sampleInfoId;

        public string Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public int StartChannel
        {
            get { return _startChannel; }
            set { SetProperty(ref _startChannel, value); }
        }

        public string Project
        {
            get { return _project; }
            set { SetProperty(ref _project, value); }
        }

        public string Method
        {
            get { return _method; }
            set { SetProperty(ref _method, value); }
        }

        public bool SynchronizeTime
        {
            get { return _synchronizeTime; }
            set { SetProperty(ref _synchronizeTime, value); }
        }

        public double AnalysisTime
        {
            get { return _analysisTime; }
            set { SetProperty(ref _analysisTime, value); }
        }

        public string ChannelsSettings
        {
            get { return _channelsSettings; }
            set { SetProperty(ref _channelsSettings, value, ChannelsSettingsPropertyName); }
        }

        public bool IsDynamic
        {
            get { return _isDynamic; }
            set { SetProperty(ref _isDynamic, value, IsDynamicPropertyName); }
        }

        /// <summary>
        /// Excluded from both XML and System.Text.Json serialization, so a session read back from
        /// either format has no SampleInfoId until it is set again.
        /// </summary>
        [XmlIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public string SampleInfoId
        {
            get { return _sampleInfoId; }
            set { SetProperty(ref _sampleInfoId, value, SampleInfoIdPropertyName); }
        }
    }
}
