/*
 * Runs a server on the loopback address that shares UPS state and power settings with connected
 * clients. Each client gets a frame processor on connect and is sent the current settings.
 * Incoming data passes through that processor into PacketReaded, which fills the shared packet
 * instances; a settings packet is then applied, saved and echoed back. After Open, a background
 * loop sends UPS state about once a second and, once the low-battery condition outlasts the
 * timeout, sends command 100.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.PowerTools.Model;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Common.PowerTools
{
    public class PowerMonitorServer
    {
		public const int Port = 50555;

		readonly IUPSDataPresenter _upsDataPresenter;
		readonly Server _server = new Server();
		/// <summary>
		/// One frame processor per client stream, added on connect and removed on disconnect.
		/// </summary>
		readonly ConcurrentDictionary<ClientStream, FrameProcessor> _frameProcessors = new ConcurrentDictionary<ClientStream, FrameProcessor>();
		/// <summary>
		/// Deserialization fills these same instances, which is why PacketReaded compares by
		/// reference.
		/// </summary>
		readonly IPacket<byte>[] _packets;
		readonly PacketSerializer<byte> _packetSerializer;

		/// <summary>
		/// Not readonly because LoadSettings may replace it with the loaded copy.
		/// </summary>
		PowerSettings _settings = new PowerSettings();
		readonly UpsPacket _upsPacket = new UpsPacket();
		readonly CommandPacket _commandPacket = new CommandPacket();
		readonly SettingsPacket _settingsPacket = new SettingsPacket();
		bool _isActual;
		readonly Stopwatch _stopWatch = new Stopwatch();

		static readonly string SettingsFileName = Path.Combine(PathHelper.GetAppFolder(), "PowerMonitorSettings.xml");

		public PowerMonitorServer(Func<PowerSettings, IUPSDataPresenter> upsDataPresenterGetter)
        {
            _server.Ip = IPAddress.Loopback;
            _server.Port = Port;
            _server.DataReceived += ServerDataReceived;
            _server.OnClientConnected += ClientConnected;
            _server.OnClientDisconnected += ClientDisconnected;

            _packets = new IPacket<byte>[] { _upsPacket, _commandPacket, _settingsPacket };
            _packetSerializer = new PacketSerializer<byte>(() => new PowerMonitorHeaderPacket(), _packets);

            // Settings load before the presenter getter runs, so the presenter receives the stored
            // settings instead of defaults.
            LoadSettings();

            _upsDataPresenter = upsDataPresenterGetter(_settings);
        }
		void LoadSettings()
		{
			if (File.Exists(SettingsFileName))
			{
				try
				{
					Serializer.DeserializeFromFile<PowerSettings>(SettingsFileName);
					// If reading fails, the error is logged and the default settings stay in
					// place.
					_settings = Serializer.DeserializeFromFile<PowerSettings>(SettingsFileName);
				}
				catch (Exception exc)
				{
					EventsLogger.Error(this, exc, "{58EEB4B0-6ABF-41DC-B1B2-1569FF9DBCBD}");
				}
			}
		}

		void SaveSettings()
		{
			try
			{
				var folder = Path.GetDirectoryName(SettingsFileName);
				if (!Directory.Exists(folder))
				{
					Directory.CreateDirectory(folder);
				}

				Serializer.SerializeToFile(_settings, SettingsFileName);
			}
			catch (Exception exc)
			{
				EventsLogger.Error(this, exc, "{6C77365E-9649-448E-A416-00050CB2905A}");
			}
		}

		void ClientDisconnected(object sender, ClientStream clientstream)
        {
            // After removal, data still arriving from this stream is ignored by
            // ServerDataReceived.
            _frameProcessors.TryRemove(clientstream, out var frameProcessor);
        }
        void ClientConnected(object sender, ClientStream clientstream)
        {
            _frameProcessors[clientstream] = new FrameProcessor { PacketReaded = PacketReaded };

            // Only the port name is copied into the packet's existing ConnectionParameters; then
            // the settings are sent, so the new client starts from the stored values.
            _settingsPacket.Percentage = _settings.Percentage;
            _settingsPacket.IsEnabled = _settings.IsEnabled;
            _settingsPacket.ShutdownTimeOut = _settings.ShutdownTimeOut;
            _settingsPacket.DeviceType = _settings.DeviceType;
            _settingsPacket.ConnectionParameters.ComPortName = _settings.ConnectionParameters.ComPortName;
            WritePacket(_settingsPacket);
        }
		void WritePacket(IPacket<byte> packet)
		{
			// Frames with whichever processor the dictionary yields first; with no client
			// connected the packet is dropped.
			var frameProcessor = _frameProcessors.Values.FirstOrDefault();
			if (frameProcessor == null)
			{
				return;
			}
			using (var mem = new MemoryStream())
			{
				_packetSerializer.Serialize(mem, packet);

				var bytes = new byte[mem.Length];
				// Serialize leaves the position at the end, so it is rewound before the bytes are
				// copied out.
				mem.Position = 0;
				mem.Read(bytes, 0, bytes.Length);

				var framePacket = frameProcessor.CreatePacket(bytes);
				_server.Write(framePacket);
			}
		}

		void PacketReaded(ArraySegment<byte> data)
        {
            try
            {
                using (var mem = new MemoryStream(data.Array, data.Offset, data.Count))
                {
                    var commandPacket = _packetSerializer.Deserialize(mem);
                    // A reference match tells which shared packet the data filled; the UPS packet
                    // matches neither branch.
                    if (ReferenceEquals(commandPacket, _commandPacket))
                    {
                        ProcessCommandPacket(_commandPacket);
                    }

                    if (ReferenceEquals(commandPacket, _settingsPacket))
                    {
                        ProcessSettingsPacket(_settingsPacket);
                    }
                }
            }
            catch (Exception exc)
            {
                EventsLogger.Error(this, exc, "{8EDB721D-27F9-4452-A8F7-555073075FED}");
            }
        }
        void ProcessSettingsPacket(SettingsPacket settingsPacket)
        {
            _settings.IsEnabled = settingsPacket.IsEnabled;
            _settings.Percentage = settingsPacket.Percentage;
            _settings.ShutdownTimeOut = settingsPacket.ShutdownTimeOut;
            _settings.DeviceType = settingsPacket.DeviceType;
            _settings.ConnectionParameters.ComPortName = settingsPacket.ConnectionParameters.ComPortName;
            // Changed fires once after all fields are copied; then the file is saved and the
            // packet is echoed back, so the client sees the applied values.
            _settings.RaiseChanged();
            SaveSettings();
            WritePacket(settingsPacket);
        }
        void ProcessCommandPacket(CommandPacket commandPacket)
		{
			var commandBytes = commandPacket.Command;
        }
        void ServerDataReceived(ArraySegment<byte> data, ClientStream clientStream)
        {
            if (_frameProcessors.TryGetValue(clientStream, out var frameProcessor))
            {
                frameProcessor.Read(data);
            }
        }

        public void Open()
        {
            _server.Open();
			// The flag is set before StartWork so the loop does not exit on its first check.
			_isActual = true;
			StartWork();
		}
		void StartWork()
		{
			PanelThreadHelper.QueueUserWorkItem(() =>
			{
				while (_isActual)
				{
					// Sleeping first means the first UPS packet goes out about a second after
					// Open; with no clients the shutdown timer is left untouched.
					Thread.Sleep(1000);

					try
					{
						if (_server.Clients.Count == 0)
						{
							continue;
						}

						_upsPacket.IsBatteryPresent = _upsDataPresenter.UPS.IsBatteryPresent;
						_upsPacket.IsPowerOn = _upsDataPresenter.UPS.IsPowerOn;
						_upsPacket.Percentage = _upsDataPresenter.UPS.Percentage;
						WritePacket(_upsPacket);

						// Example with threshold 40 and timeout 2: on battery at 30 percent the
						// first tick starts the timer, and every tick after more than 2 minutes
						// sends command 100 until power returns, charge rises above 40 or
						// monitoring is disabled.
						if (_settings.IsEnabled
							&& !_upsDataPresenter.UPS.IsPowerOn
							&& _upsDataPresenter.UPS.Percentage <= _settings.Percentage)
						{
							if (!_stopWatch.IsRunning)
							{
								_stopWatch.Reset();
								_stopWatch.Start();
							}
							else if (_stopWatch.Elapsed.TotalMinutes > _settings.ShutdownTimeOut)
							{
								var commandPacket = new CommandPacket { Command = 100 };
								WritePacket(commandPacket);
							}
						}
						else
						{
							// Any tick where the condition fails restarts the countdown from zero.
							_stopWatch.Stop();
							_stopWatch.Reset();
						}
					}
					catch (Exception exc)
					{
						EventsLogger.Error(this, exc, "{645A7543-BC1E-4ADA-80F3-3A9A4F1A5D6C}");
					}
				}
			});
		}

		public void Close()
		{
			_server.Close();
			// The loop sees the cleared flag only after its current sleep, so one more iteration
			// may run.
			_isActual = false;
		}
	}
}
