/*
 * Holds the power monitor settings, which the server loads from and saves to a settings file.
 * Setters raise per-property change notifications, while the Changed event fires only when
 * RaiseChanged is called.
 */
using System;
using System.Xml.Serialization;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Common.PowerTools.Model
{
	/// <summary>
	/// Настройки монитора питания
	/// </summary>
	public class PowerSettings : NotifyPropertyChanged
	{
		/// <summary>
		/// Shutdown delay in minutes, since the server compares it with elapsed minutes; the
		/// percentage threshold defaults to 100.
		/// </summary>
		double _shutdownTimeOut = 2;
		byte _percentage = 100;

		bool _isEnabled;
		PowerDeviceType _deviceType;
		ConnectionParameters _connectionParameters = new ConnectionParameters { ConnectionType = ConnectionType.Com, ComPortName = "COM1" };

		private static string ShutdownTimeOutPropertyName = "ShutdownTimeOut";
		public double ShutdownTimeOut
		{
			get => _shutdownTimeOut;
			set => SetProperty(ref _shutdownTimeOut, value, ShutdownTimeOutPropertyName);
		}

		private const string PercentagePropertyName = "Percentage";

		/// <summary>
		/// Процент устройства, после которого отключиться
		/// </summary>
		public byte Percentage
		{
			get => _percentage;
			set => SetProperty(ref _percentage, value, PercentagePropertyName);
		}

		private const string IsEnabledPropertyName = "IsEnabled";
		/// <summary>
		/// Работать
		/// </summary>
		public bool IsEnabled
		{
			get => _isEnabled;
			set => SetProperty(ref _isEnabled, value, IsEnabledPropertyName);
		}

		private const string DeviceTypePropertyName = "DeviceType";
		/// <summary>
		/// Тип устройства
		/// </summary>
		public PowerDeviceType DeviceType
		{
			get => _deviceType;
			set => SetProperty(ref _deviceType, value, DeviceTypePropertyName);
		}

		private const string ConnectionParametersPropertyName = "ConnectionParameters";
		/// <summary>
		/// Параметры соединения
		/// </summary>
		public ConnectionParameters ConnectionParameters
		{
			get => _connectionParameters;
			// Unlike the other setters, this one assigns directly and raises the notification on
			// every assignment. Changing ComPortName on the held object does not pass through
			// here, so it raises nothing.
			set
			{
				_connectionParameters = value;
				RaisePropertyChanged(ConnectionParametersPropertyName);
			}
		}

		/// <summary>
		/// Имя файла UPS
		/// </summary>
		public string UpsFileName { get; set; } = "/dev/usb/hiddev0";


		/// <summary>
		/// Lets a caller fire Changed once after updating several properties; no setter calls it.
		/// </summary>
		public void RaiseChanged()
		{
			Changed?.Invoke(this);
		}

		public event Action<PowerSettings> Changed;
	}
}
