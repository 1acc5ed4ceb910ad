/*
 * Connects over TCP to a local power-monitoring service on loopback port 50555 and exchanges
 * framed packets with it. Received bytes pass through FrameProcessor, and each complete frame is
 * deserialized into one of three reused packet instances. The matched instance becomes a new UPS
 * snapshot, a shutdown notification or updated settings, and each raises its event. Assigning
 * Settings works the other way: it copies the values into the settings packet and sends it. On
 * disconnect the UPS state is reset to a fresh empty object.
 */
using System;
using System.IO;
using System.Net;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.PowerTools.Model;

namespace Rennodex.Panel.Common.PowerTools
{
    public class PowerMonitorClient : NotifyPropertyChanged
    {
        /// <summary>
        /// A process-wide singleton. The private constructor opens the connection when Instance is
        /// first accessed.
        /// </summary>
        public static PowerMonitorClient Instance { get; } = new PowerMonitorClient();
        
        public event Action<PowerMonitorClient> OnShutdown;
        public event Action<UPS> UPSChanged;
        public event Action<PowerSettings> SettingsChanged;   

        /// <summary>
        /// The command code that triggers OnShutdown. Other command codes are ignored.
        /// </summary>
        private const byte ShutdownCommand = 100;

        private readonly ClientTcp _client;
        private readonly FrameProcessor _frameProcessor;
        private readonly PacketSerializer<byte> _packetSerializer;

        private PowerMonitorClient()
        {
            EventsLogger.Debug("PowerMonitorClient Ctor", "+");
            _client = new ClientTcp(client =>
            {
            });
           
            _client.Port = 50555;
            _client.Ip = IPAddress.Loopback;
            _client.DataReceived2 += DataReceived;
            _client.Connected += ClientConnected;
            _client.Disconnected += ClientDisconnected;
            _frameProcessor = new FrameProcessor();
            _frameProcessor.PacketReaded = PacketReaded;
            _client.Open();
        
            // Field initializers run before this constructor body, so the three packet instances
            // already exist here. The serializer reuses exactly these objects, which is what the
            // reference checks in PacketReaded rely on.
            _packetSerializer = new PacketSerializer<byte>(() => new PowerMonitorHeaderPacket(), new IPacket<byte>[]
            {
                _upsPacket,
                _commandPacket,
                _settingsPacket,
            });
            
            EventsLogger.Debug("PowerMonitorClient Ctor", "-");
        }

        private void ClientDisconnected(object sender, EventArgs e)
        {
            // Replaces the last known state with a default UPS so subscribers stop seeing stale
            // values once the link drops.
            UPS = new UPS();
            UPSChanged?.Invoke(UPS);
        }

        private void ClientConnected(object sender, EventArgs e)
        {
            // Resets the frame parser before bytes from the new connection arrive.
            _frameProcessor.Reset();
        }

        private void PacketReaded(ArraySegment<byte> data)
        {
            using (var ms = new MemoryStream(data.Array, data.Offset, data.Count))
            {
                var packet = _packetSerializer.Deserialize(ms);
                // Deserialize returns one of the registered instances. Reference equality picks
                // the handler, and an unknown packet matches none of the branches.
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

        /// <summary>
        /// Updates the existing Settings object field by field instead of assigning Settings. An
        /// assignment would run the setter and send the received settings straight back to the
        /// service.
        /// </summary>
        private void ProcessSettingsPacket(SettingsPacket settingsPacket)
        {
            Settings.Percentage = settingsPacket.Percentage;
            Settings.ShutdownTimeOut = settingsPacket.ShutdownTimeOut;
            Settings.IsEnabled = settingsPacket.IsEnabled;
            Settings.DeviceType = settingsPacket.DeviceType;
            Settings.ConnectionParameters.ComPortName = settingsPacket.ConnectionParameters.ComPortName;
            SettingsChanged?.Invoke(Settings);
        }

        private void ProcessCommandPacket(CommandPacket commandPacket)
        {
            if (commandPacket.Command == ShutdownCommand)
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

        public const string UPSPropertyName = "UPS";
        private UPS _ups;
        public UPS UPS
        {
            get => _ups;
            set => SetProperty(ref _ups, value, UPSPropertyName);
        }

        public const string SettingsPropertyName = "Settings";
        private PowerSettings _settings = new PowerSettings();
        private readonly UpsPacket _upsPacket = new UpsPacket();
        private readonly CommandPacket _commandPacket = new CommandPacket();
        private readonly SettingsPacket _settingsPacket = new SettingsPacket();

        public PowerSettings Settings
        {
            get => _settings;
            // Replaces the settings object and then mirrors its values into the reused settings
            // packet. Every assignment sends that packet, even when SetProperty sees no change.
            set
            {
                SetProperty(ref _settings, value, SettingsPropertyName);
                _settingsPacket.Percentage = value.Percentage;
                _settingsPacket.ShutdownTimeOut = value.ShutdownTimeOut;
                _settingsPacket.IsEnabled = value.IsEnabled;
                _settingsPacket.DeviceType = value.DeviceType;
                _settingsPacket.ConnectionParameters = value.ConnectionParameters;
                WritePacket(_settingsPacket);
            }
        }

        /// <summary>
        /// Serializes one packet with its header into memory, copies the bytes into an array and
        /// wraps them in a frame before writing. If the client is disconnected it returns without
        /// doing anything. Exceptions are logged rather than rethrown, so a failed send is silent
        /// to callers.
        /// </summary>
        private void WritePacket(IPacket<byte> packet)
        {
            if(!_client.IsConnected) return;
            try
            {
                var frameProcessor = _frameProcessor;
                if (frameProcessor == null) return;
                using (var ms = new MemoryStream())
                {
                    _packetSerializer.Serialize(ms, new[] { packet });
                    var packetBytes = new byte[ms.Length];
                    ms.Position = 0;
                    ms.Read(packetBytes, 0, packetBytes.Length);
                    var packetSegment = frameProcessor.CreatePacket(packetBytes);
                    _client.Write(packetSegment);
                }
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{7D334B66-CB1E-4B00-87D6-994A0656FEE3}");
            }
        }
        
    }
}
