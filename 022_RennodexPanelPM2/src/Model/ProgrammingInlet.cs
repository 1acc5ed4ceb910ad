/*
 * Models a programmable inlet backed by two packets: a method packet carrying the temperature
 * program, and a state packet carrying the measured and controlled temperatures. A property mapper
 * links each packet field to a property here. When either packet raises Updated, PacketUpdated
 * copies that packet's mapped values into the properties, which raise change notifications.
 * TransferMode goes the other way: it copies Program into the method packet and returns that
 * packet. Dispose detaches both Updated handlers.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2.Model
{
	class ProgrammingInlet : NotifyPropertyChanged, INamedDevice<byte>, IModeDevice<byte>
	{
		private const string Id = "ProgrammingInlet";
		private readonly ProgrammingInletMethodPacket _methodPacket;
		private readonly ProgrammingInletStatePacket _statePacket;

		private readonly PropertyMapper _mapper = new PropertyMapper();
		private double _measuredTemperature;
		private double _controlledTemperature;
		private double[] _program;

		public ProgrammingInlet(IInstrument instrument, int number)
		{
			Number = number;
			_methodPacket = new();
			_statePacket = new();
			// Each AddMap takes, in order, the owner setter, the owner getter, the packet setter
			// and the packet getter. ToOwner uses the packet getter and owner setter, and ToMember
			// uses the reverse pair.
			_mapper[_methodPacket]
				.AddMap(
					d => Program = d,
					() => Program,
					d => _methodPacket.Program = d,
					() => _methodPacket.Program);

			_mapper[_statePacket]
				.AddMap(
					d => MeasuredTemperature = d,
					() => MeasuredTemperature,
					d => _statePacket.MeasuredTemperature = d,
					() => _statePacket.MeasuredTemperature)
				.AddMap(
					d => ControlledTemperature = d,
					() => ControlledTemperature,
					d => _statePacket.ControlledTemperature = d,
					() => _statePacket.ControlledTemperature);

			// Both packets share one handler, and the packet that raised Updated selects which map
			// is applied.
			_methodPacket.Updated += PacketUpdated;
			_statePacket.Updated += PacketUpdated;
			FlatParams = new(this, instrument);
		}

		[MeasuredParameter(Alias = "Temperature")]
		public double MeasuredTemperature
		{
			get => _measuredTemperature;
			// This setter raises a change on every assignment instead of going through SetProperty
			// like the other properties.
			set
			{
				_measuredTemperature = value;
				RaisePropertyChanged();
			}
		}

		[ControlledParameter(Alias = "Temperature")]
		public double ControlledTemperature
		{
			get => _controlledTemperature;
			set => SetProperty(ref _controlledTemperature, value);
		}

		[AssignedParameter]
		public double[] Program
		{
			get => _program;
			set => SetProperty(ref _program, value);
		}

		private void PacketUpdated(object? sender, EventArgs e)
		{
			// The sender is the mapper key, so only the two packets registered in the constructor
			// are refreshed here.
			_mapper[sender].ToOwner();
		}

		public IEnumerable<IPacket<byte>> Packets
		{
			get
			{
				yield return _methodPacket;
				yield return _statePacket;
			}
		}

		public FlatParams<byte> FlatParams { get; private set; }

		string INamedDevice<byte>.Id => Id;

		public int Number { get; private set; }
		

		public void Dispose()
		{
			_methodPacket.Updated -= PacketUpdated;
			_statePacket.Updated -= PacketUpdated;
		}

		/// <summary>
		/// Only Program flows out, and only the method packet is returned. The state packet's
		/// temperatures arrive solely through PacketUpdated.
		/// </summary>
		public IEnumerable<IPacket<byte>> TransferMode()
		{
			_mapper[_methodPacket].ToMember();
			return new IPacket<byte>[]{_methodPacket};
		}
	}
}
