/*
 * Represents one DAG device on a single channel, with assigned settings (start, injection count,
 * temperature, sampling and analysis times) and measured readings (temperature and injection
 * count). Assigned values other than Start map to a DagPacket and measured ones to a
 * DagStatePacket, both created for the channel. Start lives in the shared configuration packet's
 * Starts array at that channel. Updated events from all three packets map packet values onto the
 * properties. TransferMode and TransferConfig map the other way, for the DagPacket and the
 * configuration packet respectively. Id is always DAG and Number is always 1.
 */
using System.Collections.Generic;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2.Model;

internal class Dag : NotifyPropertyChanged, INamedDevice<byte>, IModeDevice<byte>, IConfigDevice
{
	private readonly ConfigPacket _configPacket;
	private readonly DagPacket _dagPacket;
	private readonly DagStatePacket _dagStatePacket;
	private readonly FlatParams<byte> _flatParams;
	private const string Id = "DAG";
	/// <summary>
	/// Nothing in this class changes this value, so Number is 1 for every instance.
	/// </summary>
	private int _number = 1;
	private int _start;
	private byte _channel;
	private int _injectionsCount;
	private double _measuredTemperature;
	private double _assignedTemperature;
	private double _samplingTime;
	private double _analysisTime;
	private ushort _injectionsCountMeasured;
	private readonly PropertyMapper _mapper = new PropertyMapper();

	public Dag(Instrument instrument, byte channel, ConfigPacket configPacket)
	{
		_channel = channel;
		_configPacket = configPacket;
		_configPacket = configPacket;
		_configPacket.Updated += PacketUpdated;
		_dagPacket = new DagPacket { Channel = channel };
		_dagPacket.Updated += PacketUpdated;
		_dagStatePacket = new DagStatePacket { Channel = channel };
		_dagStatePacket.Updated += PacketUpdated;
		// The property is an int but the packet holds Start values, so the mapping casts both
		// ways.
		_mapper[_configPacket].AddMap(d => Start = (int)d, () => (Start)Start,
			d => _configPacket.Starts[channel] = d,
			() => _configPacket.Starts[channel]);
		// The channel is written into the packet at construction and also mapped, so an update on
		// the packet can change the Channel property.
		_mapper[_dagPacket].AddMap(d => Channel = d, () => Channel, d => _dagPacket.Channel = d, () => _dagPacket.Channel);
		// InjectionsCount is cast to ushort when written to the packet, and nothing here guards
		// values outside 0 to 65535.
		_mapper[_dagPacket].AddMap(d => InjectionsCount = d, () => InjectionsCount,
			d => _dagPacket.InjectionsNumber = (ushort)d, () => _dagPacket.InjectionsNumber);
		_mapper[_dagPacket].AddMap(d => AssignedTemperature = d, () => AssignedTemperature,
			d => _dagPacket.Temperature = d, () => _dagPacket.Temperature);
		_mapper[_dagPacket].AddMap(d => SamplingTime = d, () => SamplingTime, d => _dagPacket.SamplingTime = d,
			() => _dagPacket.SamplingTime);
		_mapper[_dagPacket].AddMap(d => AnalysisTime = d, () => AnalysisTime, d => _dagPacket.AnalysisTime = d,
			() => _dagPacket.AnalysisTime);
		// These mappings carry write lambdas, but this class only maps the state packet toward the
		// properties, on Updated.
		_mapper[_dagStatePacket].AddMap(d => MeasuredTemperature = d, () => MeasuredTemperature,
			d => _dagStatePacket.Temperature = d, () => _dagStatePacket.Temperature);
		_mapper[_dagStatePacket].AddMap(d => InjectionsCountMeasured = d, () => InjectionsCountMeasured,
			d => _dagStatePacket.InjectionsNumber = d, () => _dagStatePacket.InjectionsNumber);
		_flatParams = new FlatParams<byte>(this, instrument);
	}

	[AssignedParameter]
	public int Start
	{
		get => _start;
		set => SetProperty(ref _start, value);
	}

	[MeasuredParameter]
	public byte Channel
	{
		get => _channel;
		set => SetProperty(ref _channel, value);
	}

	[AssignedParameter]
	public int InjectionsCount
	{
		get => _injectionsCount;
		set => SetProperty(ref _injectionsCount, value);
	}

	/// <summary>
	/// The alias exposes this reading as Temperature, separate from the assigned IsoTherm value.
	/// </summary>
	[MeasuredParameter(Alias = "Temperature")]
	public double MeasuredTemperature
	{
		get => _measuredTemperature;
		set => SetProperty(ref _measuredTemperature, value);
	}

	[AssignedParameter(Alias = "IsoTherm")]
	public double AssignedTemperature
	{
		get => _assignedTemperature;
		set => SetProperty(ref _assignedTemperature, value);
	}

	[AssignedParameter]
	public double SamplingTime
	{
		get => _samplingTime;
		set => SetProperty(ref _samplingTime, value);
	}

	[AssignedParameter]
	public double AnalysisTime
	{
		get => _analysisTime;
		set => SetProperty(ref _analysisTime, value);
	}

	/// <summary>
	/// Shares the name InjectionsCount with the assigned property above but is marked
	/// MeasuredParameter instead.
	/// </summary>
	[MeasuredParameter(Alias = "InjectionsCount")]
	public ushort InjectionsCountMeasured
	{
		get => _injectionsCountMeasured;
		set => SetProperty(ref _injectionsCountMeasured, value);
	}

	/// <summary>
	/// The sender picks which packet's mappings run, so one handler serves all three subscribed
	/// packets.
	/// </summary>
	private void PacketUpdated(object? sender, System.EventArgs e)
	{
		_mapper[sender!].ToOwner();
	}

	public void Dispose()
	{
		_configPacket.Updated -= PacketUpdated;
		_dagPacket.Updated -= PacketUpdated;
		_dagStatePacket.Updated -= PacketUpdated;
	}

	/// <summary>
	/// The shared configuration packet is not listed; only the two packets this device created are.
	/// </summary>
	public IEnumerable<IPacket<byte>> Packets
	{
		get
		{
			yield return _dagPacket;
			yield return _dagStatePacket;
		}
	}

	public FlatParams<byte> FlatParams => _flatParams;

	string INamedDevice<byte>.Id => Id;

	public int Number => _number;

	/// <summary>
	/// Because this is an iterator, the ToMember step runs only when the result is enumerated. A
	/// caller that ignores the returned sequence leaves the DagPacket unchanged.
	/// </summary>
	public IEnumerable<IPacket<byte>> TransferMode()
	{
		_mapper[_dagPacket].ToMember();
		yield return _dagPacket;
	}

	/// <summary>
	/// Writes only Start into Starts at this device's channel; DagPacket fields are written by
	/// TransferMode.
	/// </summary>
	public void TransferConfig()
	{
		_mapper[_configPacket].ToMember();
	}
}
