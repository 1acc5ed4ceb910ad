/*
 * Binds an autosampler's observable properties to three packets: a settings packet and a state
 * packet created here for one channel, and a config packet passed in by the caller. Each AddMap
 * call pairs a property getter and setter with a getter and setter for one packet field, grouped
 * under that packet in the PropertyMapper. When a packet raises Updated, its group is run toward
 * the properties and DataReceived fires. TransferConfig and TransferMode run a group the other
 * way, writing property values into the packets. Dispose detaches all three Updated handlers.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2.Model
{
	internal class Autosampler : NotifyPropertyChanged, INamedDevice<byte>, IDevice<byte>, IConfigDevice, IModeDevice<byte>
	{
		/// <summary>
		/// Supplied by the caller rather than created here; this object reads and writes only the
		/// Starts entry at its own channel index.
		/// </summary>
		readonly ConfigPacket _configPacket;
		const string Id = "Autosampler";

		[AssignedParameter]
		public int Start { get => _start; set => SetProperty(ref _start, value); }

		[MeasuredParameter]
		public byte Channel { get => _channel; set => SetProperty(ref _channel, value); }

		[AssignedParameter]
		public int FirstVial { get => _firstVial; set => SetProperty(ref _firstVial, value); }

		[AssignedParameter]
		public int LastVial { get => _lastVial; set => SetProperty(ref _lastVial, value); }

		[AssignedParameter]
		public double Volume { get => _volume; set => SetProperty(ref _volume, value); }

		[AssignedParameter]
		public int FillSpeed { get => _fillSpeed; set => SetProperty(ref _fillSpeed, value); }

		[AssignedParameter]
		public int InputSpeed { get => _inputSpeed; set => SetProperty(ref _inputSpeed, value); }

		[AssignedParameter]
		public int RinseTime { get => _rinseTime; set => SetProperty(ref _rinseTime, value); }

		[AssignedParameter]
		public int InjectionTime { get => _injectionTime; set => SetProperty(ref _injectionTime, value); }

		[AssignedParameter]
		public int PumpingCount { get => _pumpingCount; set => SetProperty(ref _pumpingCount, value); }

		[AssignedParameter]
		public int InjectionsCount { get => _injectionsCount; set => SetProperty(ref _injectionsCount, value); }

		[AssignedParameter]
		public double TopAirVolume { get => _topAirVolume; set => SetProperty(ref _topAirVolume, value); }

		[AssignedParameter]
		public double SolventVolume { get => _solventVolume; set => SetProperty(ref _solventVolume, value); }

		[AssignedParameter]
		public double MiddleAirVolume { get => _middleAirVolume; set => SetProperty(ref _middleAirVolume, value); }

		[AssignedParameter]
		public double BottomAirVolume { get => _bottomAirVolume; set => SetProperty(ref _bottomAirVolume, value); }

		[AssignedParameter]
		public int RinsePumpingCount { get => _rinsePumpingCount; set => SetProperty(ref _rinsePumpingCount, value); }

		[AssignedParameter]
		public double RinseLinerVolume { get => _rinseLinerVolume; set => SetProperty(ref _rinseLinerVolume, value); }

		[AssignedParameter]
		public int SyringeType { get => _syringeType; set => SetProperty(ref _syringeType, value); }

		[MeasuredParameter]
		public int VialNumber { get => _vialNumber; set => SetProperty(ref _vialNumber, value); }

		[MeasuredParameter]
		public int ProcessedInjectionsCount { get => _processedInjectionsCount; set => SetProperty(ref _processedInjectionsCount, value); }

		/// <summary>
		/// Holds the settings packet first and the state packet second. The config packet is not
		/// added, so Packets never returns it.
		/// </summary>
		readonly List<IPacket<byte>> _packets = new List<IPacket<byte>>();
		int _number = 1;
		readonly PropertyMapper _mapper = new PropertyMapper();
		int _start;
		byte _channel;
		int _firstVial;
		int _lastVial;
		double _volume;
		int _fillSpeed;
		int _inputSpeed;
		int _rinseTime;
		int _injectionTime;
		int _pumpingCount;
		int _injectionsCount;
		double _topAirVolume;
		double _solventVolume;
		double _middleAirVolume;
		double _bottomAirVolume;
		int _rinsePumpingCount;
		double _rinseLinerVolume;
		int _syringeType;
		int _vialNumber;
		int _processedInjectionsCount;
		readonly AsPacket _asPacket;
		readonly AsStatePacket _asStatePacket;

		/// <summary>
		/// The channel value is copied into both new packets and captured by the Start mapping, so
		/// it fixes which Starts slot this instance uses.
		/// </summary>
		public Autosampler(IInstrument instrument, byte channel, ConfigPacket configPacket)
		{
			_configPacket = configPacket;
			_packets.Add(_asPacket = new AsPacket { Channel = channel });
			_asPacket.Updated += PacketUpdated;
			_packets.Add(_asStatePacket = new AsStatePacket { Channel = channel });
			_asStatePacket.Updated += PacketUpdated;
			_configPacket.Updated += PacketUpdated;
			// Start is stored as an int but cast to and from the Start type at both ends of the
			// map, so the packet always sees the Start type and the property always sees an int.
			_mapper[_configPacket].AddMap((Start d) => Start = (int)d, () => (Start)Start, d => _configPacket.Starts[channel] = d, () => _configPacket.Starts[channel]);
			// The (byte) cast in the packet setter keeps only the low 8 bits in the default
			// unchecked context, so a FirstVial of 300 would be written as 44. The same applies to
			// every int setting below that is cast to byte.
			_mapper[_asPacket].AddMap(d => FirstVial = d, () => FirstVial, d => _asPacket.FirstVial = (byte)d, () => _asPacket.FirstVial);
			_mapper[_asPacket].AddMap(d => LastVial = d, () => LastVial, d => _asPacket.LastVial = (byte)d, () => _asPacket.LastVial);
			_mapper[_asPacket].AddMap(d => Volume = d, () => Volume, d => _asPacket.Volume = d, () => _asPacket.Volume);
			_mapper[_asPacket].AddMap(d => FillSpeed = d, () => FillSpeed, d => _asPacket.FillSpeed = (byte)d, () => _asPacket.FillSpeed);
			_mapper[_asPacket].AddMap(d => InputSpeed = d, () => InputSpeed, d => _asPacket.InputSpeed = (byte)d, () => _asPacket.InputSpeed);
			_mapper[_asPacket].AddMap(d => RinseTime = d, () => RinseTime, d => _asPacket.RinseTime = (byte)d, () => _asPacket.RinseTime);
			_mapper[_asPacket].AddMap(d => InjectionTime = d, () => InjectionTime, d => _asPacket.InjectionTime = (byte)d, () => _asPacket.InjectionTime);
			_mapper[_asPacket].AddMap(d => PumpingCount = d, () => PumpingCount, d => _asPacket.PumpingCount = (byte)d, () => _asPacket.PumpingCount);
			_mapper[_asPacket].AddMap(d => InjectionsCount = d, () => InjectionsCount, d => _asPacket.InjectionsCount = (byte)d, () => _asPacket.InjectionsCount);
			_mapper[_asPacket].AddMap(d => TopAirVolume = d, () => TopAirVolume, d => _asPacket.TopAirVolume = d, () => _asPacket.TopAirVolume);
			_mapper[_asPacket].AddMap(d => SolventVolume = d, () => SolventVolume, d => _asPacket.SolventVolume = d, () => _asPacket.SolventVolume);
			_mapper[_asPacket].AddMap(d => MiddleAirVolume = d, () => MiddleAirVolume, d => _asPacket.MiddleAirVolume = d, () => _asPacket.MiddleAirVolume);
			_mapper[_asPacket].AddMap(d => BottomAirVolume = d, () => BottomAirVolume, d => _asPacket.BottomAirVolume = d, () => _asPacket.BottomAirVolume);
			_mapper[_asPacket].AddMap(d => RinsePumpingCount = d, () => RinsePumpingCount, d => _asPacket.RinsePumpingCount = (byte)d, () => _asPacket.RinsePumpingCount);
			_mapper[_asPacket].AddMap(d => RinseLinerVolume = d, () => RinseLinerVolume, d => _asPacket.RinseLinerVolume = d, () => _asPacket.RinseLinerVolume);
			_mapper[_asPacket].AddMap(d => SyringeType = d, () => SyringeType, d => _asPacket.SyringeType = (byte)d, () => _asPacket.SyringeType);

			// Each of the six volume properties is mapped a second time, to an Ex field of the
			// same packet. When this group runs toward the packet, one property value fills both
			// fields; when it runs toward the properties, both fields are written into the same
			// property in turn.
			_mapper[_asPacket].AddMap(d => Volume = d, () => Volume, d => _asPacket.VolumeEx = d, () => _asPacket.VolumeEx);
			_mapper[_asPacket].AddMap(d => TopAirVolume = d, () => TopAirVolume, d => _asPacket.TopAirVolumeEx = d, () => _asPacket.TopAirVolumeEx);
			_mapper[_asPacket].AddMap(d => SolventVolume = d, () => SolventVolume, d => _asPacket.SolventVolumeEx = d, () => _asPacket.SolventVolumeEx);
			_mapper[_asPacket].AddMap(d => MiddleAirVolume = d, () => MiddleAirVolume, d => _asPacket.MiddleAirVolumeEx = d, () => _asPacket.MiddleAirVolumeEx);
			_mapper[_asPacket].AddMap(d => BottomAirVolume = d, () => BottomAirVolume, d => _asPacket.BottomAirVolumeEx = d, () => _asPacket.BottomAirVolumeEx);
			_mapper[_asPacket].AddMap(d => RinseLinerVolume = d, () => RinseLinerVolume, d => _asPacket.RinseLinerVolumeEx = d, () => _asPacket.RinseLinerVolumeEx);

			// These come from the state packet, and this object only reads them.
			_mapper[_asStatePacket].AddMap(d => VialNumber = d, () => VialNumber, d => _asStatePacket.VialNumber = (byte)d, () => _asStatePacket.VialNumber);
			// Note the name mismatch: the packet's InjectionsCount feeds ProcessedInjectionsCount,
			// not the InjectionsCount setting, which comes from the settings packet.
			_mapper[_asStatePacket].AddMap(d => ProcessedInjectionsCount = d, () => ProcessedInjectionsCount, d => _asStatePacket.InjectionsCount = (byte)d, () => _asStatePacket.InjectionsCount);

			// Built after every packet and mapping is in place, because it receives this fully
			// wired object.
			FlatParams = new FlatParams<byte>(this, instrument);
			RaiseDataReceived();
		}

		/// <summary>
		/// Shared by all three packets: the sender picks which mapping group is applied, so an
		/// update from one packet refreshes only that packet's properties.
		/// </summary>
		void PacketUpdated(object sender, EventArgs e)
		{
			_mapper[sender].ToOwner();
			RaiseDataReceived();
		}

		/// <summary>
		/// The caller must call this to detach the handlers; otherwise the externally supplied
		/// config packet keeps holding this object's handler.
		/// </summary>
		public void Dispose()
		{
			_asPacket.Updated -= PacketUpdated;
			_asStatePacket.Updated -= PacketUpdated;
			_configPacket.Updated -= PacketUpdated;
		}

		public IEnumerable<IPacket<byte>> Packets => _packets;
		public FlatParams<byte> FlatParams { get; }
		string INamedDevice<byte>.Id => Id;

		/// <summary>
		/// Never changes from its initial value of 1.
		/// </summary>
		public int Number => _number;

		/// <summary>
		/// Touches only the config packet's Starts entry for this channel. Nothing is returned or
		/// sent from here.
		/// </summary>
		public void TransferConfig() => _mapper[_configPacket].ToMember();

		/// <summary>
		/// Because this is an iterator, the ToMember call runs only once the caller starts
		/// enumerating. A result that is never enumerated leaves the settings packet unchanged.
		/// </summary>
		public IEnumerable<IPacket<byte>> TransferMode()
		{
			_mapper[_asPacket].ToMember();
			yield return _asPacket;
		}

		/// <summary>
		/// Raised once per packet update, after that packet's values have been copied into the
		/// properties.
		/// </summary>
		public event Action<Autosampler> DataReceived;

		void RaiseDataReceived() => DataReceived?.Invoke(this);
	}
}
