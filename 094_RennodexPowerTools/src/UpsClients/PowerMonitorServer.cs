/*
 * Serves TCP clients on the loopback address at port 50555, exchanging framed packets through
 * PacketSerializer. Every second it pushes UPS state, and it sends a shutdown command once the
 * battery has stayed at or below a threshold for longer than a timeout. Settings are loaded from
 * XML and validated at construction, then passed to the presenter factory. Clients can replace
 * them with a settings packet, which is validated, saved and echoed back. Each client's bytes are
 * split by its own frame processor. The settings handler, the periodic state loop and the connect
 * handler all run under _sync, so the reused packet instances are never filled concurrently. Open
 * starts listening and the loop, and Close stops both.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.PowerTools.Model;
using Serializer = Rennodex.Panel.Common.Primitives.Helpers.Serializer;

namespace Rennodex.PowerTools.UpsClients
{
    /// <summary>
    /// Сервер приложения PowerMonitor, который обменивается данными по TCP с клиентами
    /// </summary>
    public class PowerMonitorServer
    {
        /// <summary>
        /// Порт tcp-сервера
        /// </summary>
        public const int Port = 50555;

        /// <summary>
        /// файл с хранением настроек приложения
        /// </summary>
        private static readonly string SettingsFileName = Path.Combine(PathHelper.GetAppFolder(), "PowerMonitorSettings.xml");

        /// <summary>
        /// команда на выключение приборов
        /// </summary>
        public const byte ShutdownCommand = 100;

        private readonly Server _server = new();

        /// <summary>
        /// Frame processor for each connected stream, added on connect and removed on disconnect.
        /// Data from a stream without an entry is dropped.
        /// </summary>
        private readonly ConcurrentDictionary<ClientStream, Rennodex.Panel.Common.Helpers.FrameProcessor> _frameProcessors = new();

        private readonly IUPSDataPresenter _upsDataPresenter;

        /// <summary>
        /// Loop flag: Open sets it, and Close clears it so the loop exits after its current sleep.
        /// </summary>
        private volatile bool _isActual;

        /// <summary>
        /// The three packet types the serializer recognizes. The settings instance is compared by
        /// reference in PacketReaded.
        /// </summary>
        private readonly IPacket<byte>[] _packets;

        private readonly PacketSerializer<byte> _packetSerializer;

        /// <summary>
        /// Wraps every outgoing serialized packet into a frame.
        /// </summary>
        private readonly Rennodex.Panel.Common.Helpers.FrameProcessor _sendFrameProcessor = new();

        /// <summary>
        /// Guards the shared packet instances, _settings and the shutdown state across the receive,
        /// connect and loop threads.
        /// </summary>
        private readonly object _sync = new ();

        /// <summary>
        /// After LoadSettings this instance goes to the presenter factory. ProcessSettingsPacket
        /// then changes it in place and signals with RaiseChanged instead of replacing it.
        /// </summary>
        private PowerSettings _settings = new ();

        private readonly UpsPacket _upsPacket = new();

        private readonly CommandPacket _commandPacket = new();

        private readonly SettingsPacket _settingsPacket = new();

        /// <summary>
        /// Makes one shutdown command go out per low-battery episode. It is cleared when the
        /// conditions stop holding or a client connects.
        /// </summary>
        private volatile bool _shutdownSent;

        /// <summary>
        /// Measures how long the shutdown conditions have held continuously.
        /// </summary>
        private readonly Stopwatch _stopWatch = new();

        public PowerMonitorServer(Func<PowerSettings, IUPSDataPresenter> upsDataPresenterGetter)
        {
            // Bound to loopback, so only processes on the same machine can connect.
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
            // The header factory supplies a new header each time. The packets array fixes which
            // bodies can be serialized and recognized.
            _packetSerializer = new PacketSerializer<byte>(() => new PowerMonitorHeaderPacket(), _packets);
            // Settings are loaded before the factory runs so it receives validated values.
            LoadSettings();
            _upsDataPresenter = upsDataPresenterGetter(_settings);
        }

        private void LoadSettings()
        {
            if (File.Exists(SettingsFileName))
            {
                try
                {
                    // A null result falls back to defaults. On an exception the defaults are kept
                    // and the error is logged.
                    _settings = Serializer.DeserializeFromFile<PowerSettings>(SettingsFileName) ?? new PowerSettings();
                }
                catch (Exception e)
                {
                    EventsLogger.Error(this, e, "{58EEB4B0-6ABF-41DC-B1B2-1569FF9DBCBD}");
                }
            }
            // Validation also runs when the file is missing or unreadable.
            ValidateSettings(_settings);
        }

        private void SaveSettings()
        {
            try
            {
                var folder = Path.GetDirectoryName(SettingsFileName);
                // The application folder is created if needed so the first save does not fail.
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                Serializer.SerializeToFile(_settings, SettingsFileName);
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{6C77365E-9649-448E-A416-00050CB2905A}");
            }
        }

        private void ValidateSettings(PowerSettings settings)
        {
            var defaultSettings = new PowerSettings();
            // Values above 100 are clamped to 100.
            if (settings.Percentage > 100)
            {
                EventsLogger.Info(this, $"Недопустимый порог заряда {settings.Percentage}%, используется 100%");
                settings.Percentage = 100;
            }
            // Example: a timeout of −5 or NaN is replaced by the default timeout in minutes.
            if (double.IsNaN(settings.ShutdownTimeOut) || settings.ShutdownTimeOut < 0)
            {
                EventsLogger.Info(this, $"Недопустимый таймаут выключения {settings.ShutdownTimeOut}, используется {defaultSettings.ShutdownTimeOut} мин");
                settings.ShutdownTimeOut = defaultSettings.ShutdownTimeOut;
            }

            // A numeric device type outside the enum, for example one read from a hand-edited
            // file, falls back to Standard.
            if (!Enum.IsDefined(typeof(PowerDeviceType), settings.DeviceType))
            {
                EventsLogger.Info(this, $"Неизвестный тип ИБП {(int)settings.DeviceType}, используется {PowerDeviceType.Standard}");
                settings.DeviceType = PowerDeviceType.Standard;
            }

            // A missing parameter object or a blank port name takes the default value.
            if (settings.ConnectionParameters == null)
            {
                settings.ConnectionParameters = defaultSettings.ConnectionParameters;
            }

            if (string.IsNullOrWhiteSpace(settings.ConnectionParameters.ComPortName))
            {
                settings.ConnectionParameters.ComPortName = defaultSettings.ConnectionParameters.ComPortName;
            }
        }

        private void FillSettingsPacket()
        {
            // Copies the current settings into the reused packet before each send.
            _settingsPacket.Percentage = _settings.Percentage;
            _settingsPacket.IsEnabled = _settings.IsEnabled;
            _settingsPacket.ShutdownTimeOut = _settings.ShutdownTimeOut;
            _settingsPacket.DeviceType = _settings.DeviceType;
            _settingsPacket.ConnectionParameters.ComPortName = _settings.ConnectionParameters.ComPortName;
        }

        private void ClientDisconnected(object sender, ClientStream clientstream)
        {
            _frameProcessors.TryRemove(clientstream, out _);
        }

        private void ClientConnected(object sender, ClientStream clientstream)
        {
            // A fresh processor per connection, so leftover bytes from another stream never mix
            // in.
            _frameProcessors[clientstream] = new Rennodex.Panel.Common.Helpers.FrameProcessor
            {
                PacketReaded = PacketReaded
            };

            // Clearing _shutdownSent lets a newly connected client still receive a shutdown
            // command during an ongoing episode. The current settings go out at once.
            lock (_sync)
            {
                _shutdownSent = false;
                FillSettingsPacket();
                WritePacket(_settingsPacket);
            }
        }

        private void WritePacket(IPacket<byte> packet)
        {
            // Each packet is serialized on its own into a buffer, then framed and written through
            // the server.
            using var memory = new MemoryStream();
            _packetSerializer.Serialize(memory, new[] { packet });
            _server.Write(_sendFrameProcessor.CreatePacket(memory.ToArray()));
        }

        private void PacketReaded(ArraySegment<byte> data)
        {
            try
            {
                using var memory = new MemoryStream(data.Array, data.Offset, data.Count);
                lock (_sync)
                {
                    // Only settings packets are handled. Any other packet type, or none, is
                    // ignored.
                    var settingsPacket = _packetSerializer.Deserialize(memory) as SettingsPacket;
                    if (settingsPacket == _settingsPacket)
                    {
                        ProcessSettingsPacket(_settingsPacket);
                    }
                }
            }
            catch (Exception e)
            {
                // A malformed frame is logged and does not affect other frames.
                EventsLogger.Error(this, e, "{8EDB721D-27F9-4452-A8F7-555073075FED}");
            }
        }

        private void ProcessSettingsPacket(SettingsPacket settingsPacket)
        {
            // The old device type and port name are captured before overwriting so a change can be
            // detected.
            var oldDeviceType = _settings.DeviceType;
            var oldPortName = _settings.ConnectionParameters.ComPortName;
            
            _settings.IsEnabled = settingsPacket.IsEnabled;
            _settings.Percentage = settingsPacket.Percentage;
            _settings.ShutdownTimeOut = settingsPacket.ShutdownTimeOut;
            _settings.DeviceType = settingsPacket.DeviceType;
            _settings.ConnectionParameters.ComPortName = settingsPacket.ConnectionParameters.ComPortName;
            
            // The incoming values are validated, saved, then echoed back, so the client sees any
            // corrections, such as 150% returned as 100%.
            ValidateSettings(_settings);
            SaveSettings();
            FillSettingsPacket();
            WritePacket(_settingsPacket);

            // RaiseChanged fires only for a device type or port change. Threshold, timeout and
            // enabled changes take effect on the next loop tick without an event.
            if (_settings.DeviceType != oldDeviceType || _settings.ConnectionParameters.ComPortName != oldPortName)
            {
                _settings.RaiseChanged();
            }
        }
        
        private void ServerDataReceived(ArraySegment<byte> data, ClientStream clientStream)
        {
            if (_frameProcessors.TryGetValue(clientStream, out var processor))
            {
                processor.Read(data);
            }
        }

        public void Open()
        {
            // The server opens before the flag is set and the loop starts, so the first tick can
            // already see connected clients.
            _server.Open();
            _isActual = true;
            StartWork();
        }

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
                    
                    // Sleeping first means the first state push comes about one second after Open.
                    // With no clients, both the push and the shutdown timing are skipped.
                    System.Threading.Thread.Sleep(1000);
                    try
                    {
                        if (_server.Clients.Count == 0)
                        {
                            continue;
                        }

                        lock (_sync)
                        {
                            // Locked so a settings update cannot change _upsPacket or _settings
                            // mid-tick.
                            ProcessUpsState();
                        }
                    }
                    catch (Exception e)
                    {
                        EventsLogger.Error(this, e, "{645A7543-BC1E-4ADA-80F3-3A9A4F1A5D6C}");
                    }
                }
            });
        }

        private void ProcessUpsState()
        {
            // State is pushed on every tick, whatever the shutdown decision.
            var ups = _upsDataPresenter.UPS;
            _upsPacket.IsBatteryPresent = ups.IsBatteryPresent;
            _upsPacket.IsPowerOn = ups.IsPowerOn;
            _upsPacket.Percentage = ups.Percentage;
            WritePacket(_upsPacket);

            // Shutdown requires all four: monitoring enabled, battery present, mains absent, and
            // charge at or below the configured threshold.
            if (_settings.IsEnabled
                && ups.IsBatteryPresent
                && !ups.IsPowerOn
                && ups.Percentage <= _settings.Percentage)
            {
                // The first qualifying tick only starts the timer, and later ticks compare elapsed
                // time. Example: with a timeout of 2, the command goes out on the first tick after
                // 120 s, about 121 s in. With a timeout of 0 it goes out on the next tick.
                if (!_stopWatch.IsRunning)
                {
                    _stopWatch.Reset();
                    _stopWatch.Start();
                }
                else if (!_shutdownSent && _stopWatch.Elapsed.TotalMinutes > _settings.ShutdownTimeOut)
                {
                    WritePacket(new CommandPacket
                    {
                        Command = ShutdownCommand
                    });
                    // The command is not repeated until the conditions clear or a client connects.
                    _shutdownSent = true;
                    EventsLogger.Info(this, $"Питание от батареи, заряд {ups.Percentage}%: отправлена команда на выключение приборов");
                }
            }
            else
            {
                // Any tick where the conditions fail resets the timer and the flag, so a brief
                // return of mains restarts the countdown.
                _stopWatch.Stop();
                _stopWatch.Reset();
                _shutdownSent = false;
            }
        }
    }
}
