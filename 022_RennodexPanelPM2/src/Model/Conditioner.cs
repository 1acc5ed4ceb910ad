/*
 * Represents a conditioner tied to one channel. Its Start value lives in the shared configuration
 * packet's Starts array at that channel, its Data lives in a DataPacket it creates for that
 * channel, and its Stage is derived from a flag in the shared state packet. Updated events from
 * each packet, plus the configuration packet's StartChannelUpdated event, map packet values onto
 * the properties. Setting Start pushes the new value back into the configuration packet. Only the
 * data packet is exposed through Packets.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2.Model;

internal class Conditioner : NotifyPropertyChanged, IDevice<byte>
{
	private readonly ConfigPacket _configPacket;
	private readonly StatePacket _statePacket;
	private readonly DataPacket _dataPacket;

	public const string StartPropertyName = "Start";

	private int _start;

	public static string DataPropertyName = "Data";
	private byte[] _data;

	public const string StagePropertyName = "Stage";

	public static string StageWarningPropertyName = "StageWarning";
	private int _stage;
	private bool _stageWarning;
	private readonly PropertyMapper _mapper = new PropertyMapper();

	public Conditioner(IInstrument instrument, int number, int channel, ConfigPacket configPacket,
		StatePacket statePacket)
	{
		_configPacket = configPacket;
		_statePacket = statePacket;
		_configPacket.Updated += PacketUpdated;
		_configPacket.StartChannelUpdated += StartChannelUpdated;
		// The channel is narrowed to byte here, while the Starts index below uses the full int.
		_dataPacket = new DataPacket { Channel = (byte)channel };
		_dataPacket.Updated += PacketUpdated;
		_statePacket.Updated += PacketUpdated;
		// The property is an int but the packet holds Start values, so the mapping casts in both
		// directions.
		_mapper[_configPacket].AddMap(d => Start = (int)d, () => (Start)Start,
			d => _configPacket.Starts[channel] = d,
			() => _configPacket.Starts[channel]);
		_mapper[_dataPacket].AddMap(d => Data = d, () => Data, d => _dataPacket.Data = d, () => _dataPacket.Data);
		// Stage never flows toward the packet because the write lambda does nothing. Reading gives
		// 1 when Periphery2 has ConditionerNotReady set and 0 otherwise.
		_mapper[_statePacket].AddMap(b => Stage = b, () => Stage, b => { },
			() => _statePacket.Periphery2.HasFlag(Periphery2.ConditionerNotReady) ? 1 : 0);

		Number = number;
		FlatParams = new FlatParams<byte>(this, instrument);
	}

	private void StartChannelUpdated(object? sender, EventArgs e)
	{
		_mapper[_configPacket].ToOwner();
	}

	private void PacketUpdated(object? sender, EventArgs e)
	{
		// The sender picks which packet's mappings run, so one handler serves all three subscribed
		// packets.
		_mapper[sender!].ToOwner();
	}

	public void Dispose()
	{
		_configPacket.Updated -= PacketUpdated;
		_configPacket.StartChannelUpdated -= StartChannelUpdated;
		_statePacket.Updated -= PacketUpdated;
		_dataPacket.Updated -= PacketUpdated;
	}

	public IEnumerable<IPacket<byte>> Packets
	{
		get
		{
			yield return _dataPacket;
		}
	}

	public FlatParams<byte> FlatParams { get; }

	public string Id => nameof(Conditioner);

	public int Number { get; }

	[AssignedParameter(Alias = StartPropertyName)]
	public int Start
	{
		get => _start;
		set
		{
			// An unchanged value returns before the packet is touched, so a value echoed back from
			// the packet equal to the current one is not pushed again.
			if (!SetProperty(ref _start, value))
				return;

			_mapper[_configPacket].ToMember();
			_configPacket.KickUpdated();
		}
	}

	public byte[] Data
	{
		get => _data;
		set => SetProperty(ref _data, value);
	}

	[MeasuredParameter]
	public int Stage
	{
		get => _stage;
		set
		{
			SetProperty(ref _stage, value);
			// Recomputed on every set, so Stage 1 gives true and Stage 0 gives false.
			StageWarning = value > 0;
		}
	}

	[WarningParameter(Alias = StagePropertyName)]
	public bool StageWarning
	{
		get => _stageWarning;
		set => SetProperty(ref _stageWarning, value);
	}
}
