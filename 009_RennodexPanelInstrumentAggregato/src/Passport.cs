/*
 * Holds a sample's descriptive fields as bindable properties, each setter going through
 * SetProperty for change notification. Volume and dilution default to 1.0, the name to "#", and
 * the sampling date to the local time at construction. IsActive is the only property left for XML
 * serialization. All the others are marked XmlIgnore and are not written or read back.
 */
using System;
using System.Xml.Serialization;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator {
	[Serializable]
	public class Passport : NotifyPropertyChanged {

		private bool _isGuiActive;
		private bool _isActive;
		private byte _purpose;
		private string _analyst;
		private string _samplingPlace;
		private double _sampleVolume = 1.0;
		private double _sampleDilution = 1.0;
		private string _sampleName = "#";
		/// <summary>
		/// Taken from the local clock when the object is created, not when sampling actually
		/// happens.
		/// </summary>
		private DateTime _samplingDate = DateTime.Now;

		[XmlIgnore]
		public bool IsGuiActive {
			get => _isGuiActive;
			set => SetProperty(ref _isGuiActive, value);
		}

		public bool IsActive {
			get => _isActive;
			set => SetProperty(ref _isActive, value);
		}

		[XmlIgnore]
		public byte Purpose {
			get => _purpose;
			set => SetProperty(ref _purpose, value);
		}

		[XmlIgnore]
		public string Analyst {
			get => _analyst;
			set => SetProperty(ref _analyst, value);
		}

		[XmlIgnore]
		public string SamplingPlace {
			get => _samplingPlace;
			set => SetProperty(ref _samplingPlace, value);
		}

		[XmlIgnore]
		public double SampleVolume {
			get => _sampleVolume;
			set => SetProperty(ref _sampleVolume, value);
		}

		[XmlIgnore]
		public double SampleDilution {
			get => _sampleDilution;
			set => SetProperty(ref _sampleDilution, value);
		}

		[XmlIgnore]
		public string SampleName {
			get => _sampleName;
			set => SetProperty(ref _sampleName, value);
		}

		[XmlIgnore]
		public DateTime SamplingDate {
			get => _samplingDate;
			set => SetProperty(ref _samplingDate, value);
		}
	}
}
