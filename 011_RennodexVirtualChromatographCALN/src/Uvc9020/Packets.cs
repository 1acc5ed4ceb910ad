/*
 * Defines four packet types, each with a fixed numeric code, an identifier and a Serialize method
 * that binds its properties to a Wrapper in wire order. Each type measures its maximum length
 * once, from a default instance. Property values are stored through SetProperty. The acquisition
 * packet places twenty Signal composites after a run time, while the other packets hold flat
 * scalar fields.
 */
using System;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.Uvc9020
{
	internal class SelfMsgPacket : NotifyPropertyChanged, IPacket, IComposite, IBinarySerializable
	{
		uint IPacket.Code => 590341;

		/// <summary>
		/// Computed on first access by calling Length on a new default-constructed packet, so one
		/// value is shared by every instance of the type.
		/// </summary>
		private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new SelfMsgPacket().Length());
		long IPacket.MaxLength => MaxLength.Value;

		private readonly string _id;

		public SelfMsgPacket(string id = "SelfMsgPacket")
		{
			_id = id;
		}
		string IComposite.Id => _id;

		void IBinarySerializable.Serialize(Wrapper wrapper)
		{
			// Each field is positioned with Seek instead of following the previous one: offsets 0,
			// 2, 4 and 8, so the layout has gaps after the byte and after the second ushort.
			wrapper.Seek(0)
				.AsByte(() => Message, v => Message = v);
			wrapper.Seek(2)
				.AsUInt16(() => OldValue, v => OldValue = v);
			wrapper.Seek(4)
				.AsUInt16(() => NewValue, v => NewValue = v);
			wrapper.Seek(8)
				.AsUInt32(() => ErrorCode, v => ErrorCode = v);
		}

		private MessageType _message;
		public MessageType Message
		{
			get { return _message; }
			set { SetProperty(ref _message, value); }
		}

		private MessageSubtype _oldValue;
		public MessageSubtype OldValue
		{
			get { return _oldValue; }
			set { SetProperty(ref _oldValue, value); }
		}

		private MessageSubtype _newValue;
		public MessageSubtype NewValue
		{
			get { return _newValue; }
			set { SetProperty(ref _newValue, value); }
		}

		private ErrorCode _errorCode;
		public ErrorCode ErrorCode
		{
			get { return _errorCode; }
			set { SetProperty(ref _errorCode, value); }
		}
	}

	// Код 590342
	internal class DiagDataPacket : NotifyPropertyChanged, IPacket, IComposite, IBinarySerializable
	{
		uint IPacket.Code => 590342;

		private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new DiagDataPacket().Length());
		long IPacket.MaxLength => MaxLength.Value;

		private readonly string _id;
		public DiagDataPacket(string id = "DiagDataPacket")
		{
			_id = id;
		}
		string IComposite.Id => _id;

		void IBinarySerializable.Serialize(Wrapper wrapper)
		{
			// Unlike SelfMsgPacket, no Seek is used, so the three fields follow one another in
			// this order; the bool Pass is bound as a byte.
			wrapper
				.AsUInt32(() => Diagnosis, v => Diagnosis = v);
			wrapper
				.AsSingle(() => Value, v => Value = v);
			wrapper
				.AsByte(() => Pass, v => Pass = v);
		}

		private uint _diagnosis;
		public uint Diagnosis
		{
			get { return _diagnosis; }
			set { SetProperty(ref _diagnosis, value); }
		}

		private float _value;
		public float Value
		{
			get { return _value; }
			set { SetProperty(ref _value, value); }
		}

		private bool _pass;
		public bool Pass
		{
			get { return _pass; }
			set { SetProperty(ref _pass, value); }
		}
	}

	// Код 590343
	internal class AsqDataPacket : NotifyPropertyChanged, IPacket, IComposite, IBinarySerializable
	{
		private readonly string _id;

		uint IPacket.Code => 590343;

		private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new AsqDataPacket().Length());
		long IPacket.MaxLength => MaxLength.Value;

		string IComposite.Id => _id;

		void IBinarySerializable.Serialize(Wrapper wrapper)
		{
			// Order is RunTime, then the ten SignalsA composites, then the ten SignalsB ones;
			// reordering these calls changes the binary layout.
			wrapper.AsSingle(() => RunTime, v => RunTime = v);
			foreach (var signal in SignalsA)
			{
				wrapper.AsComposite(signal);
			}
			foreach (var signal in SignalsB)
			{
				wrapper.AsComposite(signal);
			}
		}

		private float _runTime;
		public float RunTime
		{
			get { return _runTime; }
			set { SetProperty(ref _runTime, value); }
		}

		private readonly System.Collections.Generic.IList<Signal> _signalsA;
		private readonly System.Collections.Generic.IList<Signal> _signalsB;

		[MeasuredParameter]
		public System.Collections.Generic.IList<Signal> SignalsA => _signalsA;

		[MeasuredParameter]
		public System.Collections.Generic.IList<Signal> SignalsB => _signalsB;

		/// <summary>
		/// Both signal groups are built here before any Serialize call, so SignalsA and SignalsB
		/// are never null.
		/// </summary>
		public AsqDataPacket(string id = "AsqDataPacket")
		{
			_id = id;
			{
				// Ten signals per group, each with an id built from the packet id and a letter:
				// with the default id, index 0 gives "AsqDataPacket.SignalsA[A]" and index 9 gives
				// "AsqDataPacket.SignalsA[J]".
				var tmp = new Signal[10];
				for (int i = 0; i < tmp.Length; ++i)
				{
					tmp[i] = new Signal($"{id}.SignalsA[{(char) ('A' + i)}]");
				}
				// AsReadOnly prevents adding or removing items, which keeps the serialized count
				// fixed at ten per group.
				_signalsA = Array.AsReadOnly(tmp);
			}
			{
				var tmp = new Signal[10];
				for (int i = 0; i < tmp.Length; ++i)
				{
					tmp[i] = new Signal($"{id}.SignalsB[{(char) ('A' + i)}]");
				}
				_signalsB = Array.AsReadOnly(tmp);
			}
		}

		/// <summary>
		/// Always reads 2 and discards any assigned value.
		/// </summary>
		[IgnoreParameter]
		public int Signals
		{
			get { return 2; }
			set { }
		}
	}

	// Код 590344
	internal class ScanDataPacket : NotifyPropertyChanged, IPacket, IComposite, IBinarySerializable
	{
		uint IPacket.Code => 590344;

		private static readonly Lazy<long> MaxLength = new Lazy<long>(() => new ScanDataPacket().Length());
		long IPacket.MaxLength => MaxLength.Value;

		private readonly string _id;
		public ScanDataPacket(string id = "ScanDataPacket")
		{
			_id = id;
		}
		string IComposite.Id => _id;

		void IBinarySerializable.Serialize(Wrapper wrapper)
		{
			wrapper.AsUInt16(() => Wavelength, v => Wavelength = v);
			// Skips the two bytes after Wavelength so Absorbance starts four bytes in; removing
			// this shifts all three floats.
			wrapper.Skip(sizeof(ushort));
			wrapper.AsSingle(() => Absorbance, v => Absorbance = v);
			wrapper.AsSingle(() => ReferenceE, v => ReferenceE = v);
			wrapper.AsSingle(() => SampleE, v => SampleE = v);
		}

		private ushort _wavelength;
		public ushort Wavelength
		{
			get { return _wavelength; }
			set { SetProperty(ref _wavelength, value); }
		}

		private float _absorbance;
		public float Absorbance
		{
			get { return _absorbance; }
			set { SetProperty(ref _absorbance, value); }
		}

		private float _referenceE;
		public float ReferenceE
		{
			get { return _referenceE; }
			set { SetProperty(ref _referenceE, value); }
		}

		private float _sampleE;
		public float SampleE
		{
			get { return _sampleE; }
			set { SetProperty(ref _sampleE, value); }
		}
	}
}
