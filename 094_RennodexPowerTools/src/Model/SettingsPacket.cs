/*
 * Packet with id 3 that carries the power settings between PowerMonitorClient and the service.
 * Serialize lays the fields out in this order: the enabled flag as one byte, the percentage byte,
 * the timeout double, the device type byte, the port-name length as Int32, and then the port name
 * of that length.
 */
using System;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.PowerTools.Model
{
	public class SettingsPacket : NotifyPropertyChanged, IPacket<byte>
	{
		public byte Id { get; } = 3;

		public static string ShutdownTimeOutPropertyName = "ShutdownTimeOut";
		private double _shutdownTimeOut = 2;
		public const string PercentagePropertyName = "Percentage";
		private byte _percentage = 100;
		private const string IsEnabledPropertyName = "IsEnabled";
		private bool _isEnabled;
		public const string DeviceTypePropertyName = "DeviceType";
		private PowerDeviceType _deviceType;
		public const string ConnectionParametersPropertyName = "ConnectionParameters";
		private ConnectionParameters _connectionParameters =
			new ConnectionParameters { ConnectionType = ConnectionType.ComPort, ComPortName = "COM1" };

		public void Serialize(Wrapper wrapper)
		{
			// Written as 1 or 0; on reading, any nonzero byte counts as enabled.
			wrapper.AsByte(() => IsEnabled ? 1 : 0, b => IsEnabled = b > 0);
			wrapper.AsByte(() => Percentage, b => Percentage = b);
			wrapper.AsDouble(() => ShutdownTimeOut, d => ShutdownTimeOut = d);
			// Hid equals Standard, so both go out as the same byte. A received byte outside the
			// enum still casts without error.
			wrapper.AsByte(() => (byte)DeviceType, b => DeviceType = (PowerDeviceType)b);
			// A null port name is sent as length 0 with an empty string. portNameLength is passed
			// to AsString by value after AsInt32 has run, so AsString uses whatever count AsInt32
			// left in the local.
			int portNameLength = ConnectionParameters.ComPortName?.Length ?? 0;
			wrapper.AsInt32(() => portNameLength, i => portNameLength = i);
			// On reading, the name is stored into the existing ConnectionParameters object rather
			// than into a new one.
			wrapper.AsString(portNameLength,
				() => ConnectionParameters.ComPortName ?? "",
				s => ConnectionParameters.ComPortName = s);
			
		}

		public byte MaxLength => this.Length();
		
		public event EventHandler Updated;

		public double ShutdownTimeOut
		{
			get => _shutdownTimeOut;
			set => SetProperty(ref _shutdownTimeOut, value, ShutdownTimeOutPropertyName);
		}

		public byte Percentage
		{
			get => _percentage;
			set => SetProperty(ref _percentage, value, PercentagePropertyName);
		}

		public bool IsEnabled
		{
			get => _isEnabled;
			set => SetProperty(ref _isEnabled, value, IsEnabledPropertyName);
		}

		public PowerDeviceType DeviceType
		{
			get => _deviceType;
			set => SetProperty(ref _deviceType, value, DeviceTypePropertyName);
		}

		public ConnectionParameters ConnectionParameters
		{
			get => _connectionParameters;
			set => SetProperty(ref _connectionParameters, value, ConnectionParametersPropertyName);
		}
	}
}
