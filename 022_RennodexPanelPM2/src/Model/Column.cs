/*
 * Represents a numbered column whose length and diameter live in a shared configuration packet,
 * while its name, manufacturer, description and type are kept in instrument settings under keys
 * built from its number. The constructor pairs Length and Diameter with the packet's first-column
 * fields when the number is 1, or with its Column2 fields otherwise. It also subscribes to the
 * packet's Updated event so that incoming packet values are mapped onto the properties.
 * TransferConfig maps in the other direction, and Dispose removes the handler. Setting Type also
 * raises ColumnTypeChanged.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2.Model;

internal class Column : NotifyPropertyChanged, INamedDevice<byte>, IConfigDevice
{
	private const string Id = "J";

	private readonly IInstrument _instrument;
	private int _number;
	private readonly ConfigPacket _configPacket;
	private readonly InstrumentSettings _settings;
	private double _columnLength;
	private double _diameter;
	private readonly PropertyMapper _mapper = new PropertyMapper();
	private readonly List<IPacket<byte>> _packets = new List<IPacket<byte>>();
	private const string NameProperty = "Name";
	private const string ManufacturerProperty = "Manufacturer";
	private const string DescriptionProperty = "Description";
	private const string TypeProperty = "Type";

	public Column(int number, IInstrument instrument, ConfigPacket configPacket,
		InstrumentSettings settings, Thermostat thermostat)
	{
		Thermostat = thermostat;
		_number = number;
		_instrument = instrument;
		_configPacket = configPacket;
		_settings = settings;
		_configPacket.Updated += PacketUpdated;
		// Any number other than 1, not just 2, selects the Column2 fields.
		if (number == 1)
		{
			_mapper[_configPacket].AddMap(d => Length = d, () => Length, d => _configPacket.ColumnLength = d,
				() => _configPacket.ColumnLength);
			_mapper[_configPacket].AddMap(d => Diameter = d, () => Diameter, d => _configPacket.ColumnDiameter = d,
				() => _configPacket.ColumnDiameter);
		}
		else
		{
			_mapper[_configPacket].AddMap(d => Length = d, () => Length, d => _configPacket.Column2Length = d,
				() => _configPacket.Column2Length);
			_mapper[_configPacket].AddMap(d => Diameter = d, () => Diameter, d => _configPacket.Column2Diameter = d,
				() => _configPacket.Column2Diameter);
		}

		FlatParams = new FlatParams<byte>(this, instrument);
	}

	public void Dispose()
	{
		_configPacket.Updated -= PacketUpdated;
	}

	public Thermostat Thermostat { get; set; }

	/// <summary>
	/// The sender is the mapper key, so the event must come from the registered packet instance;
	/// only _configPacket is registered here.
	/// </summary>
	private void PacketUpdated(object? sender, EventArgs e)
	{
		_mapper[sender!].ToOwner();
	}

	public IEnumerable<IPacket<byte>> Packets => _packets;

	public FlatParams<byte> FlatParams { get; }

	string INamedDevice<byte>.Id => Id;

	/// <summary>
	/// Number is part of every settings key. Changing it makes Name, Manufacturer, Description and
	/// Type read from different keys without raising change notifications for them.
	/// </summary>
	public int Number
	{
		get => _number;
		set => SetProperty(ref _number, value);
	}

	[AssignedParameter]
	public double Length
	{
		get => _columnLength;
		set => SetProperty(ref _columnLength, value);
	}

	[AssignedParameter]
	public double Diameter
	{
		get => _diameter;
		set => SetProperty(ref _diameter, value);
	}

	[AssignedParameter]
	public string? Name
	{
		// Reads and writes go straight to the settings store with no local copy, and the setter
		// raises PropertyChanged even when the value is the same.
		get => _settings.GetValue<string>(GetSettingName(NameProperty));
		set
		{
			_settings.SetValue(GetSettingName(NameProperty), value);
			RaisePropertyChanged(NameProperty);
		}
	}

	[AssignedParameter]
	public string? Manufacturer
	{
		get => _settings.GetValue<string>(GetSettingName(ManufacturerProperty));
		set
		{
			_settings.SetValue(GetSettingName(ManufacturerProperty), value);
			RaisePropertyChanged(ManufacturerProperty);
		}
	}

	[AssignedParameter]
	public string? Description
	{
		get => _settings.GetValue<string>(GetSettingName(DescriptionProperty));
		set
		{
			_settings.SetValue(GetSettingName(DescriptionProperty), value);
			RaisePropertyChanged(DescriptionProperty);
		}
	}

	[AssignedParameter]
	public int Type
	{
		// The value is stored as ColumnType but exposed as int; when nothing is stored under the
		// key, the default ColumnType.Packed is returned.
		get => (int)_settings.GetValue(GetSettingName(TypeProperty), ColumnType.Packed);
		set
		{
			_settings.SetValue(GetSettingName(TypeProperty), (ColumnType)value);
			RaisePropertyChanged(TypeProperty);
			// This fires after PropertyChanged on every set, including a set to the current value.
			RaiseColumnTypeChanged();
		}
	}

	/// <summary>
	/// Copies the current Length and Diameter into the packet fields chosen in the constructor;
	/// nothing is sent here.
	/// </summary>
	public void TransferConfig()
	{
		_mapper[_configPacket].ToMember();
	}

	public event Action<Column>? ColumnTypeChanged;

	/// <summary>
	/// For example, Number 2 with the Name property gives the key "J2Name".
	/// </summary>
	private string GetSettingName(string propertyName) => $"{Id}{Number}{propertyName}";

	protected virtual void RaiseColumnTypeChanged() => ColumnTypeChanged?.Invoke(this);
}
