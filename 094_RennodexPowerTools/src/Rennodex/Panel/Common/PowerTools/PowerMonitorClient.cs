/*
 * Singleton client that talks to the power-monitor service over TCP on loopback port 50555.
 * Incoming bytes go through the FrameProcessor. Each complete frame is deserialized into one of
 * the three shared packet instances, and the matching handler turns it into UPS state, a shutdown
 * event or updated Settings. Assigning Settings works in the other direction: the values are
 * copied into the settings packet, serialized, framed and written.
 */
using System;
using System.IO;
using System.Net;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.PowerTools.Model;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Common.PowerTools
{
	public class PowerMonitorClient : NotifyPropertyChanged
	{
		private readonly ClientTcp _client;
		private readonly FrameProcessor _frameProcessor;
		private readonly PacketSerializer<byte> _packetSerializer;

		private readonly UpsPacket _upsPacket = new UpsPacket();
		private readonly CommandPacket _commandPacket = new CommandPacket();
		private readonly SettingsPacket _settingsPacket = new SettingsPacket();

		public const string UPSPropertyName = "UPS";
		private UPS _ups;

		public const string SettingsPropertyName = "Settings";
		private PowerSettings _settings = new PowerSettings();

		#region Ctor

		private PowerMonitorClient()
		{
			EventsLogger.Debug("PowerMonitorClient Ctor", "+");

			_client = new ClientTcp(client => { })
			{
				Port = 50555,
				Ip = IPAddress.Loopback
			};

			_client.DataReceived2 += DataReceived;
			_client.Connected += ClientConnected;
			_client.Disconnected += ClientDisconnected;

			_frameProcessor = new FrameProcessor();
			_frameProcessor.PacketReaded = PacketReaded;

			// The serializer is built before the port is opened: the service sends its settings
			// as soon as a client connects.
			_packetSerializer = new PacketSerializer<byte>(() => new PowerMonitorHeaderPacket(),
				_upsPacket, _commandPacket, _settingsPacket);

			_client.Open();
			EventsLogger.Debug("PowerMonitorClient Ctor", "-");
		}

		#endregion Ctor

		#region Private events

		private void ClientDisconnected(object sender, EventArgs e)
		{
			// On disconnect, a fresh default UPS replaces the last reported one and UPSChanged
			// fires.
			UPS = new UPS();
			UPSChanged?.Invoke(UPS);
		}

		private void ClientConnected(object sender, EventArgs e)
		{
			_frameProcessor.Reset();
		}

		private void PacketReaded(ArraySegment<byte> data)
		{
			using (var stream = new MemoryStream(data.Array, data.Offset, data.Count))
			{
				// The serializer returns one of the instances registered in the constructor, so
				// comparing references picks the handler. Any other result is ignored.
				var packet = _packetSerializer.Deserialize(stream);
				if (packet == _upsPacket)
				{
					ProcessUpsPacket(_upsPacket);
				}

				if (packet == _commandPacket)
				{
					ProcessCommandPacket(_commandPacket);
				}
				
				if (packet == _settingsPacket)
				{
					ProcessSettingsPacket(_settingsPacket);
				}
			}
		}

		private void ProcessSettingsPacket(SettingsPacket settingsPacket)
		{
			// Values are copied into the existing Settings object rather than assigned through the
			// Settings setter, so nothing is sent back to the service. Of the connection
			// parameters, only the port name is taken.
			Settings.Percentage = settingsPacket.Percentage;
			Settings.ShutdownTimeOut = settingsPacket.ShutdownTimeOut;
			Settings.IsEnabled = settingsPacket.IsEnabled;
			Settings.DeviceType = settingsPacket.DeviceType;
			// Once the Settings setter has run, the packet and Settings share one
			// ConnectionParameters object, so the received name is already there.
			Settings.ConnectionParameters.ComPortName = settingsPacket.ConnectionParameters.ComPortName;
			SettingsChanged?.Invoke(Settings);
		}

		private void ProcessCommandPacket(CommandPacket commandPacket)
		{
			// Code 100 is the only command acted on.
			if (commandPacket.Command == 100)
			{
				OnShutdown?.Invoke(this);
			}
		}

		private void ProcessUpsPacket(UpsPacket upsPacket)
		{
			UPS = new UPS
			{
				IsBatteryPresent = upsPacket.IsBatteryPresent,
				Percentage = upsPacket.Percentage,
				IsPowerOn = upsPacket.IsPowerOn
			};
			UPSChanged?.Invoke(UPS);
		}

		private void DataReceived(Client client, ArraySegment<byte> data)
		{
			_frameProcessor.Read(data);
		}

		#endregion Private methods

		#region Public properties

		/// <summary>
		/// Static initializer: the constructor, and with it the port opening, runs on first use of
		/// the class.
		/// </summary>
		public static PowerMonitorClient Instance { get; } = new PowerMonitorClient();
		
		/// <summary>
		/// Null until the first UPS packet arrives or the first disconnect happens.
		/// </summary>
		public UPS UPS
		{
			get { return _ups; }
			set { SetProperty(ref _ups, value, UPSPropertyName); }
		}

		public PowerSettings Settings
		{
			get { return _settings; }
			set
			{
				// After replacing the object, its values are pushed into the shared packet and
				// sent. ConnectionParameters is passed by reference, not copied.
				SetProperty(ref _settings, value, SettingsPropertyName);
				_settingsPacket.Percentage = value.Percentage;
				_settingsPacket.ShutdownTimeOut = value.ShutdownTimeOut;
				_settingsPacket.IsEnabled = value.IsEnabled;
				_settingsPacket.DeviceType = value.DeviceType;
				_settingsPacket.ConnectionParameters = value.ConnectionParameters;
				WritePacket(_settingsPacket);
			}
		}

		#endregion

		#region Public events

		public event Action<PowerMonitorClient> OnShutdown;
		public event Action<UPS> UPSChanged;
		public event Action<PowerSettings> SettingsChanged;

		#endregion Public events

		#region Public methods

		private void WritePacket(IPacket<byte> packet)
		{
			// While disconnected, the packet is dropped, not queued.
			if (!_client.IsConnected) return;

			try
			{
				var packetSerializer = _frameProcessor;
				if (packetSerializer == null) return;

				using (var stream = new MemoryStream())
				{
					_packetSerializer.Serialize(stream, packet);
					var packetBytes = new byte[stream.Length];
					stream.Position = 0;
					stream.Read(packetBytes, 0, packetBytes.Length);
					var framePacket = packetSerializer.CreatePacket(packetBytes);
					_client.Write(framePacket);
				}
			}
			catch (Exception ex)
			{
				// Failures are logged and swallowed, so callers of the Settings setter never see
				// them.
				EventsLogger.Error(this, ex, "{7D334B66-CB1E-4B00-87D6-994A0656FEE3}");
			}
		}
		
		#endregion Public methods
	}
}
