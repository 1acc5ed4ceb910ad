using System.Collections.Generic;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Periphery.Common.Helpers;

namespace Rennodex.Panel.MSD;

/// <summary>
/// Описывает один сканирующий метод
/// </summary>
public class MethodScan : NotifyPropertyChanged
{
	private Range _massesQ1 = new Range();

	private Range _massesQ2 = new Range();

	private uint _duration10us;

	private double _collisionEnergy;

	private Str _tuneKey = new Str();

	private bool _isSim;

	/// <summary>
	/// Имя свойства <see cref="IonizationPolarity"/> (используется при подписке на изменение свойств)
	/// </summary>
	public const string IonizationPolarityPropertyName = "IonizationPolarity";

	private int _ionizationPolarity;

	private bool _isIonGuideQ1;

	private bool _isIonGuideQ2;

	/// <summary>
	/// Имя свойства <see cref="ResolutionQ1"/> (используется при подписке на изменение свойств)
	/// </summary>
	public const string ResolutionQ1PropertyName = "ResolutionQ1";

	private MethodScanResolution _resolutionQ1;

	/// <summary>
	/// Имя свойства <see cref="ResolutionQ2"/> (используется при подписке на изменение свойств)
	/// </summary>
	public const string ResolutionQ2PropertyName = "ResolutionQ2";

	private MethodScanResolution _resolutionQ2;

	private MethodScan_Type _type;

	private double _tmrmintensity;

	private uint _tmrmdelay10us;

	private uint _tmrmduration10us;

	/// <summary>
	/// Диапазон масс для Q1
	/// </summary>
	public Range MassesQ1
	{
		get
		{
			return _massesQ1;
		}
		set
		{
			SetProperty(ref _massesQ1, value, "MassesQ1");
		}
	}

	/// <summary>
	/// Диапазон масс для Q2
	/// </summary>
	public Range MassesQ2
	{
		get
		{
			return _massesQ2;
		}
		set
		{
			SetProperty(ref _massesQ2, value, "MassesQ2");
		}
	}

	/// <summary>
	/// Продолжительность скана в единицах 10 мкс
	/// </summary>
	public uint Duration10us
	{
		get
		{
			return _duration10us;
		}
		set
		{
			SetProperty(ref _duration10us, value, "Duration10us");
		}
	}

	/// <summary>
	/// Энергия столкновений
	/// </summary>
	public double CollisionEnergy
	{
		get
		{
			return _collisionEnergy;
		}
		set
		{
			SetProperty(ref _collisionEnergy, value, "CollisionEnergy");
		}
	}

	/// <summary>
	/// Ключ настройки
	/// </summary>
	public Str TuneKey
	{
		get
		{
			return _tuneKey;
		}
		set
		{
			SetProperty(ref _tuneKey, value, "TuneKey");
		}
	}

	/// <summary>
	/// Является ли скан режимом SIM
	/// </summary>
	public bool IsSim
	{
		get
		{
			return _isSim;
		}
		set
		{
			SetProperty(ref _isSim, value, "IsSim");
		}
	}

	/// <summary>
	/// Полярность ионизации
	/// </summary>
	public int IonizationPolarity
	{
		get
		{
			return _ionizationPolarity;
		}
		set
		{
			SetProperty(ref _ionizationPolarity, value, "IonizationPolarity");
		}
	}

	/// <summary>
	/// true - включен квадруполь Q1 на прохождение, false - выключен
	/// </summary>
	public bool IsIonGuideQ1
	{
		get
		{
			return _isIonGuideQ1;
		}
		set
		{
			SetProperty(ref _isIonGuideQ1, value, "IsIonGuideQ1");
		}
	}

	/// <summary>
	/// true - включен квадруполь Q2 на прохождение, false - выключен
	/// </summary>
	public bool IsIonGuideQ2
	{
		get
		{
			return _isIonGuideQ2;
		}
		set
		{
			SetProperty(ref _isIonGuideQ2, value, "IsIonGuideQ2");
		}
	}

	/// <summary>
	/// Разрешающая способность квадруполя Q1
	/// </summary>
	public MethodScanResolution ResolutionQ1
	{
		get
		{
			return _resolutionQ1;
		}
		set
		{
			SetProperty(ref _resolutionQ1, value, "ResolutionQ1");
		}
	}

	/// <summary>
	/// Разрешающая способность квадруполя Q2
	/// </summary>
	public MethodScanResolution ResolutionQ2
	{
		get
		{
			return _resolutionQ2;
		}
		set
		{
			SetProperty(ref _resolutionQ2, value, "ResolutionQ2");
		}
	}

	/// <summary>
	/// Тип сканирования
	/// </summary>
	public MethodScan_Type Type
	{
		get
		{
			return _type;
		}
		set
		{
			SetProperty(ref _type, value, "Type");
		}
	}

	/// <summary>
	/// Интенсивность TMRM в мВ
	/// </summary>
	public double TmrmIntensity
	{
		get
		{
			return _tmrmintensity;
		}
		set
		{
			SetProperty(ref _tmrmintensity, value, "TmrmIntensity");
		}
	}

	/// <summary>
	/// Задержка включения TMRM в мкс (/10)
	/// </summary>
	public uint TmrmDelay10us
	{
		get
		{
			return _tmrmdelay10us;
		}
		set
		{
			SetProperty(ref _tmrmdelay10us, value, "TmrmDelay10us");
		}
	}

	/// <summary>
	/// Длительность включения TMRM в мкс (/10)
	/// </summary>
	public uint TmrmDuration10us
	{
		get
		{
			return _tmrmduration10us;
		}
		set
		{
			SetProperty(ref _tmrmduration10us, value, "TmrmDuration10us");
		}
	}

	/// <summary>
	/// true - сегмент является TIC
	/// </summary>
	public bool IsTic { get; set; }

	/// <summary>
	/// Событие "Обновлена",
	/// сработает ТОЛЬКО в результате чтения из пакета
	/// </summary>
	public event EventHandler? Updated;

	/// <summary>
	/// Сериализация/десериализация
	/// </summary>
	/// <param name="wrapper">Оберка для работы с потоком байт</param>
	public void Serialize(Wrapper wrapper)
	{
		// Null sub-objects are replaced before serializing so that the stream always carries every
		// field in fixed order. Assigning through the property also raises a change notification.
		if (MassesQ1 == null)
		{
			MassesQ1 = new Range();
		}
		MassesQ1.Serialize(wrapper);
		if (MassesQ2 == null)
		{
			MassesQ2 = new Range();
		}
		MassesQ2.Serialize(wrapper);
		// The duration is an unsigned 32-bit count of 10 µs units. For example, 100000 means one
		// second.
		wrapper.AsUInt32(() => Duration10us, delegate(uint d)
		{
			Duration10us = d;
		});
		wrapper.AsDouble(() => CollisionEnergy, delegate(double d)
		{
			CollisionEnergy = d;
		});
		if (TuneKey == null)
		{
			TuneKey = new Str();
		}
		TuneKey.Serialize(wrapper);
		// Booleans travel as one byte: 1 for true and 0 for false. On read, any value above zero
		// is taken as true.
		wrapper.AsByte(() => IsSim ? 1 : 0, delegate(int d)
		{
			IsSim = d > 0;
		});
		wrapper.AsByte(() => IsIonGuideQ1 ? 1 : 0, delegate(int d)
		{
			IsIonGuideQ1 = d > 0;
		});
		wrapper.AsByte(() => IsIonGuideQ2 ? 1 : 0, delegate(int d)
		{
			IsIonGuideQ2 = d > 0;
		});
		// The resolution is written as a single byte, so its values must fit in one byte.
		wrapper.AsByte(() => ResolutionQ1, delegate(MethodScanResolution s)
		{
			ResolutionQ1 = s;
		});
		wrapper.AsByte(() => ResolutionQ2, delegate(MethodScanResolution s)
		{
			ResolutionQ2 = s;
		});
		// The four fields below are only on the wire when ProtocolVersion starts with "1.". A null
		// version counts as false, so they are neither written nor read. The writer and the reader
		// must agree on the version, or every later field in the stream shifts.
		if (((wrapper.ProtocolVersion != null) ? new bool?(wrapper.ProtocolVersion.StartsWith("1.")) : null) ?? false)
		{
			wrapper.AsByte(() => (byte)Type, delegate(byte v)
			{
				Type = (MethodScan_Type)v;
			});
			wrapper.AsDouble(() => TmrmIntensity, delegate(double v)
			{
				TmrmIntensity = v;
			});
			wrapper.AsUInt32(() => TmrmDelay10us, delegate(uint v)
			{
				TmrmDelay10us = v;
			});
			wrapper.AsUInt32(() => TmrmDuration10us, delegate(uint v)
			{
				TmrmDuration10us = v;
			});
		}
		// Updated fires only after a read, once every field of this scan has been filled. Writing
		// never raises it.
		if (wrapper is ReaderWrapper)
		{
			this.Updated?.Invoke(this, EventArgs.Empty);
		}
	}
}
/// <summary>
/// Описывает один сегмент метода сканирования
/// </summary>
public class MethodSegment : NotifyPropertyChanged
{
	private uint _beginTime10us;

	private bool _isCatodeOn;

	private byte _scanQ;

	private double _emissionCurrent;

	private double _detectorGain;

	private MethodScan[] _scans = new MethodScan[0];

	/// <summary>
	/// Время начала в единицах 10 мкс
	/// </summary>
	public uint BeginTime10us
	{
		get
		{
			return _beginTime10us;
		}
		set
		{
			SetProperty(ref _beginTime10us, value, "BeginTime10us");
		}
	}

	/// <summary>
	/// Необходимо ли включать катод
	/// </summary>
	public bool IsCatodeOn
	{
		get
		{
			return _isCatodeOn;
		}
		set
		{
			SetProperty(ref _isCatodeOn, value, "IsCatodeOn");
		}
	}

	/// <summary>
	/// Режим сканирования Q3 <see cref="T:Rennodex.Panel.MSD.MS_METHOD_MS_SCAN_Q"/>
	/// </summary>
	public byte ScanQ
	{
		get
		{
			return _scanQ;
		}
		set
		{
			SetProperty(ref _scanQ, value, "ScanQ");
		}
	}

	/// <summary>
	/// Ток эмиссии
	/// </summary>
	public double EmissionCurrent
	{
		get
		{
			return _emissionCurrent;
		}
		set
		{
			SetProperty(ref _emissionCurrent, value, "EmissionCurrent");
		}
	}

	/// <summary>
	/// Усиленное детекторов
	/// </summary>
	public double DetectorGain
	{
		get
		{
			return _detectorGain;
		}
		set
		{
			SetProperty(ref _detectorGain, value, "DetectorGain");
		}
	}

	/// <summary>
	/// Сканы в сегменте
	/// </summary>
	public MethodScan[] Scans
	{
		get
		{
			return _scans;
		}
		set
		{
			SetProperty(ref _scans, value, "Scans");
		}
	}

	/// <summary>
	/// Событие "Обновлена",
	/// сработает ТОЛЬКО в результате чтения из пакета
	/// </summary>
	public event EventHandler? Updated;

	/// <summary>
	/// Сериализация/десериализация
	/// </summary>
	/// <param name="wrapper">Оберка для работы с потоком байт</param>
	public void Serialize(Wrapper wrapper)
	{
		// Segment fields are written in this fixed order: begin time, cathode flag, ScanQ,
		// emission current, gain, then the scan list. Reordering these lines changes the wire
		// format.
		wrapper.AsUInt32(() => BeginTime10us, delegate(uint d)
		{
			BeginTime10us = d;
		});
		wrapper.AsByte(() => IsCatodeOn ? 1 : 0, delegate(int d)
		{
			IsCatodeOn = d > 0;
		});
		wrapper.AsByte(() => ScanQ, delegate(byte d)
		{
			ScanQ = d;
		});
		wrapper.AsDouble(() => EmissionCurrent, delegate(double d)
		{
			EmissionCurrent = d;
		});
		wrapper.AsDouble(() => DetectorGain, delegate(double d)
		{
			DetectorGain = d;
		});
		// On read the count starts at 0 and is filled by the setter callback. On write it is the
		// array length, sent as a 32-bit field ahead of the scans.
		int countScans = ((!(wrapper is ReaderWrapper)) ? Scans.Length : 0);
		wrapper.AsUInt32(() => countScans, delegate(int c)
		{
			countScans = c;
		});
		if (wrapper is ReaderWrapper)
		{
			List<MethodScan> scans = new List<MethodScan>();
			for (int i = 0; i < countScans; i++)
			{
				MethodScan scan = new MethodScan();
				scan.Serialize(wrapper);
				scans.Add(scan);
			}
			// A read replaces Scans with a new array of new MethodScan objects. Handlers attached
			// to the old scans' Updated events will not see this data.
			Scans = scans.ToArray();
		}
		else
		{
			for (int i = 0; i < countScans; i++)
			{
				int index = i;
				// A null slot is filled with an empty MethodScan before writing. The byte layout
				// then matches the count, but the caller's array is changed as a side effect.
				if (Scans[index] == null)
				{
					Scans[index] = new MethodScan();
				}
				Scans[index].Serialize(wrapper);
			}
		}
		// Updated fires after all nested scans have been read, so handlers see the complete
		// segment.
		if (wrapper is ReaderWrapper)
		{
			this.Updated?.Invoke(this, EventArgs.Empty);
		}
	}
}
/// <summary>
/// Пакет с параметрами сканирующего метода
/// </summary>
public class MethodPacket : NotifyPropertyChanged, IPacket<uint>, IBinarySerializable
{
	private const int Id = 256;

	private const int UiId = 16;

	private uint _analysisTime10us;

	private double _ionSourceTemperature;

	private double _transferLineTemperature;

	private double _q1Temperature;

	private double _q2Temperature;

	private double _ccGasFlow;

	private byte _calGasFlow;

	/// <summary>
	/// The default scan format is 1. A packet that has never been set still sends a non-zero format
	/// byte.
	/// </summary>
	private byte _scanFormat = 1;

	private MethodCi _ci = new MethodCi();

	private MethodSegment[] _segments = new MethodSegment[0];

	private byte[] _extra = new byte[0];

	/// <summary>
	/// The interface Id is 16, which is the same value as UiId, and IsEqualsWith compares against
	/// it.
	/// </summary>
	uint IPacket<uint>.Id => UiId;

	public int UIId { get; set; } = UiId;


	/// <summary>
	/// Длина пакета в байтах, при необходимости выделяет память
	/// </summary>
	public byte MaxLength => this.Length();

	/// <summary>
	/// Формат выдачи результатов <see cref="T:Rennodex.Panel.MSD.MS_METHOD_MS_SCAN_FORMAT"/>
	/// </summary>
	public byte ScanFormat
	{
		get
		{
			return _scanFormat;
		}
		set
		{
			SetProperty(ref _scanFormat, value, "ScanFormat");
		}
	}

	/// <summary>
	/// Общее время анализа в единицах 10 мкс
	/// </summary>
	public uint AnalysisTime10us
	{
		get
		{
			return _analysisTime10us;
		}
		set
		{
			SetProperty(ref _analysisTime10us, value, "AnalysisTime10us");
		}
	}

	/// <summary>
	/// Температура ионного источника в градусах Цельсия
	/// </summary>
	public double IonSourceTemperature
	{
		get
		{
			return _ionSourceTemperature;
		}
		set
		{
			SetProperty(ref _ionSourceTemperature, value, "IonSourceTemperature");
		}
	}

	/// <summary>
	/// Температура интерфейса в градусах Цельсия
	/// </summary>
	public double TransferLineTemperature
	{
		get
		{
			return _transferLineTemperature;
		}
		set
		{
			SetProperty(ref _transferLineTemperature, value, "TransferLineTemperature");
		}
	}

	/// <summary>
	/// Температура первого квадруполя в градусах Цельсия
	/// </summary>
	public double Q1Temperature
	{
		get
		{
			return _q1Temperature;
		}
		set
		{
			SetProperty(ref _q1Temperature, value, "Q1Temperature");
		}
	}

	/// <summary>
	/// Температура второго квадруполя в градусах Целься
	/// </summary>
	public double Q2Temperature
	{
		get
		{
			return _q2Temperature;
		}
		set
		{
			SetProperty(ref _q2Temperature, value, "Q2Temperature");
		}
	}

	/// <summary>
	/// Поток азота в ячейку соударений в мл/мин
	/// </summary>
	public double CcGasFlow
	{
		get
		{
			return _ccGasFlow;
		}
		set
		{
			SetProperty(ref _ccGasFlow, value, "CcGasFlow");
		}
	}

	/// <summary>
	/// Поток калибровочного газа <see cref="T:Rennodex.Panel.MSD.MS_METHOD_GAS_FLOW"/>
	/// </summary>
	public byte CalGasFlow
	{
		get
		{
			return _calGasFlow;
		}
		set
		{
			SetProperty(ref _calGasFlow, value, "CalGasFlow");
		}
	}

	/// <summary>
	/// Химическая ионизация <see cref="T:Rennodex.Panel.MSD.MethodCi"/>
	/// </summary>
	public MethodCi Ci
	{
		get
		{
			return _ci;
		}
		set
		{
			SetProperty(ref _ci, value, "Ci");
		}
	}

	/// <summary>
	/// Сегменты сканирования <see cref="T:Rennodex.Panel.MSD.MethodSegment"/>
	/// </summary>
	public MethodSegment[] Segments
	{
		get
		{
			return _segments;
		}
		set
		{
			SetProperty(ref _segments, value, "Segments");
		}
	}

	/// <summary>
	/// Доп. данные. Хранение не типизированное (это значит, что можно хранить
	/// любую последовательность байт в которой ВАЖНО не разрывать <br />
	/// поля и их границы, если требуется тогда это нужно учитывать
	/// при формате работы со свойстовм
	/// </summary>
	public byte[] Extra
	{
		get
		{
			return _extra;
		}
		set
		{
			SetProperty(ref _extra, value, "Extra");
		}
	}

	/// <summary>
	/// Событие "Обновлена",
	/// сработает ТОЛЬКО в результате чтения из пакета
	/// </summary>
	public event EventHandler? Updated;

	/// <summary>
	/// Сериализация/десериализация
	/// </summary>
	/// <param name="wrapper">Оберка для работы с потоком байт</param>
	public void Serialize(Wrapper wrapper)
	{
		// This field order is the packet layout: format, analysis time, four temperatures, CC gas
		// flow, cal gas flow, CI block, segments, then extra bytes.
		wrapper.AsByte(() => ScanFormat, delegate(byte d)
		{
			ScanFormat = d;
		});
		wrapper.AsUInt32(() => AnalysisTime10us, delegate(uint d)
		{
			AnalysisTime10us = d;
		});
		wrapper.AsDouble(() => IonSourceTemperature, delegate(double d)
		{
			IonSourceTemperature = d;
		});
		wrapper.AsDouble(() => TransferLineTemperature, delegate(double d)
		{
			TransferLineTemperature = d;
		});
		wrapper.AsDouble(() => Q1Temperature, delegate(double d)
		{
			Q1Temperature = d;
		});
		wrapper.AsDouble(() => Q2Temperature, delegate(double d)
		{
			Q2Temperature = d;
		});
		wrapper.AsDouble(() => CcGasFlow, delegate(double d)
		{
			CcGasFlow = d;
		});
		wrapper.AsByte(() => CalGasFlow, delegate(byte d)
		{
			CalGasFlow = d;
		});
		// A missing CI block is replaced with an empty one so that its bytes are still present in
		// the stream.
		if (Ci == null)
		{
			Ci = new MethodCi();
		}
		Ci.Serialize(wrapper);
		// This is the same count scheme as in MethodSegment: 0 on read until the callback sets it,
		// otherwise the segment array length, as a 32-bit value.
		int countSegments = ((!(wrapper is ReaderWrapper)) ? Segments.Length : 0);
		wrapper.AsUInt32(() => countSegments, delegate(int c)
		{
			countSegments = c;
		});
		if (wrapper is ReaderWrapper)
		{
			List<MethodSegment> segments = new List<MethodSegment>();
			for (int k = 0; k < countSegments; k++)
			{
				MethodSegment segment = new MethodSegment();
				segment.Serialize(wrapper);
				segments.Add(segment);
			}
			// Reading always produces a fresh array. Segment objects held from before the read are
			// not updated.
			Segments = segments.ToArray();
		}
		else
		{
			for (int k = 0; k < countSegments; k++)
			{
				int index = k;
				if (Segments[index] == null)
				{
					Segments[index] = new MethodSegment();
				}
				Segments[index].Serialize(wrapper);
			}
		}
		// Extra is written as a 32-bit byte count followed by the raw bytes. Its content is not
		// interpreted, so field boundaries inside it are the caller's concern.
		int countExtra = ((!(wrapper is ReaderWrapper)) ? Extra.Length : 0);
		wrapper.AsUInt32(() => countExtra, delegate(int c)
		{
			countExtra = c;
		});
		if (wrapper is ReaderWrapper)
		{
			List<byte> extra = new List<byte>();
			for (int i = 0; i < countExtra; i++)
			{
				// On read the getter is never used. The lambda returning 0 only satisfies the
				// AsByte signature, and each byte is appended in stream order.
				wrapper.AsByte(() => (byte)0, delegate(byte d)
				{
					extra.Add(d);
				});
			}
			Extra = extra.ToArray();
		}
		else
		{
			for (int i = 0; i < countExtra; i++)
			{
				// The loop variable is copied so that each closure captures its own index rather
				// than the shared counter.
				int index = i;
				wrapper.AsByte(() => Extra[index], delegate(byte d)
				{
					Extra[index] = d;
				});
			}
		}
		// Updated is raised only at the end of a read, after the segments and extra bytes are in
		// place.
		if (wrapper is ReaderWrapper)
		{
			this.Updated?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Сравнение с другим пакетом
	/// </summary>
	/// <param name="packet">Другой пакет</param>
	/// <returns>true - если указанный пакет равен этому</returns>
	public bool IsEqualsWith(IPacket<uint> packet)
	{
		// Equality depends only on the packet kind and identifiers, never on content. UIId is
		// settable, so a MethodPacket whose UIId was changed from 16 no longer matches.
		return packet is MethodPacket methodPacket && packet.Id == ((IPacket<uint>)this).Id && methodPacket.UIId == UiId;
	}
}
/// <summary>
/// Пакет фильтра по идентификаторам CAN-шины
/// </summary>
public class CanFilterPacket : NotifyPropertyChanged, IPacket<uint>, IBinarySerializable
{
	private const int Id = 256;

	private const int UiId = 17;

	private bool _enable;

	private ushort[] _ids = new ushort[0];

	/// <summary>
	/// The interface Id is 17, which matches UiId and the default UIId.
	/// </summary>
	uint IPacket<uint>.Id => UiId;

	public int UIId { get; set; } = UiId;


	/// <summary>
	/// Длина пакета в байтах, при необходимости выделяет память
	/// </summary>
	public byte MaxLength => this.Length();

	/// <summary>
	/// включить фильтр
	/// </summary>
	public bool Enable
	{
		get
		{
			return _enable;
		}
		set
		{
			SetProperty(ref _enable, value, "Enable");
		}
	}

	/// <summary>
	/// установить скомпонованный массив (в прошивке тоже компонуется как массив)
	/// </summary>
	public ushort[] Ids
	{
		get
		{
			return _ids;
		}
		set
		{
			SetProperty(ref _ids, value, "Ids");
		}
	}

	/// <summary>
	/// Событие "Обновлена",
	/// сработает ТОЛЬКО в результате чтения из пакета
	/// </summary>
	public event EventHandler? Updated;

	/// <summary>
	/// Сериализация/десериализация
	/// </summary>
	/// <param name="wrapper">Оберка для работы с потоком байт</param>
	public void Serialize(Wrapper wrapper)
	{
		wrapper.AsByte(() => Enable ? 1 : 0, delegate(int d)
		{
			Enable = d > 0;
		});
		// Unlike the other lists, the id count here is a 16-bit field. Each id is also 16 bits.
		int countIds = ((!(wrapper is ReaderWrapper)) ? Ids.Length : 0);
		wrapper.AsUInt16(() => countIds, delegate(int c)
		{
			countIds = c;
		});
		if (wrapper is ReaderWrapper)
		{
			// On read the array is sized from the count first, and then the loop fills it by index
			// through the setter callbacks.
			Ids = new ushort[countIds];
		}
		// One loop serves both directions. On write the getter supplies Ids[index], and on read
		// the setter stores into the new array.
		for (int i = 0; i < countIds; i++)
		{
			// The index is copied so that each closure keeps its own position.
			int index = i;
			wrapper.AsUInt16(() => Ids[index], delegate(ushort d)
			{
				Ids[index] = d;
			});
		}
		// Updated fires only after a read, once the enable flag and all ids are set.
		if (wrapper is ReaderWrapper)
		{
			this.Updated?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Сравнение с другим пакетом
	/// </summary>
	/// <param name="packet">Другой пакет</param>
	/// <returns>true - если указанный пакет равен этому</returns>
	public bool IsEqualsWith(IPacket<uint> packet)
	{
		// A match needs the same type, interface Id 17 and UIId still equal to 17.
		return packet is CanFilterPacket canFilterPacket && packet.Id == ((IPacket<uint>)this).Id && canFilterPacket.UIId == UiId;
	}
}
/// <summary>
/// Пакет с строкой и кодом строки
/// </summary>
public class BaseStringPacket : NotifyPropertyChanged, IPacket<uint>, IBinarySerializable
{
	private const int Id = 256;

	private const int UiId = 18;

	private Str _value = new Str();

	private ushort _code;

	/// <summary>
	/// The interface Id is 18, which matches UiId and the default UIId.
	/// </summary>
	uint IPacket<uint>.Id => UiId;

	public int UIId { get; set; } = UiId;


	/// <summary>
	/// Длина пакета в байтах, при необходимости выделяет память
	/// </summary>
	public byte MaxLength => this.Length();

	/// <summary>
	/// Строка
	/// </summary>
	public Str Value
	{
		get
		{
			return _value;
		}
		set
		{
			SetProperty(ref _value, value, "Value");
		}
	}

	/// <summary>
	/// Код строки (не используется пока)
	/// </summary>
	public ushort Code
	{
		get
		{
			return _code;
		}
		set
		{
			SetProperty(ref _code, value, "Code");
		}
	}

	/// <summary>
	/// Событие "Обновлена",
	/// сработает ТОЛЬКО в результате чтения из пакета
	/// </summary>
	public event EventHandler? Updated;

	/// <summary>
	/// Сериализация/десериализация
	/// </summary>
	/// <param name="wrapper">Оберка для работы с потоком байт</param>
	public void Serialize(Wrapper wrapper)
	{
		// A null string is replaced by an empty Str before writing, so the string block is always
		// present ahead of the code.
		if (Value == null)
		{
			Value = new Str();
		}
		Value.Serialize(wrapper);
		// The code follows the string as a 16-bit value.
		wrapper.AsUInt16(() => Code, delegate(ushort d)
		{
			Code = d;
		});
		if (wrapper is ReaderWrapper)
		{
			this.Updated?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Сравнение с другим пакетом
	/// </summary>
	/// <param name="packet">Другой пакет</param>
	/// <returns>true - если указанный пакет равен этому</returns>
	public bool IsEqualsWith(IPacket<uint> packet)
	{
		// A match needs the same type, interface Id 18 and UIId 18. The string content is not
		// compared.
		return packet is BaseStringPacket baseStringPacket && packet.Id == ((IPacket<uint>)this).Id && baseStringPacket.UIId == UiId;
	}
}
/// <summary>
/// Описывает один центроид
/// </summary>
public class ScanCentroid : NotifyPropertyChanged
{
	private double _mass;

	private double _intensity;

	/// <summary>
	/// Масса
	/// </summary>
	public double Mass
	{
		get
		{
			return _mass;
		}
		set
		{
			SetProperty(ref _mass, value, "Mass");
		}
	}

	/// <summary>
	/// Интенсивность
	/// </summary>
	public double Intensity
	{
		get
		{
			return _intensity;
		}
		set
		{
			SetProperty(ref _intensity, value, "Intensity");
		}
	}

	/// <summary>
	/// Событие "Обновлена",
	/// сработает ТОЛЬКО в результате чтения из пакета
	/// </summary>
	public event EventHandler? Updated;

	/// <summary>
	/// Сериализация/десериализация
	/// </summary>
	/// <param name="wrapper">Оберка для работы с потоком байт</param>
	public void Serialize(Wrapper wrapper)
	{
		// A centroid is two doubles on the wire: mass first, then intensity.
		wrapper.AsDouble(() => Mass, delegate(double d)
		{
			Mass = d;
		});
		wrapper.AsDouble(() => Intensity, delegate(double d)
		{
			Intensity = d;
		});
		// Each centroid raises its own Updated after it is read. This happens before the enclosing
		// ScanPacket raises its own event.
		if (wrapper is ReaderWrapper)
		{
			this.Updated?.Invoke(this, EventArgs.Empty);
		}
	}
}
/// <summary>
/// Пакет со сканограммой
/// </summary>
public class ScanPacket : NotifyPropertyChanged, IPacket<uint>, IBinarySerializable
{
	private const int Id = 256;

	private const int UiId = 19;

	private uint _time10us;

	private uint _counter;

	private ushort _segment;

	private ushort _scan;

	private double[] _intensities = new double[0];

	private double _startMass;

	private double _samplesPerMass;

	private ScanCentroid[] _centroids = new ScanCentroid[0];

	/// <summary>
	/// The interface Id is 19, which matches UiId and the default UIId.
	/// </summary>
	uint IPacket<uint>.Id => UiId;

	public int UIId { get; set; } = UiId;


	/// <summary>
	/// Длина пакета в байтах, при необходимости выделяет память
	/// </summary>
	public byte MaxLength => this.Length();

	/// <summary>
	/// Время сканирования в единицах 10 мкс
	/// </summary>
	public uint Time10us
	{
		get
		{
			return _time10us;
		}
		set
		{
			SetProperty(ref _time10us, value, "Time10us");
		}
	}

	/// <summary>
	/// Номер scan'а с момента начала анализа
	/// </summary>
	public uint Counter
	{
		get
		{
			return _counter;
		}
		set
		{
			SetProperty(ref _counter, value, "Counter");
		}
	}

	/// <summary>
	/// Номер сегмента <see cref="T:Rennodex.Panel.MSD.MethodSegment"/>
	/// </summary>
	public ushort Segment
	{
		get
		{
			return _segment;
		}
		set
		{
			SetProperty(ref _segment, value, "Segment");
		}
	}

	/// <summary>
	/// Номер скана в сегменте <see cref="T:Rennodex.Panel.MSD.MethodScan"/>
	/// </summary>
	public ushort Scan
	{
		get
		{
			return _scan;
		}
		set
		{
			SetProperty(ref _scan, value, "Scan");
		}
	}

	/// <summary>
	/// Интенсивности
	/// </summary>
	public double[] Intensities
	{
		get
		{
			return _intensities;
		}
		set
		{
			SetProperty(ref _intensities, value, "Intensities");
		}
	}

	/// <summary>
	/// Начальная масса, для режима line
	/// </summary>
	public double StartMass
	{
		get
		{
			return _startMass;
		}
		set
		{
			SetProperty(ref _startMass, value, "StartMass");
		}
	}

	/// <summary>
	/// Количество отчетов на а.е.м, для режима line
	/// </summary>
	public double SamplesPerMass
	{
		get
		{
			return _samplesPerMass;
		}
		set
		{
			SetProperty(ref _samplesPerMass, value, "SamplesPerMass");
		}
	}

	/// <summary>
	/// Центроиды
	/// </summary>
	public ScanCentroid[] Centroids
	{
		get
		{
			return _centroids;
		}
		set
		{
			SetProperty(ref _centroids, value, "Centroids");
		}
	}

	/// <summary>
	/// Событие "Обновлена",
	/// сработает ТОЛЬКО в результате чтения из пакета
	/// </summary>
	public event EventHandler? Updated;

	/// <summary>
	/// Сериализация/десериализация
	/// </summary>
	/// <param name="wrapper">Оберка для работы с потоком байт</param>
	public void Serialize(Wrapper wrapper)
	{
		// The header order is time, counter, segment number, then scan number. Segment and scan
		// are 16-bit, while time and counter are 32-bit.
		wrapper.AsUInt32(() => Time10us, delegate(uint d)
		{
			Time10us = d;
		});
		wrapper.AsUInt32(() => Counter, delegate(uint d)
		{
			Counter = d;
		});
		wrapper.AsUInt16(() => Segment, delegate(ushort d)
		{
			Segment = d;
		});
		wrapper.AsUInt16(() => Scan, delegate(ushort d)
		{
			Scan = d;
		});
		// Intensities are sent as a 32-bit count and then that many doubles. On read the count
		// starts at 0 until the callback sets it.
		int countIntensities = ((!(wrapper is ReaderWrapper)) ? Intensities.Length : 0);
		wrapper.AsUInt32(() => countIntensities, delegate(int c)
		{
			countIntensities = c;
		});
		if (wrapper is ReaderWrapper)
		{
			List<double> intensities = new List<double>();
			for (int i = 0; i < countIntensities; i++)
			{
				// On read the getter returning 0.0 is never used, and values are appended in
				// stream order.
				wrapper.AsDouble(() => 0.0, delegate(double d)
				{
					intensities.Add(d);
				});
			}
			Intensities = intensities.ToArray();
		}
		else
		{
			for (int i = 0; i < countIntensities; i++)
			{
				// The index is copied so that each closure reads its own element.
				int index = i;
				wrapper.AsDouble(() => Intensities[index], delegate(double d)
				{
					Intensities[index] = d;
				});
			}
		}
		// StartMass and SamplesPerMass come after the intensity list, not before it. A reader must
		// consume every intensity before these two values line up.
		wrapper.AsDouble(() => StartMass, delegate(double d)
		{
			StartMass = d;
		});
		wrapper.AsDouble(() => SamplesPerMass, delegate(double d)
		{
			SamplesPerMass = d;
		});
		// Centroids use the same 32-bit count scheme as intensities and come last in the packet.
		int countCentroids = ((!(wrapper is ReaderWrapper)) ? Centroids.Length : 0);
		wrapper.AsUInt32(() => countCentroids, delegate(int c)
		{
			countCentroids = c;
		});
		if (wrapper is ReaderWrapper)
		{
			List<ScanCentroid> centroids = new List<ScanCentroid>();
			for (int k = 0; k < countCentroids; k++)
			{
				ScanCentroid centroid = new ScanCentroid();
				centroid.Serialize(wrapper);
				centroids.Add(centroid);
			}
			// A read builds new ScanCentroid objects and replaces the whole array.
			Centroids = centroids.ToArray();
		}
		else
		{
			for (int k = 0; k < countCentroids; k++)
			{
				int index = k;
				// A null centroid is written as an empty one, giving two zero doubles, so that the
				// count stays consistent. The slot in the caller's array is filled in as well.
				if (Centroids[index] == null)
				{
					Centroids[index] = new ScanCentroid();
				}
				Centroids[index].Serialize(wrapper);
			}
		}
		// Updated fires once, after the intensities, mass parameters and all centroids have been
		// read.
		if (wrapper is ReaderWrapper)
		{
			this.Updated?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Сравнение с другим пакетом
	/// </summary>
	/// <param name="packet">Другой пакет</param>
	/// <returns>true - если указанный пакет равен этому</returns>
	public bool IsEqualsWith(IPacket<uint> packet)
	{
		// A match needs the same type, interface Id 19 and UIId 19. The scan data itself is not
		// compared.
		return packet is ScanPacket scanPacket && packet.Id == ((IPacket<uint>)this).Id && scanPacket.UIId == UiId;
	}
}
