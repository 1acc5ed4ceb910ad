/*
 * Holds the parameter groups exchanged with the UV detector: measured signal values, signal output
 * settings, scan settings, diagnostic flags and channel settings. Each group has one Serialize
 * method that both reads and writes. Every wrapper call takes a getter, which supplies the value
 * on write, and a setter, which stores the value on read. The call order inside Serialize is
 * therefore the byte layout, and the property declaration order mirrors it. Properties are tagged
 * Measured, Assigned or Ignore, and each group reports its constructor id through IComposite.Id so
 * that it can be found as a named composite.
 */
using System;
using Rennodex.HPLC.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;
using Rennodex.Panel.HPLC.Calnoren.Uvd9020;
using Rennodex.Panel.Periphery.Common;

namespace Rennodex.VirtualChromatograph.CALNOREN.Uvc9020
{
	/// <summary>
	/// Signal is the only group tagged MeasuredParameter: its three floats are values read from the
	/// detector, not settings.
	/// </summary>
	public class Signal : NotifyPropertyChanged, IComposite, IBinarySerializable
	{
		private readonly string _id;

		string IComposite.Id => _id;

		/// <summary>
		/// The layout is three floats in the order Absorbance, ReferenceE, SampleE.
		/// </summary>
		public void Serialize(Wrapper wrapper)
		{
			wrapper.AsSingle<float>(() => Absorbance, delegate(float v)
			{
				Absorbance = v;
			});
			wrapper.AsSingle<float>(() => ReferenceE, delegate(float v)
			{
				ReferenceE = v;
			});
			wrapper.AsSingle<float>(() => SampleE, delegate(float v)
			{
				SampleE = v;
			});
		}

		private float _absorbance;
		[MeasuredParameter]
		public float Absorbance
		{
			get
			{
				return _absorbance;
			}
			// This setter calls RaisePropertyChanged directly rather than SetProperty, so a
			// notification goes out on every assignment, including each one made during a read.
			set
			{
				_absorbance = value;
				RaisePropertyChanged("Absorbance");
			}
		}
		private float _referenceE;
		[MeasuredParameter]
		public float ReferenceE
		{
			get
			{
				return _referenceE;
			}
			set
			{
				_referenceE = value;
				RaisePropertyChanged("ReferenceE");
			}
		}
		private float _sampleE;
		[MeasuredParameter]
		public float SampleE
		{
			get
			{
				return _sampleE;
			}
			set
			{
				_sampleE = value;
				RaisePropertyChanged("SampleE");
			}
		}

		/// <summary>
		/// The id is fixed at construction and exposed only through the explicit IComposite.Id.
		/// </summary>
		public Signal(string id = "Signal")
		{
			_id = id;
		}
	}

	/// <summary>
	/// Signal output configuration: the source channel and signal type are packed as bytes,
	/// followed by two floats.
	/// </summary>
	public class SigOut : NotifyPropertyChanged, IComposite, IBinarySerializable
	{
		private readonly string _id;

		string IComposite.Id => _id;

		/// <summary>
		/// Source and Type are enums packed into one byte each, so their values must fit in 0–255;
		/// Conversion and Offset follow as floats.
		/// </summary>
		public void Serialize(Wrapper wrapper)
		{
			wrapper.AsByte<SigOutChannel>(() => Source, delegate(SigOutChannel v)
			{
				Source = v;
			});
			wrapper.AsByte<SignalType>(() => Type, delegate(SignalType v)
			{
				Type = v;
			});
			wrapper.AsSingle<float>(() => Conversion, delegate(float v)
			{
				Conversion = v;
			});
			wrapper.AsSingle<float>(() => Offset, delegate(float v)
			{
				Offset = v;
			});
		}

		private SigOutChannel _source;
		[AssignedParameter]
		public SigOutChannel Source
		{
			get
			{
				return _source;
			}
			set
			{
				SetProperty(ref _source, value, "Source", new string[0]);
			}
		}
		private SignalType _type;
		[AssignedParameter]
		public SignalType Type
		{
			get
			{
				return _type;
			}
			set
			{
				SetProperty(ref _type, value, "Type", new string[0]);
			}
		}
		private float _conversion;
		[AssignedParameter]
		public float Conversion
		{
			get
			{
				return _conversion;
			}
			set
			{
				SetProperty(ref _conversion, value, "Conversion", new string[0]);
			}
		}
		private float _offset;
		[AssignedParameter]
		public float Offset
		{
			get
			{
				return _offset;
			}
			set
			{
				SetProperty(ref _offset, value, "Offset", new string[0]);
			}
		}

		public SigOut(string id = "SigOut")
		{
			_id = id;
		}
	}

	/// <summary>
	/// Scan range settings. The two Dummy bytes are tagged IgnoreParameter and exist only to keep
	/// their slots in the layout.
	/// </summary>
	public class Scan : NotifyPropertyChanged, IComposite, IBinarySerializable
	{
		private readonly string _id;

		string IComposite.Id => _id;

		/// <summary>
		/// The layout is two UInt16 wavelengths, then ScanInterval, SamplingCount, DummyI and
		/// DummyII at one byte each: 2+2+1+1+1+1 = 8 bytes if the widths match the method names.
		/// </summary>
		public void Serialize(Wrapper wrapper)
		{
			wrapper.AsUInt16<ushort>(() => StartWavelength, delegate(ushort v)
			{
				StartWavelength = v;
			});
			wrapper.AsUInt16<ushort>(() => StopWavelength, delegate(ushort v)
			{
				StopWavelength = v;
			});
			wrapper.AsByte<byte>(() => ScanInterval, delegate(byte v)
			{
				ScanInterval = v;
			});
			wrapper.AsByte<byte>(() => SamplingCount, delegate(byte v)
			{
				SamplingCount = v;
			});
			// The Dummy bytes are still read and written back unchanged, so removing them would
			// shift every field after them.
			wrapper.AsByte<byte>(() => DummyI, delegate(byte v)
			{
				DummyI = v;
			});
			wrapper.AsByte<byte>(() => DummyII, delegate(byte v)
			{
				DummyII = v;
			});
		}

		private ushort _startWavelength;
		[AssignedParameter]
		public ushort StartWavelength
		{
			get
			{
				return _startWavelength;
			}
			set
			{
				SetProperty(ref _startWavelength, value, "StartWavelength", new string[0]);
			}
		}
		private ushort _stopWavelength;
		[AssignedParameter]
		public ushort StopWavelength
		{
			get
			{
				return _stopWavelength;
			}
			set
			{
				SetProperty(ref _stopWavelength, value, "StopWavelength", new string[0]);
			}
		}
		private byte _scanInterval;
		[AssignedParameter]
		public byte ScanInterval
		{
			get
			{
				return _scanInterval;
			}
			set
			{
				SetProperty(ref _scanInterval, value, "ScanInterval", new string[0]);
			}
		}
		private byte _samplingCount;
		[AssignedParameter]
		public byte SamplingCount
		{
			get
			{
				return _samplingCount;
			}
			set
			{
				SetProperty(ref _samplingCount, value, "SamplingCount", new string[0]);
			}
		}
		private byte _dummyI;
		[IgnoreParameter]
		public byte DummyI
		{
			get
			{
				return _dummyI;
			}
			set
			{
				SetProperty(ref _dummyI, value, "DummyI", new string[0]);
			}
		}
		private byte _dummyIi;
		[IgnoreParameter]
		public byte DummyII
		{
			get
			{
				return _dummyIi;
			}
			set
			{
				SetProperty(ref _dummyIi, value, "DummyII", new string[0]);
			}
		}

		public Scan(string id = "Scan")
		{
			_id = id;
		}
	}

	/// <summary>
	/// Eleven one-byte diagnostic fields, each stored and passed on as a raw byte with no decoding.
	/// </summary>
	public class Diagnosis : NotifyPropertyChanged, IComposite, IBinarySerializable
	{
		private readonly string _id;

		string IComposite.Id => _id;

		/// <summary>
		/// The order of the eleven calls, from VccCheck through CutFilterCheck, must match the
		/// property order below and the device layout. Inserting or reordering a call shifts every
		/// later byte.
		/// </summary>
		public void Serialize(Wrapper wrapper)
		{
			wrapper.AsByte<byte>(() => VccCheck, delegate(byte v)
			{
				VccCheck = v;
			});
			wrapper.AsByte<byte>(() => VddCheck, delegate(byte v)
			{
				VddCheck = v;
			});
			wrapper.AsByte<byte>(() => VssCheck, delegate(byte v)
			{
				VssCheck = v;
			});
			wrapper.AsByte<byte>(() => DcCheck, delegate(byte v)
			{
				DcCheck = v;
			});
			wrapper.AsByte<byte>(() => WPowerCheck, delegate(byte v)
			{
				WPowerCheck = v;
			});
			wrapper.AsByte<byte>(() => SignalICheck, delegate(byte v)
			{
				SignalICheck = v;
			});
			wrapper.AsByte<byte>(() => SignalIICheck, delegate(byte v)
			{
				SignalIICheck = v;
			});
			wrapper.AsByte<byte>(() => DIILampOn, delegate(byte v)
			{
				DIILampOn = v;
			});
			wrapper.AsByte<byte>(() => Calibration, delegate(byte v)
			{
				Calibration = v;
			});
			wrapper.AsByte<byte>(() => WLampOn, delegate(byte v)
			{
				WLampOn = v;
			});
			wrapper.AsByte<byte>(() => CutFilterCheck, delegate(byte v)
			{
				CutFilterCheck = v;
			});
		}

		private byte _vccCheck;
		[AssignedParameter]
		public byte VccCheck
		{
			get
			{
				return _vccCheck;
			}
			set
			{
				SetProperty(ref _vccCheck, value, "VccCheck", new string[0]);
			}
		}
		private byte _vddCheck;
		[AssignedParameter]
		public byte VddCheck
		{
			get
			{
				return _vddCheck;
			}
			set
			{
				SetProperty(ref _vddCheck, value, "VddCheck", new string[0]);
			}
		}
		private byte _vssCheck;
		[AssignedParameter]
		public byte VssCheck
		{
			get
			{
				return _vssCheck;
			}
			set
			{
				SetProperty(ref _vssCheck, value, "VssCheck", new string[0]);
			}
		}
		private byte _dcCheck;
		[AssignedParameter]
		public byte DcCheck
		{
			get
			{
				return _dcCheck;
			}
			set
			{
				SetProperty(ref _dcCheck, value, "DcCheck", new string[0]);
			}
		}
		private byte _wPowerCheck;
		[AssignedParameter]
		public byte WPowerCheck
		{
			get
			{
				return _wPowerCheck;
			}
			set
			{
				SetProperty(ref _wPowerCheck, value, "WPowerCheck", new string[0]);
			}
		}
		private byte _signalICheck;
		[AssignedParameter]
		public byte SignalICheck
		{
			get
			{
				return _signalICheck;
			}
			set
			{
				SetProperty(ref _signalICheck, value, "SignalICheck", new string[0]);
			}
		}
		private byte _signalIiCheck;
		[AssignedParameter]
		public byte SignalIICheck
		{
			get
			{
				return _signalIiCheck;
			}
			set
			{
				SetProperty(ref _signalIiCheck, value, "SignalIICheck", new string[0]);
			}
		}
		private byte _diiLampOn;
		[AssignedParameter]
		public byte DIILampOn
		{
			get
			{
				return _diiLampOn;
			}
			set
			{
				SetProperty(ref _diiLampOn, value, "DIILampOn", new string[0]);
			}
		}
		private byte _calibration;
		[AssignedParameter]
		public byte Calibration
		{
			get
			{
				return _calibration;
			}
			set
			{
				SetProperty(ref _calibration, value, "Calibration", new string[0]);
			}
		}
		private byte _wLampOn;
		[AssignedParameter]
		public byte WLampOn
		{
			get
			{
				return _wLampOn;
			}
			set
			{
				SetProperty(ref _wLampOn, value, "WLampOn", new string[0]);
			}
		}
		private byte _cutFilterCheck;
		[AssignedParameter]
		public byte CutFilterCheck
		{
			get
			{
				return _cutFilterCheck;
			}
			set
			{
				SetProperty(ref _cutFilterCheck, value, "CutFilterCheck", new string[0]);
			}
		}

		public Diagnosis(string id = "Diagnosis")
		{
			_id = id;
		}
	}

	/// <summary>
	/// Per-channel processing settings: a time constant followed by three single-byte enum options.
	/// </summary>
	public class Channel : NotifyPropertyChanged, IComposite, IBinarySerializable
	{
		private readonly string _id;

		string IComposite.Id => _id;

		/// <summary>
		/// TimeConst is a float. AutoZero, AutoOffset and DataFilter then take one byte each, so
		/// their enum values must fit in a byte.
		/// </summary>
		public void Serialize(Wrapper wrapper)
		{
			wrapper.AsSingle<float>(() => TimeConst, delegate(float v)
			{
				TimeConst = v;
			});
			wrapper.AsByte<ChannelAutoZero>(() => AutoZero, delegate(ChannelAutoZero v)
			{
				AutoZero = v;
			});
			wrapper.AsByte<ChannelAutoOffset>(() => AutoOffset, delegate(ChannelAutoOffset v)
			{
				AutoOffset = v;
			});
			wrapper.AsByte<ChannelDataFilter>(() => DataFilter, delegate(ChannelDataFilter v)
			{
				DataFilter = v;
			});
		}

		private float _timeConst;
		[AssignedParameter]
		public float TimeConst
		{
			get
			{
				return _timeConst;
			}
			set
			{
				SetProperty(ref _timeConst, value, "TimeConst", new string[0]);
			}
		}
		private ChannelAutoZero _autoZero;
		[AssignedParameter]
		public ChannelAutoZero AutoZero
		{
			get
			{
				return _autoZero;
			}
			set
			{
				SetProperty(ref _autoZero, value, "AutoZero", new string[0]);
			}
		}
		private ChannelAutoOffset _autoOffset;
		[AssignedParameter]
		public ChannelAutoOffset AutoOffset
		{
			get
			{
				return _autoOffset;
			}
			set
			{
				SetProperty(ref _autoOffset, value, "AutoOffset", new string[0]);
			}
		}
		private ChannelDataFilter _dataFilter;
		[AssignedParameter]
		public ChannelDataFilter DataFilter
		{
			get
			{
				return _dataFilter;
			}
			set
			{
				SetProperty(ref _dataFilter, value, "DataFilter", new string[0]);
			}
		}

		/// <summary>
		/// The default id "Channel" is used unless a caller passes a different one, for example to
		/// tell several channel instances apart.
		/// </summary>
		public Channel(string id = "Channel")
		{
			_id = id;
		}
	}
}
