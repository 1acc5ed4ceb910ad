/*
 * Holds one scheduler run entry as bindable properties: vial, method, sample details, the
 * chromatogram numbers produced and the messages logged, each raising change notifications through
 * SetProperty. A sequence owns its events and sets the Sequence back-reference. That reference is
 * kept out of XML and out of CopyTo, so copies and saved logs carry only the run data.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Log
{
    public class Event : NotifyPropertyChanged
    {
        public string Vial { get => _vial; set => SetProperty(ref _vial, value); }

        public string Vial2 { get => _vial2; set => SetProperty(ref _vial2, value); }

        public int Repeat { get => _repeat; set => SetProperty(ref _repeat, value); }

        public string AsMethod { get => _asMethod; set => SetProperty(ref _asMethod, value); }

        public string Type { get => _type; set => SetProperty(ref _type, value); }

        public string Project { get => _project; set => SetProperty(ref _project, value); }

        public string Method { get => _method; set => SetProperty(ref _method, value); }

        public bool IsLastCalibration { get => _isLastCalibration; set => SetProperty(ref _isLastCalibration, value); }

        public double RunTime { get => _runTime; set => SetProperty(ref _runTime, value); }

        public string Channels { get => _channels; set => SetProperty(ref _channels, value); }

        public string SampleName { get => _sampleName; set => SetProperty(ref _sampleName, value); }

        public double Volume { get => _volume; set => SetProperty(ref _volume, value); }

        public double Dilution { get => _dilution; set => SetProperty(ref _dilution, value); }

        public int Level { get => _level; set => SetProperty(ref _level, value); }

        public string SamplingDate { get => _samplingDate; set => SetProperty(ref _samplingDate, value); }

        public string SamplingLocation { get => _samplingLocation; set => SetProperty(ref _samplingLocation, value); }

        public string Analyst { get => _analyst; set => SetProperty(ref _analyst, value); }

        public bool IsSequenceSession { get => _isSequenceSession; set => SetProperty(ref _isSequenceSession, value); }

        public bool Note { get => _note; set => SetProperty(ref _note, value); }

        public ObservableCollection<string> Chromatograms { get => _chromatograms; set => SetProperty(ref _chromatograms, value); }

        public Messages Messages { get => _messages; set => SetProperty(ref _messages, value); }

        public string Sampler { get => _sampler; set => SetProperty(ref _sampler, value); }

        /// <summary>
        /// XmlIgnore keeps the owning sequence out of saved plans and out of CopyTo, and
        /// Browsable(false) hides it from property grids. Sequence sets it when the event is added
        /// to its Events collection and clears it when the event is removed.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public Sequence Sequence { get => _sequence; set => SetProperty(ref _sequence, value); }

        private string _vial;
        private string _vial2;
        private int _repeat;
        private string _asMethod;
        private string _type;
        private string _project;
        private string _method;
        private bool _isLastCalibration;
        private double _runTime;
        private string _channels;
        private string _sampleName;
        private double _volume;
        private double _dilution;
        private int _level;
        private string _samplingDate;
        private string _samplingLocation;
        private string _analyst;
        private bool _isSequenceSession;
        private bool _note;
        /// <summary>
        /// Both collections start empty so writers can append chromatograms and messages without a
        /// null check; the setters can still replace them.
        /// </summary>
        private ObservableCollection<string> _chromatograms = new ObservableCollection<string>();
        private Messages _messages = new Messages();
        private string _sampler;
        private Sequence _sequence;

        /// <summary>
        /// Copies every public property not marked XmlIgnore through reflection, so the target
        /// keeps its own Sequence. Collection properties are handed over as the same instances, so
        /// source and target then share their Chromatograms and Messages lists. A property added
        /// later is copied too unless it carries XmlIgnore.
        /// </summary>
        public void CopyTo(Event target)
        {
            foreach (var property in GetType().GetProperties().Where(p => p.GetCustomAttributes(typeof(XmlIgnoreAttribute), true).Length == 0))
            {
                property.SetValue(target, property.GetValue(this, null), null);
            }
        }
    }
}
