/*
 * Three packet types, with ids 1, 2 and 3, each describe their binary layout in one Serialize
 * method. They pass getter and setter pairs, so the same call sequence serves whichever direction
 * the wrapper implements. The order of wrapper calls is the wire layout, so reordering them
 * changes the format. Properties raise change notifications through SetProperty, and MaxLength is
 * derived by serializing the current instance.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.Common.PowerTools.Model
{
	/// <summary>
	/// Пакет содержит информацию об UPS
	/// </summary>
	public class UpsPacket : NotifyPropertyChanged, IPacket<byte>, IBinarySerializable
	{
		#region Properties

		/// <summary>
		/// Идентификатор пакета
		/// </summary>
		public byte Id { get; } = 1;
		public const string IsBatteryPresentPropertyName = "IsBatteryPresent";
		bool _isBatteryPresent;

		/// <summary>
		/// Флаг присутствия батареи
		/// </summary>
		public bool IsBatteryPresent
		{
			get => _isBatteryPresent;
			set => SetProperty(ref _isBatteryPresent, value, IsBatteryPresentPropertyName);
		}

		public const string IsPowerOnPropertyName = "IsPowerOn";
		bool _isPowerOn;

		/// <summary>
		/// Флаг наличия контакта со внешней сетью
		/// </summary>
		public bool IsPowerOn
		{
			get => _isPowerOn;
			set => SetProperty(ref _isPowerOn, value, IsPowerOnPropertyName);
		}

		public const string PercentagePropertyName = "Percentage";
		int _percentage;

		/// <summary>
		/// Процент заряда
		/// </summary>
		public int Percentage
		{
			get { return _percentage; }
			set => SetProperty(ref _percentage, value, PercentagePropertyName);
		}
		#endregion

		#region Methods
		/// <summary>
		/// Сериализация
		/// </summary>
		/// <param name="wrapper"></param>
		public void Serialize(Wrapper wrapper)
		{
			// Layout is battery flag, power flag, then charge percentage, one byte each.
			wrapper.AsByte<bool>(() => IsBatteryPresent, b => IsBatteryPresent = b);
			wrapper.AsByte<bool>(() => IsPowerOn, b => IsPowerOn = b);
			wrapper.AsByte<int>(() => Percentage, i => Percentage = i);
		}
		#endregion
		/// <summary>
		/// Recomputed on every read by serializing the current values into a memory stream through
		/// Length.
		/// </summary>
		public byte MaxLength => this.Length();
		public event EventHandler Updated;
	}

	public class CommandPacket : NotifyPropertyChanged, IPacket<byte>, IBinarySerializable
	{
		public byte Id { get; } = 2;

		/// <summary>
		/// The default buffer size equals the fixed 500-byte count requested in Serialize.
		/// </summary>
		byte[] _commandData = new byte[500];

		#region Properties
		public const string CommandPropertyName = "Command";
		byte _command;

		public byte Command
		{
			get => _command;
			set => SetProperty(ref _command, value, CommandPropertyName);
		}

		public const string CommandDataPropertyName = "CommandData";

		public byte[] CommandData
		{
			get => _commandData;
			set => SetProperty(ref _commandData, value, CommandDataPropertyName);
		}
		#endregion

		#region Methods

		public void Serialize(Wrapper wrapper)
		{
			wrapper.AsByte(() => Command, b => Command = b);
			// The data field is requested with a fixed count of 500, after the command byte.
			wrapper.AsBytes(500, () => CommandData, bytes => CommandData = bytes);
		}
		public byte MaxLength => this.Length();

		#endregion
		public event EventHandler Updated;
	}
	public class SettingsPacket : NotifyPropertyChanged, IPacket<byte>, IBinarySerializable
	{
		public byte Id { get; } = 3;

		public static string ShutdownTimeOutPropertyName = "ShutdownTimeOut";

		double _shutdownTimeOut = 2;

		#region Properties

		public double ShutdownTimeOut
		{
			get => _shutdownTimeOut;
			set => SetProperty(ref _shutdownTimeOut, value, ShutdownTimeOutPropertyName);
		}

		public const string PercentagePropertyName = "Percentage";
		byte _percentage = 100;

		public byte Percentage
		{
			get => _percentage;
			set => SetProperty(ref _percentage, value, PercentagePropertyName);
		}

		const string IsEnabledPropertyName = "IsEnabled";
		bool _isEnabled;

		public bool IsEnabled
		{
			get => _isEnabled;
			set => SetProperty(ref _isEnabled, value, IsEnabledPropertyName);
		}

		public const string DeviceTypePropertyName = "DeviceType";
		PowerDeviceType _deviceType;

		public PowerDeviceType DeviceType
		{
			get => _deviceType;
			set => SetProperty(ref _deviceType, value, DeviceTypePropertyName);
		}
		public const string ConnectionParametersPropertyName = "ConnectionParameters";
		ConnectionParameters _connectionParameters = new ConnectionParameters { ConnectionType = ConnectionType.Com, ComPortName = "COM1" };

		public ConnectionParameters ConnectionParameters
		{
			get => _connectionParameters;
			set => SetProperty(ref _connectionParameters, value, ConnectionParametersPropertyName);
		}

		#endregion

		public byte MaxLength => this.Length();
		#region Methods

		public void Serialize(Wrapper wrapper)
		{
			// Layout is enabled flag, percentage, timeout, device type, then COM port number.
			// Enabled travels as 1 or 0, and on read any nonzero byte means true.
			wrapper.AsByte(() => IsEnabled ? 1 : 0, b => IsEnabled = b > 0);
			wrapper.AsByte(() => Percentage, p => Percentage = p);
			// Unlike the other fields this goes through AsDouble, so its width is whatever the
			// wrapper uses for a double.
			wrapper.AsDouble(() => ShutdownTimeOut, t => ShutdownTimeOut = t);
			// The enum is sent as its numeric value cast to byte.
			wrapper.AsByte(() => (byte)DeviceType, t => DeviceType = (PowerDeviceType)t);
			// Writes the COM port number as one byte. On read only the name on the existing
			// ConnectionParameters object is replaced, so 7 becomes "COM7" and the connection type
			// is kept.
			wrapper.AsByte<int>(() =>
			{
				// Strips every "COM" from the port name and parses the rest: "COM7" sends 7, while
				// "COM" alone or "COM300", which exceeds a byte, fails and sends 1.
				if (!byte.TryParse(ConnectionParameters.ComPortName.Replace("COM", ""), NumberStyles.Any, CultureInfo.InvariantCulture, out byte result))
				{
					return 1;
				}
				return result;
			}, i => ConnectionParameters.ComPortName = "COM" + i);
		}
		#endregion
		public event EventHandler Updated;
	}
}
