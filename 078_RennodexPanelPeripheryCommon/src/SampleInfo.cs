/*
 * Describes one sample to analyse: its name, volume, dilution, methods, purpose, components and
 * extra properties. It can turn itself into a string through Serializer. The instance subscribes
 * to its own PropertyChanged, so every change re-serializes the whole object and hands the text to
 * the Setter callback. The same change also makes any extra property whose Key equals the changed
 * property's name raise its own change. Only Deserialize attaches that callback, so an instance
 * made with new saves nothing.
 */
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Periphery.Common.Helpers;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Rennodex.Panel.Periphery.Common
{
    [Serializable]
    public class SampleInfo : NotifyPropertyChanged, ISampleInfo
    {
        public SampleInfo()
        {
            // The "B" format gives a braced GUID string, so every new instance starts with a
            // distinct ID.
            ID = Guid.NewGuid().ToString("B");

            CreateCollections();

            // Subscribing only after CreateCollections keeps the property sets made there from
            // triggering this handler. Setter is still null at this point in any case.
            PropertyChanged += new PropertyChangedEventHandler(SelfPropertyChanged);
        }

        public string ID { get; set; }

        public bool IsCalibration => Purpose == SampleInfoChromatogramPurpose.Calibration;

        #region saved members

        private string _method;

        private string _sampleName = "#";

        private double _sampleVolume = 1d;

        private double _sampleDilution = 1d;

        private double _analysisTime = 1d;

        private DateTime _samplingDate = DateTime.Now;

        /// <summary>
        /// A public field naming the property that InstrumentMethod's setter announces. Changing it
        /// makes that setter raise a different name.
        /// </summary>
        public string InstrumentMethodPropertyName = nameof(InstrumentMethod);

        private SampleInfoChromatogramPurpose _purpose;
        private ObservableCollection<ComponentInfo> _components;
        private string _project;
        private bool _onlyMethods;
        private ObservableCollection<ExtraProperty> _extraProperties;
        private string _analyst;
        private CompositeCollection<ExtraProperty> _extraProps;
        private string _comments;
        private string _samplingPlace;
        private string _mode;
        private object _methodTag;
        private bool _writeAnalysis = true;
        private string _instrumentMethod;
        private bool _isLastDateMethod;
        private string _channels;
        private int _calibrationLevel;

        private void SelfPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Serialization runs synchronously once per change, so setting several properties in a
            // row serializes the object several times.
            Setter?.Invoke(Serialize());

            // Only the first extra property whose Key matches is notified. This lets an
            // ExtraProperty mirror a SampleInfo property by using that property's name as its Key.
            var newProp = ExtraProps.ToArray().FirstOrDefault(p => p.Key == e.PropertyName);
            newProp?.RaiseChanged();
        }

        private Action<string> Setter { get; set; }

        #endregion

        private void CreateCollections()
        {
            Components = new ObservableCollection<ComponentInfo>();

            // Must come before ExtraProps is built, because the composite enumerates
            // _extraProperties in its constructor and would fail on null.
            ExtraProperties = new ObservableCollection<ExtraProperty>();

            // ExtraProps wraps the collection held at this moment. Assigning a new collection to
            // ExtraProperties later leaves ExtraProps tracking the old one.
            ExtraProps = new CompositeCollection<ExtraProperty>(new[]
            {
                _extraProperties,
            });
        }

        #region not saved members

        [XmlIgnore]
        public CompositeCollection<ExtraProperty> ExtraProps
        {
            get { return _extraProps; }
            set { SetProperty(ref _extraProps, value); }
        }

        #region saved members

        public ObservableCollection<ExtraProperty> ExtraProperties
        {
            get { return _extraProperties; }
            set { SetProperty(ref _extraProperties, value); }
        }

        #endregion

        #endregion

        #region saved members

        public string SampleName
        {
            get { return _sampleName; }
            set { SetProperty(ref _sampleName, value); }
        }

        public double SampleVolume
        {
            get { return _sampleVolume; }
            set { SetProperty(ref _sampleVolume, value); }
        }

        public double SampleDilution
        {
            get { return _sampleDilution; }
            set { SetProperty(ref _sampleDilution, value); }
        }

        public SampleInfoChromatogramPurpose Purpose
        {
            get { return _purpose; }
            // Also announces ChromatogramPurpose, the untyped alias below, so bindings to either
            // name update together.
            set { SetProperty(ref _purpose, value, nameof(Purpose), nameof(ChromatogramPurpose)); }
        }

        public string Analyst
        {
            get { return _analyst; }
            set { SetProperty(ref _analyst, value); }
        }

        public string Project
        {
            // The first read caches the static DefaultProject. The setter ignores its value, so
            // Project keeps whatever default was present at that first read. While the default is
            // null, each read looks it up again.
            get { return _project ?? (_project = DefaultProject); }
            set
            {
            }
        }

        public string Method
        {
            // Falls back to DefaultMethod only while _method is still null.
            get { return _method ?? (_method = DefaultMethod); }
            set
            {
                // Null is stored as an empty string. After any set, the getter therefore no longer
                // falls back to DefaultMethod.
                if (string.IsNullOrEmpty(value))
                    value = string.Empty;

                // Also announces Project, which views may show together with the method.
                SetProperty(ref _method, value, nameof(Project), nameof(Method));
            }
        }

        public string InstrumentMethod
        {
            get { return _instrumentMethod; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    value = string.Empty;

                // The announced names are Project and whatever InstrumentMethodPropertyName
                // currently holds.
                SetProperty(ref _instrumentMethod, value, nameof(Project), InstrumentMethodPropertyName);
            }
        }

        public bool IsLastDateMethod
        {
            get { return _isLastDateMethod; }
            set { SetProperty(ref _isLastDateMethod, value); }
        }

        [XmlIgnore]
        public object MethodTag
        {
            get { return _methodTag; }
            set { SetProperty(ref _methodTag, value); }
        }

        public bool OnlyMethods
        {
            get { return _onlyMethods; }
            set { SetProperty(ref _onlyMethods, value); }
        }

        public double AnalysisTime
        {
            get { return _analysisTime; }
            set
            {
                // Clamps the value to the range 0.1 to 2880. Zero or any negative value becomes
                // 0.1, 3000 becomes 2880, and 12.5 is kept. NaN fails both comparisons and is
                // stored unchanged.
                SetProperty(ref _analysisTime, value < double.Epsilon ? 0.1 :
                    value > 2880 ? 2880 : value);
            }
        }

        public string Comments
        {
            get { return _comments; }
            set { SetProperty(ref _comments, value); }
        }

        public DateTime SamplingDate
        {
            get { return _samplingDate; }
            set { SetProperty(ref _samplingDate, value); }
        }

        public string SamplingPlace
        {
            get { return _samplingPlace; }
            set { SetProperty(ref _samplingPlace, value); }
        }

        public bool WriteAnalysis
        {
            get { return _writeAnalysis; }
            set { SetProperty(ref _writeAnalysis, value); }
        }

        public ObservableCollection<ComponentInfo> Components
        {
            get { return _components; }
            set { SetProperty(ref _components, value); }
        }

        public string Channels
        {
            get { return _channels; }
            set { SetProperty(ref _channels, value); }
        }

        public int CalibrationLevel
        {
            get { return _calibrationLevel; }
            set { SetProperty(ref _calibrationLevel, value); }
        }

        #endregion

        public string Serialize()
        {
            // Serializes the whole object, including its collections. The result is what
            // SelfPropertyChanged passes to Setter.
            return Serializer.SerializeToStrig(this);
        }

        [XmlIgnore]
        public object ChromatogramPurpose { get => _purpose; set => Purpose = (SampleInfoChromatogramPurpose)value; }

        /// <summary>
        /// An empty source or text that fails to parse gives a fresh default sample with a new ID;
        /// it still gets the caller's setter, so its changes are saved back.
        /// </summary>
        public static SampleInfo Deserialize(string source, Action<string> setter = null)
        {
            if (string.IsNullOrEmpty(source))
            {
                return new SampleInfo { Setter = setter };
            }
            try
            {
                // Setter is attached only after parsing completes. Property sets made while
                // reading the text therefore never call back with a half-built object.
                var result = Serializer.DeserializeFromString<SampleInfo>(source);
                result.Setter = setter;
                return result;
            }
            catch (Exception)
            {
                return new SampleInfo { Setter = setter };
            }
        }

        /// <summary>
        /// Process-wide defaults used by Project and Method the first time each is read on an
        /// instance. They must be set before that read to take effect.
        /// </summary>
        public static string DefaultProject { get; set; }
        public static string DefaultMethod { get; set; }
    }
}
