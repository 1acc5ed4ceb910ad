/*
 * Models a stream sampling valve bound to one channel of shared config, method and state packets.
 * A property mapper pairs Start with the config packet's Starts entry at the channel index. It
 * also pairs Delay, AnalysisTime and InjectionsCount with the method packet, and the
 * executed-injection count and flags with the state packet. Updated events copy packet values into
 * the properties, and the config packet's StartChannelUpdated event also refreshes Start. Values
 * flow back out in two places: a changed Start is written straight into the config packet, and
 * TransferMode writes the method fields and returns the method packet.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2.Model
{
	class StreamSamplingValve : NotifyPropertyChanged, INamedDevice<byte>, IModeDevice<byte>
	{
		private readonly StreamTapsMethodPacket _methodPacket;
		private readonly StreamTapsStatePacket _statePacket;
		private readonly ConfigPacket _configPacket;

		private readonly PropertyMapper _mapper = new();
		private const string Id = "StreamSamplingValve";
		private int _executedInjectionsCount;
		private StreamTapsFlags _flags;
		private double _delay;
		private double _analysisTime;
		private int _injectionsCount;
		private int _start;

		public StreamSamplingValve(IInstrument instrument, int number, int channel,
			StreamTapsMethodPacket methodPacket,
			StreamTapsStatePacket statePacket,
			ConfigPacket configPacket)
		{
			_configPacket = configPacket;
			_configPacket.Updated += PacketUpdated;
			_configPacket.StartChannelUpdated += StartChannelUpdated;

			// The property holds an int while its getter is cast to Start, so values are converted
			// in both directions. The channel argument is kept only inside these lambdas, as the
			// index into Starts.
			_mapper[_configPacket].AddMap(d => Start = (int)d, () => (Start)Start,
				d => _configPacket.Starts[channel] = d,
				() => _configPacket.Starts[channel]);

			_methodPacket = methodPacket;
			_methodPacket.Updated += PacketUpdated;
			var objectMap = _mapper[_methodPacket];
			objectMap
				.AddMap(d => Delay = d, () => Delay, d => _methodPacket.DelayTime = d, () => _methodPacket.DelayTime)
				.AddMap(d => AnalysisTime = d, () => AnalysisTime, d => _methodPacket.AnalysisTime = d,
					() => _methodPacket.AnalysisTime)
				.AddMap(d => InjectionsCount = d, () => InjectionsCount, d => _methodPacket.InjectionsCount = d,
					() => _methodPacket.InjectionsCount);

			_statePacket = statePacket;
			var objectMap2 = _mapper[_statePacket];
			objectMap2.AddMap(d => ExecutedInjectionsCount = d, () => ExecutedInjectionsCount,
					d => _statePacket.ExecutedInjectionsCount = d, () => _statePacket.ExecutedInjectionsCount)
				.AddMap(d => Flags = d, () => Flags, d => _statePacket.Flags = d, () => _statePacket.Flags);

			_statePacket.Updated += PacketUpdated;
			Number = number;
			FlatParams = new FlatParams<byte>(this, instrument);
		}

		/// <summary>
		/// This does the same refresh as an Updated event on the config packet, but it is raised
		/// through a separate event.
		/// </summary>
		private void StartChannelUpdated(object? sender, EventArgs e)
		{
			_mapper[_configPacket].ToOwner();
		}
		
		[MeasuredParameter]
		public int ExecutedInjectionsCount
		{
			get => _executedInjectionsCount;
			set => SetProperty(ref _executedInjectionsCount, value);
		}
		
		[MeasuredParameter]
		public StreamTapsFlags Flags
		{
			get => _flags;
			set => SetProperty(ref _flags, value);
		}
		
		#region ControlledParameters

		[AssignedParameter]
		public double Delay
		{
			get => _delay;
			set => SetProperty(ref _delay, value);
		}

		[AssignedParameter]
		public double AnalysisTime
		{
			get => _analysisTime;
			set => SetProperty(ref _analysisTime, value);
		}

		[AssignedParameter]
		public int InjectionsCount
		{
			get => _injectionsCount;
			set => SetProperty(ref _injectionsCount, value);
		}

		[AssignedParameter]
		public int Start
		{
			get => _start;
			set
			{
				// When SetProperty reports no change, the config packet is left untouched. A new
				// value, whether set directly or arriving through ToOwner, is written back to
				// Starts[channel] and followed by KickUpdated.
				if (!SetProperty(ref _start, value)) return;
				_mapper[_configPacket].ToMember();
				_configPacket.KickUpdated();
			}
		}

		#endregion

		/// <summary>
		/// The sender selects the map, so each of the three packets refreshes only its own
		/// properties.
		/// </summary>
		private void PacketUpdated(object? sender, EventArgs e)
		{
			_mapper[sender].ToOwner();
		}

		
		/// <summary>
		/// Packets is empty. The method packet is handed out only through TransferMode.
		/// </summary>
		public IEnumerable<IPacket<byte>> Packets => Array.Empty<IPacket<byte>>();

		public FlatParams<byte> FlatParams { get; private set; }

		string INamedDevice<byte>.Id => Id;
		
		public int Number { get; private set; }
		/// <summary>
		/// Only the method fields flow out here. State and config values are not returned, and
		/// Start is written back through its own setter.
		/// </summary>
		public IEnumerable<IPacket<byte>> TransferMode()
		{
			_mapper[_methodPacket].ToMember();
			return new IPacket<byte>[]{_methodPacket};
		}

		public void Dispose()
		{
			// Removes all four handlers that the constructor added, including the config packet's
			// StartChannelUpdated.
			_methodPacket.Updated -= PacketUpdated;
			_statePacket.Updated -= PacketUpdated;
			_configPacket.Updated -= PacketUpdated;
			_configPacket.StartChannelUpdated -= StartChannelUpdated;
		}
	}
}
