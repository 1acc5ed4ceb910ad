/*
 * Holds the power-monitor settings, with a change notification for each property. SettingsPacket
 * carries the same fields to the service, and PowerMonitorClient copies values between the two.
 * Changed is a separate event that fires only when RaiseChanged is called, never from the setters.
 */
using System;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.PowerTools.Model
{
	public class PowerSettings : NotifyPropertyChanged
	{
		private static string ShutdownTimeOutPropertyName = "ShutdownTimeOut";
		/// <summary>
		/// Defaults: a timeout of 2, 100 percent, disabled, Standard device type (the same value as
		/// Hid), and COM1 over a COM port.
		/// </summary>
		private double _shutdownTimeOut = 2;
		private const string PercentagePropertyName = "Percentage";
		private byte _percentage = 100;
		private bool _isEnabled;
		private const string IsEnabledPropertyName = "IsEnabled";
		private const string DeviceTypePropertyName = "DeviceType";
		private PowerDeviceType _deviceType;
		private const string ConnectionParametersPropertyName = "ConnectionParameters";
		private ConnectionParameters _connectionParameters =
			new ConnectionParameters { ConnectionType = ConnectionType.ComPort, ComPortName = "COM1" };

		/// <summary>
		/// A plain auto-property, so changing it raises no notification.
		/// </summary>
		public string UpsFileName { get; set; } = "/dev/usb/hiddev0";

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
			// Unlike the other setters, this one raises PropertyChanged on every assignment, even
			// of the same object. Changes made inside the object raise nothing here.
			set
			{
				_connectionParameters = value;
				RaisePropertyChanged(ConnectionParametersPropertyName);
			}
		}

		public void RaiseChanged()
		{
			Changed?.Invoke(this);
		}
		
		public event Action<PowerSettings> Changed;
	}
}
