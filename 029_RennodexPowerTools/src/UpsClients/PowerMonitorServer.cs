/*
 * Runs a server on the loopback address that exchanges framed packets with local clients and
 * watches the UPS for a prolonged outage. Each connected stream gets its own frame processor.
 * Incoming frames are deserialized, and only settings packets are acted on: they are validated,
 * saved and written back. A background loop runs once a second while clients are connected. Each
 * pass writes the current UPS state and times how long the device has run on a low battery,
 * sending a single shutdown command once the configured number of minutes passes. The _sync lock
 * serializes the settings handling and the loop, because both touch _settings and the reused
 * packet objects.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.PowerTools.Model;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using PathHelper = Rennodex.Panel.Common.Helpers.PathHelper;
using PanelFrameProcessor = Rennodex.Panel.Common.Helpers.FrameProcessor;

namespace Rennodex.PowerTools.UpsClients
{
	/// <summary>
	/// Сервер управления ИБП, ответственность: 
	/// * периодическая передача состояния ИБП всем клиентам
	/// * при наступлении события (например давно отсутствует питание) отправляет команду выключения
	/// </summary>
	public class PowerMonitorServer
	{
		/// <summary>
		/// The settings are read once in the constructor and rewritten after every settings packet
		/// that is received.
		/// </summary>
		private readonly static string SettingsFileName = System.IO.Path.Combine(PathHelper.GetAppFolder(), $"PowerMonitorSettings.xml");

		/// <summary>
		/// Порт
		/// </summary>
		public const int Port = 50555;

		private readonly Server _server = new Server();
		/// <summary>
		/// Each client stream has its own processor so partial frames from different clients never
		/// mix. An entry is added on connect and removed on disconnect.
		/// </summary>
		private readonly ConcurrentDictionary<ClientStream, PanelFrameProcessor> _frameProcessors = new ConcurrentDictionary<ClientStream, PanelFrameProcessor>();
		/// <summary>
		/// This processor is used only to wrap outgoing payloads through CreatePacket.
		/// </summary>
		private readonly PanelFrameProcessor _sendFrameProcessor = new PanelFrameProcessor();
		private readonly IUPSDataPresenter _upsDataPresenter;
		/// <summary>
		/// PacketReaded recognises a settings packet by comparing the deserializer's result with
		/// the same _settingsPacket instance listed here.
		/// </summary>
		private readonly IPacket<byte>[] _packets;
		private readonly PacketSerializer<byte> _packetSerializer; 
		/// <summary>
		/// Guards _settings, the shared packet objects, _shutdownSent and _stopWatch between
		/// network callbacks and the worker loop.
		/// </summary>
		private readonly object _sync = new object();
		private PowerSettings _settings = new PowerSettings();
		private readonly UpsPacket _upsPacket = new UpsPacket();
		private readonly CommandPacket _commandPacket = new CommandPacket();
		private readonly SettingsPacket _settingsPacket = new SettingsPacket();
		private readonly Stopwatch _stopWatch = new Stopwatch();
		/// <summary>
		/// The worker loop checks this flag on each pass, so clearing it in Close ends the loop
		/// after its current sleep.
		/// </summary>
		private volatile bool _isActual;
		/// <summary>
		/// Limits the loop to one shutdown command per low-battery episode. It is cleared when the
		/// condition ends or a client connects.
		/// </summary>
		private bool _shutdownSent;

		/// <summary>
		/// Команда выключения приборов
		/// </summary>
		public const byte ShutdownCommand = 100;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="upsDataPresenterGetter">Фабрика презентера отображения состояния ИБП</param>
		public PowerMonitorServer(Func<PowerSettings, IUPSDataPresenter> upsDataPresenterGetter)
		{
			_server.Ip = IPAddress.Loopback;
			_server.Port = Port;
			_server.DataReceived += ServerDataReceived;
			_server.OnClientConnected += ClientConnected;
			_server.OnClientDisconnected += ClientDisconnected;
		
			_packets = new IPacket<byte>[]
			{
				_upsPacket,
				_commandPacket,
				_settingsPacket,
			};

			_packetSerializer = new PacketSerializer<byte>(() => new PowerMonitorHeaderPacket(), _packets);
			// Settings are loaded and validated before the factory runs, so the presenter receives
			// the checked settings object. ProcessSettingsPacket later mutates that same object
			// and raises its change event.
			LoadSettings();
			_upsDataPresenter = upsDataPresenterGetter.Invoke(_settings);
		}

		private void LoadSettings()
		{
			if (File.Exists(SettingsFileName))
			{
				try
				{
					// If the file yields null, defaults are used. If it throws, _settings keeps
					// the defaults from its initializer.
					_settings =
						Serializer.DeserializeFromFile<PowerSettings>(SettingsFileName) ??
						new PowerSettings();
				}
				catch (Exception ex)
				{
					EventsLogger.Error(this, ex);
				}
			}

			// фильтрация
			ValidateSettings(_settings);
		}

		private void SaveSettings()
		{
			try
			{
				var dir = Path.GetDirectoryName(SettingsFileName);
				if (!Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}

				Serializer.SerializeToFile(_settings, SettingsFileName);
			}
			catch (Exception ex)
			{
				EventsLogger.Error(this, ex);
			}
		}

		/// <summary>
		/// Corrects invalid values in place and logs each correction. A threshold of 150 becomes
		/// 100, and a NaN or negative timeout takes the default. An undefined device type becomes
		/// Standard. A missing connection block or a blank port name is replaced from a fresh
		/// PowerSettings.
		/// </summary>
		private void ValidateSettings(PowerSettings settings)
		{
			var defaults = new PowerSettings();

			// допустимый порог заряда, %
			if (settings.Percentage > 100)
			{
				EventsLogger.Info(this, $"Недопустимый порог заряда {settings.Percentage}%, используется 100%");
				settings.Percentage = 100;
			}

			// таймаут выключения
			if (settings.ShutdownTimeOut is Double.NaN or < 0)
			{
				EventsLogger.Info(this, $"Недопустимый таймаут выключения {settings.ShutdownTimeOut}, используется {defaults.ShutdownTimeOut} мин");
				settings.ShutdownTimeOut = defaults.ShutdownTimeOut;
			}

			// системный тип ИБП
			if (!Enum.IsDefined(typeof(PowerDeviceType), settings.DeviceType))
			{
				EventsLogger.Info(this, $"Неизвестный тип ИБП {(int)settings.DeviceType}, используется {PowerDeviceType.Standard}");
				settings.DeviceType = PowerDeviceType.Standard;
			}

			// параметры подключения
			if (settings.ConnectionParameters == null)
			{
				settings.ConnectionParameters = defaults.ConnectionParameters;
			}

			if (String.IsNullOrWhiteSpace(settings.ConnectionParameters.ComPortName))
			{
				settings.ConnectionParameters.ComPortName = defaults.ConnectionParameters.ComPortName;
			}
		}

		private void FillSettingsPacket()
		{
			_settingsPacket.Percentage = _settings.Percentage;
			_settingsPacket.IsEnabled = _settings.IsEnabled;
			_settingsPacket.ShutdownTimeOut = _settings.ShutdownTimeOut;
			_settingsPacket.DeviceType = _settings.DeviceType;
			_settingsPacket.ConnectionParameters.ComPortName = _settings.ConnectionParameters.ComPortName;
		}

		private void ClientDisconnected(object sender, ClientStream clientstream)
		{
			_frameProcessors.TryRemove(clientstream, out var _);
		}

		private void ClientConnected(object sender, ClientStream clientstream)
		{
			// The processor is registered before the settings packet is sent, so the client's
			// reply can be parsed.
			_frameProcessors[clientstream] = new PanelFrameProcessor
			{
				PacketReaded = PacketReaded,
			};

			lock (_sync)
			{
				// Clearing the flag lets a newly connected client receive a shutdown command on
				// the next pass if the outage timer has already expired.
				_shutdownSent = false;
				FillSettingsPacket();
				WritePacket(_settingsPacket);
			}
		}

		private void WritePacket(IPacket<byte> packet)
		{
			using (var ms = new MemoryStream())
			{
				// Serializes exactly one packet into memory, then frames the bytes for sending.
				_packetSerializer.Serialize(ms, new [] { packet });
				_server.Write(_sendFrameProcessor.CreatePacket(ms.ToArray()));
			}
		}

		private void PacketReaded(ArraySegment<byte> data)
		{
			// A frame that fails to deserialize is logged and dropped, so the exception does not
			// reach the server's receive path.
			try
			{
				using (var ms = new MemoryStream(data.Array, data.Offset, data.Count))
				{
					lock (_sync)
					{
						if (_packetSerializer.Deserialize(ms) == _settingsPacket)
						{
							ProcessSettingsPacket(_settingsPacket);
						}
					}
				}
			}
			catch (Exception ex)
			{
				EventsLogger.Error(this, ex);
			}
		}

		private void ProcessSettingsPacket(SettingsPacket settingsPacket)
		{
			// The old values are captured so the change event fires only when device type or port
			// differs after validation. Changing only Percentage saves the settings and echoes
			// them, but raises nothing.
			var previousDeviceType = _settings.DeviceType;
			var previousPort = _settings.ConnectionParameters.ComPortName;
			_settings.IsEnabled = settingsPacket.IsEnabled;
			_settings.Percentage = settingsPacket.Percentage;
			_settings.ShutdownTimeOut = settingsPacket.ShutdownTimeOut;
			_settings.DeviceType = settingsPacket.DeviceType;
			_settings.ConnectionParameters.ComPortName = settingsPacket.ConnectionParameters.ComPortName;		
			ValidateSettings(_settings);
			SaveSettings();
			FillSettingsPacket();
			// The validated values are sent back, so clients see corrections such as a clamped
			// threshold.
			WritePacket(_settingsPacket);
			if (_settings.DeviceType != previousDeviceType ||
				_settings.ConnectionParameters.ComPortName != previousPort)
			{
				_settings.RaiseChanged();
			}
		}

		private void ServerDataReceived(ArraySegment<byte> data, ClientStream clientStream)
		{
			// Data from a stream with no registered processor is ignored.
			if (_frameProcessors.TryGetValue(clientStream, out var frameProcessor))
			{
				frameProcessor.Read(data);
			}
		}

		/// <summary>
		/// Открыть
		/// </summary>
		public void Open()
		{
			_server.Open();
			// The flag must be true before StartWork, or the loop would exit immediately.
			_isActual = true;
			StartWork();
		}

		/// <summary>
		/// Закрыть
		/// </summary>
		public void Close()
		{
			_server.Close();
			_isActual = false;
		}

		private void StartWork()
		{
			PanelThreadHelper.QueueUserWorkItem(() =>
			{
				while (_isActual)
				{
					Thread.Sleep(1000);
					try
					{
						// нет клиентов - делать нечего
						if (_server.Clients.Count == 0)
						{
							continue;
						}

						lock (_sync)
						{
							ProcessUpsState();
						}
					}
					catch (Exception ex)
					{
						EventsLogger.Error(this, ex);
					}
				}
			});
		}

		/// <summary>
		/// Example with a threshold of 20 and a timeout of 5: the first pass with power off and
		/// charge 15 starts the stopwatch. The first pass after more than 5 minutes sends one
		/// shutdown command. A pass where power returns, charge exceeds 20, the battery is absent
		/// or monitoring is disabled resets everything.
		/// </summary>
		private void ProcessUpsState()
		{
			// получение состояния ИБП
			var ups = _upsDataPresenter.UPS;
			_upsPacket.IsBatteryPresent = ups.IsBatteryPresent;
			_upsPacket.IsPowerOn = ups.IsPowerOn;
			_upsPacket.Percentage = ups.Percentage;
			WritePacket(_upsPacket);

			// проверка заряда батареии и времени его отсутствия
			if (_settings.IsEnabled &&
				ups.IsBatteryPresent && 
				!ups.IsPowerOn &&
				ups.Percentage <= _settings.Percentage)
			{
				// засечка времени, отключенного питания
				if (!_stopWatch.IsRunning)
				{
					// Reset before Start makes the outage count from zero.
					_stopWatch.Reset();
					_stopWatch.Start();
				}
				else if (!_shutdownSent)
				{
					// команда выключения 
					if (_stopWatch.Elapsed.TotalMinutes > _settings.ShutdownTimeOut)
					{
						WritePacket(new CommandPacket { Command = ShutdownCommand });
						_shutdownSent = true;
						EventsLogger.Info(this, $"Питание от батареи, заряд {ups.Percentage}%: отправлена команда на выключение приборов");
					}
				}
			}
			else
			{
				// отмена выключения
				_stopWatch.Stop();
				_stopWatch.Reset();
				_shutdownSent = false;
			}
		}
	}
}
