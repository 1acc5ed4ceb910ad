/*
 * Connects the panel to one autosampler over a peripheral channel and translates between the
 * panel, the device's binary packets and a JSON-based settings UI. Incoming chunks go to
 * ProtocolEncoder, which frames them and calls PacketReaded. PacketReaded checks the CRC,
 * deserializes a status notification and updates DeviceState or raises OnAlarm. Outgoing commands
 * all pass through SendPacket, which serializes into one shared buffer under a lock, encodes and
 * writes to the channel. Modes are loaded from master storage in the constructor and written back
 * on every storage Saving event. Execute records the mode and settings of the last sampler stage,
 * and GetModeConfig reads them later.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.MelsaNia;
using Rennodex.Panel.MelsaNia.Communication;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.PeripheryPlugin.Common;
using ZensaTia.Peripheral.Properties;

namespace ZensaTia.Peripheral
{
    /// <summary>
    /// Property changes are raised through SetProperty with the matching *PropertyName constant, so
    /// those constants must stay equal to the property names.
    /// </summary>
    public class Device : NotifyPropertyChanged, IPeripheralBusyDevice, IDiagnosticLogSupport, ISettingsExportSupportDevice, IModeConfigParamsPeripheralDevice
    {
        #region FIELD

        /// <summary>
        /// Created in the constructor and never replaced. It holds the values the config parameters
        /// read and write, and it produces the packets sent by TransferConfig and TransferMode.
        /// </summary>
        private readonly Autosampler _autosampler;
        /// <summary>
        /// Starts with no known packets; the constructor adds the status packet and the
        /// autosampler's packets, in that order.
        /// </summary>
        private readonly PacketSerializer _packetSerializer = new PacketSerializer(Array.Empty<IPacket>());
        /// <summary>
        /// Wraps _sendBuffer, so its Position after a serialize is the payload length. A
        /// MemoryStream over a given array cannot grow, so a packet longer than 1024 bytes makes
        /// the write throw NotSupportedException.
        /// </summary>
        private readonly MemoryStream _sendStream;
        private readonly byte[] _sendBuffer = new byte[1024];
        /// <summary>
        /// Used in both directions: AddBytes takes incoming bytes and reports frames through
        /// PacketReaded, and EncodePacket wraps outgoing payloads.
        /// </summary>
        private readonly ProtocolEncoder _protocolEncoder = new ProtocolEncoder();
        /// <summary>
        /// Guards _sendBuffer and _sendStream, which every SendPacket call reuses.
        /// </summary>
        private readonly object _sendSync = new object();
        /// <summary>
        /// Null until the channel first connects; it is replaced each time the log ages.
        /// </summary>
        private DiagnosticLog _log;
        #endregion

        /// <summary>
        /// Supplies the parameter descriptions, by category, that GetModeConfig matches against
        /// mode and config items.
        /// </summary>
        protected readonly PeripheryInstrumentWrapper _instrument;
        public Device(IPeripheralCommunication communication, string deviceId, string name, AutosamplerType autosamplerType)
        {
            // Must wrap _sendBuffer before anything can call SendPacket, because the encoder reads
            // _sendBuffer directly up to the stream's Position.
            _sendStream = new MemoryStream(_sendBuffer);

            Id = deviceId;
            Name = name;

            Communication = communication;
            // A connect opens the diagnostic log and requests information from the device;
            // incoming data is handed to the encoder.
            communication.Channel.DataReceived += DataReceived;
            communication.Channel.ConnectedStateChanged += ConnectedStateChanged;

            // Modes are saved whenever the master storage saves, not when they change.
            communication.Master.Storage.Saving += StorageSaving;

            // This same status packet instance goes both to the autosampler and to the serializer.
            AsSequenceStatusNotificationPacket statePacket = new AsSequenceStatusNotificationPacket();
            _autosampler = new Autosampler(new Rennodex.Panel.MelsaNia.Instrument(), 0, autosamplerType, statePacket);
            _packetSerializer.AddPackets(statePacket);
            _packetSerializer.AddPackets(_autosampler.Packets.ToArray());

            // Set before any data can arrive so every framed packet reaches PacketReaded.
            _protocolEncoder.PacketReaded = PacketReaded;

            // Reads the modes saved by StorageSaving under the same key and with the same
            // SamplerMode.Types. When deserialization yields null, an empty Modes is used instead.
            this.Modes = Serializer.DeserializeFromString<Modes>(communication.Master.Storage[WelnovelModesStorageKey], SamplerMode.Types) ?? new Modes();

            // Must run after _autosampler is created, since each config parameter's getter and
            // setter capture it.
            FillConfig();

            _instrument = new PeripheryInstrumentWrapper("ZensaTia");
        }
        /// <summary>
        /// Filled once by FillConfig and exposed unchanged as Configuration.
        /// </summary>
        private readonly SamplerConfig _config = new SamplerConfig();
        /// <summary>
        /// Shared by the load in the constructor and the save in StorageSaving.
        /// </summary>
        private const string WelnovelModesStorageKey = "ZENSATIA_MODES";
        private Modes _modes = new Modes();
        #region Fill
        /// <summary>
        /// Each parameter wraps a getter and setter on the autosampler and is given TransferConfig,
        /// the method that sends the autosampler's configuration packets. The Id strings are what
        /// SetConfigFromUI and GetConfigParameters match on. Solvent and waste depth are added with
        /// IsEnabled set to false.
        /// </summary>
        private void FillConfig()
        {
            _config.Add(new ConfigParameter<SyringeType>(() => _autosampler.SyringeType, d => _autosampler.SyringeType = d, _autosampler, TransferConfig) { Name = Resources.Device_FillConfig_Syringe_size, Id = "SyringeType" });
            _config.Add(new ConfigParameter<int>(() => _autosampler.SamplingDepth, d => _autosampler.SamplingDepth = d, _autosampler, TransferConfig) { Name = Resources.Device_FillConfig_Sampling_depth, Id = "SamplingDepth" });
            _config.Add(new ConfigParameter<int>(() => _autosampler.InjectionDepth, d => _autosampler.InjectionDepth = d, _autosampler, TransferConfig) { Name = Resources.Device_FillConfig_Injection_depth, Id = "InjectionDepth" });
            _config.Add(new ConfigParameter<double>(() => _autosampler.SolventDepth, d => _autosampler.SolventDepth = d, _autosampler, TransferConfig) { Name = Resources.Device_FillConfig_Solvent_depth, Id = "SolventDepth", IsEnabled = false });
            _config.Add(new ConfigParameter<double>(() => _autosampler.WasteDepth, d => _autosampler.WasteDepth = d, _autosampler, TransferConfig) { Name = Resources.Device_FillConfig_Waste_depth, Id = "WasteDepth", IsEnabled = false });
        }

        /// <summary>
        /// Overwrites the stored entry with the current Modes each time storage saves, including
        /// any mode changes made through the UI.
        /// </summary>
        private void StorageSaving(IPeripheralStorage obj)
        {
            Communication.Master.Storage[WelnovelModesStorageKey] = Serializer.SerializeToStrig(this.Modes, SamplerMode.Types);
        }
        #endregion

        #region Diagnostic
        /// <summary>
        /// The profile name is taken with an as cast, so a flag value that is not a string gives
        /// null.
        /// </summary>
        private void OpenDiagnosticLog()
        {
            // The log name is built from the channel name with ':' replaced by '_'; for example
            // "COM:3" becomes ZENSATIA_LOG_COM_3.
            _log = new DiagnosticLog(this, GlobalFlagsManager.Instance["ProfileName"] as string, $"ZENSATIA_LOG_{Communication.Channel.Name.Replace(":", "_")}");
            // Aging is handled by closing this log and opening a fresh one with the same name.
            _log.Aged += DiagnosticLogAged;
        }

        /// <summary>
        /// Rotation order matters: the old log is closed before OpenDiagnosticLog replaces _log and
        /// subscribes the new instance.
        /// </summary>
        private void DiagnosticLogAged(DiagnosticLog obj)
        {
            CloseDiagnosticLog();
            OpenDiagnosticLog();
        }

        private void CloseDiagnosticLog()
        {
            // _log is not cleared here, so a later close or Dispose calls Close on the same object
            // again.
            _log?.Close();
        }
        #endregion        




        #region PROPERTY

        public const string ModesPropertyName = "Modes";
        /// <summary>
        /// Replacing the collection raises a change for ModesPropertyName. Adding to or removing
        /// from the existing collection does not go through this setter.
        /// </summary>
        public Modes Modes
        {
            get => _modes;
            set => this.SetProperty(ref _modes, value, ModesPropertyName);
        }

        /// <summary>
        /// Always returns the same _config instance built by FillConfig.
        /// </summary>
        public SamplerConfig Configuration => _config;       

        #endregion

        #region RX

        /// <summary>
        /// Runs once per frame the encoder recognises. The thread culture is adjusted before any
        /// formatting. Diagnostic listeners get each frame before the CRC check, so they also see
        /// frames that are then dropped.
        /// </summary>
        private void PacketReaded(ArraySegment<byte> bytes)
        {
            PanelThreadHelper.AdjustCurrentThreadCulture();
            if (bytes.Array == null) return;

            RaiseDiagDataRx(bytes);

            // Hex text covers exactly the segment; for example bytes 0x02 and 0xA1 give "02 A1".
            RaiseDiagDataTextRx(string.Join(" ", bytes.Array.Skip(bytes.Offset).Take(bytes.Count).Select(b => b.ToString("X2"))));

            var hex = string.Join(" ", bytes.Array.Take(bytes.Count).Select(b => b.ToString("X2")));

            // A frame that fails the CRC check is logged and dropped, not deserialized.
            if (!Crc.CheckCrc(bytes))
            {
                EventsLogger.Info(this, "CRC ERROR {0}", hex);
                return;
            }

            // The stream is limited to this frame's offset and count, so the serializer reads
            // nothing past it.
            using (var ms = new MemoryStream(bytes.Array, bytes.Offset, bytes.Count))
            {
                // Only status notifications are handled here; any other packet kind, or a null
                // result, leaves DeviceState as it was.
                if (_packetSerializer.Deserialize(ms) is AsStatusNotification notification)
                {
                    // An alarm in either field raises OnAlarm, and the running status is still
                    // shown afterwards.
                    if (notification.AlarmStatus != AsAlarmStatus.None || notification.AlarmStatus150 != AsAlarmStatus150.None)
                    {
                        RaiseOnAlarm();
                    }
                    switch (notification.RunningStatus)
                    {
                        case AsRunningStatus.Error:
                            // For an error state, the text names the alarm status, not the running
                            // status.
                            DeviceState = string.Format(Resources.Device_PacketReaded_Error, TypeDescriptor.GetConverter(typeof(AsAlarmStatus)).ConvertToString(notification.AlarmStatus));
                            break;
                        case AsRunningStatus.Stop:
                        case AsRunningStatus.Pause:
                        case AsRunningStatus.Return:
                        case AsRunningStatus.ReadyToRun:
                        case AsRunningStatus.ReadyToReturn:
                        case AsRunningStatus.SamplingAndDipping:
                        case AsRunningStatus.Sampling:
                        case AsRunningStatus.Dipping:
                        case AsRunningStatus.Initializing150:
                        case AsRunningStatus.WasteEmptyingWarning150:
                        case AsRunningStatus.Init:
                        case AsRunningStatus.Ready:
                        case AsRunningStatus.GoToVial:
                        case AsRunningStatus.SamplingAirSegment:
                        case AsRunningStatus.DippingSample:
                        case AsRunningStatus.DippingAirSegment:
                        case AsRunningStatus.ReturnToInjectionPosition:
                        case AsRunningStatus.BackToZeroPosition:
                            // These statuses are shown by the text the type converter gives for
                            // the enum value.
                            DeviceState = TypeDescriptor.GetConverter(typeof(AsRunningStatus)).ConvertToString(notification.RunningStatus);
                            break;
                        default:
                            // A running status not listed above has no name; it is shown by its number.
                            DeviceState = notification.RunningStatus.ToString();
                            break;
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// On connect, the log is opened and then configuration and instrument information are
        /// requested in one SendPacket call, sent in that order. On disconnect, only the log is
        /// closed.
        /// </summary>
        private void ConnectedStateChanged(IPeripheralChannel channel, bool isConnected)
        {
            if (isConnected)
            {
                OpenDiagnosticLog();
                SendPacket(new AsGetConfigurationInformation(), new InstrumentInformationRequestPacket());
            }
            else
            {
                CloseDiagnosticLog();
            }
        }
        /// <summary>
        /// The whole received chunk goes to the encoder; framing and the PacketReaded callback
        /// happen there.
        /// </summary>
        private void DataReceived(byte[] data)
        {
            _protocolEncoder.AddBytes(new ArraySegment<byte>(data, 0, data.Length));
        }

        public void Dispose()
        {
            // Channel and storage event subscriptions made in the constructor stay in place.
            _autosampler.Dispose();
            _log?.Close();
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public IPeripheralCommunication Communication { get; private set; }

        /// <summary>
        /// Holds one Engine per settings object, created on first GetStages. Start and Stop act on
        /// every engine cached here.
        /// </summary>
        private readonly ConcurrentDictionary<IPeripheralSettings, Engine> _engines = new ConcurrentDictionary<IPeripheralSettings, Engine>();
        /// <summary>
        /// Set by Execute from the last stage it was given; both become null after a stage that is
        /// not a SamplerStage. GetModeParameters reads them.
        /// </summary>
        private SamplerMode currentMode;
        private Settings currentSettings;

        /// <summary>
        /// The engine is created and cached before the ModeId check, so settings with no mode still
        /// leave an engine behind. The direct cast throws InvalidCastException for settings that
        /// are not Settings, while the as cast in the engine construction would pass null.
        /// </summary>
        public IEnumerable<IPanelStage> GetStages(IPeripheralSettings settings)
        {
            if (!_engines.TryGetValue(settings, out Engine engine))
            {
                _engines[settings] = engine = new Engine(settings as Settings, Communication, this);
            }
            if (string.IsNullOrEmpty(((Settings)settings).Internal.ModeId))
            {
                // Thrown when no mode is chosen; the message carries the vial number from the
                // settings.
                throw new Exception(string.Format(Resources.NotMethodSelected, settings.VialNumber));
            }
            return engine.GetStages();
        }

        /// <summary>
        /// The current mode and settings are recorded before the engine runs the stage. Any other
        /// kind of stage counts as an immediate success with nothing sent.
        /// </summary>
        public PeripheralStageExecutionResult Execute(IPanelStage stage)
        {
            SamplerStage samplerStage = stage as SamplerStage;
            currentMode = samplerStage?.Engine.GetMode();
            currentSettings = samplerStage?.Engine.Settings;
            if (samplerStage != null)
            {
                return samplerStage.Engine.Execute(stage);
            }
            else
            {
                return new PeripheralStageExecutionResult { Result = PeripheralExecutionResult.Success };
            }
        }

        /// <summary>
        /// Only TransferMethodToGC is acted on, by stopping the sequence; startChannel is not used.
        /// </summary>
        public void InformEvent(GCEvents ev, int startChannel)
        {
            if (ev == GCEvents.TransferMethodToGC)
            {
                AsSequenceStop();
            }
        }

        /// <summary>
        /// Starts every cached engine and sends nothing to the device itself.
        /// </summary>
        public void Start()
        {
            _engines.Values.ProcessAll(e => e.Start());
        }

        /// <summary>
        /// Order: a stop command to the autosampler, then a sequence stop, then every cached engine
        /// is stopped.
        /// </summary>
        public void Stop()
        {
            AsStop();
            AsSequenceStop();
            _engines.Values.ProcessAll(e => e.Stop());
        }

        internal void AsSequenceStop()
        {
            // Logs the current method name at debug level.
            EventsLogger.Debug(this, "Выполняю {0}", MethodInfo.GetCurrentMethod().Name);
            // Sends fixed numbers: sampler number 3 with control value 2. AsSequenceStart uses the
            // same sampler number with control value 3.
            SendPacket(new AsActionNotificationPacket { AutoSampler = (AutoSamplerNumber)3, ControlValue = 2 });
        }

        internal void AsSequenceStart()
        {
            SendPacket(new AsActionNotificationPacket { AutoSampler = (AutoSamplerNumber)3, ControlValue = 3 });
        }

        public void Pause()
        { }

        public void Resume()
        { }

        public void SetCalibration(AsCalibration calibration)
        {
            var packet = new AsCalibrationPacket { Calibration = calibration };
            SendPacket(packet);
        }

        /// <summary>
        /// Each packet is serialized from position 0 of the shared buffer, so its length is the
        /// stream Position. For example, a 6-byte packet gives a segment over _sendBuffer[0..5],
        /// which the encoder wraps. An encoder result with a null array is skipped without sending.
        /// The lock spans the whole batch, so packets from concurrent calls neither interleave nor
        /// overwrite the buffer mid-send.
        /// </summary>
        public void SendPacket(params IPacket[] packets)
        {
            lock (_sendSync)
            {
                foreach (var packet in packets)
                {
                    _sendStream.Position = 0;
                    _packetSerializer.Serialize(_sendStream, packet);
                    var data = _protocolEncoder.EncodePacket(new ArraySegment<byte>(_sendBuffer, 0, (int)_sendStream.Position));
                    if (data.Array != null)
                    {
                        RaiseDiagDataTx(data);
                        RaiseDiagDataTextTx(string.Join(" ", data.Array.Skip(data.Offset).Take(data.Count).Select(b => b.ToString("X2"))));
                        // A copy of exactly the encoded segment is written to the channel.
                        Communication.Channel.SendData(data.Array.Skip(data.Offset).Take(data.Count).ToArray());
                        EventsLogger.Info(this, "-->" + string.Join(" ", data.Array.Take(data.Count).Select(b => b.ToString("X2")).ToArray()));
                    }
                }
            }
        }

        public event Action<IPeripheralDevice, bool, string> OnMessage;

        protected virtual void RaiseOnMessage(bool isError, string message)
        {
            OnMessage?.Invoke(this, isError, message);
        }

        public Autosampler Autosampler => _autosampler;
        public const string IsBusyPropertyName = "IsBusy";
        private bool _isBusy;
        /// <summary>
        /// Raises a change under IsBusyPropertyName only through SetProperty.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set => this.SetProperty(ref _isBusy, value, IsBusyPropertyName);
        }
        public const string DeviceStatePropertyName = "DeviceState";
        private string _deviceState;
        /// <summary>
        /// Set by PacketReaded from each status notification that passes the CRC check.
        /// </summary>
        public string DeviceState
        {
            get => _deviceState;
            set => this.SetProperty(ref _deviceState, value, DeviceStatePropertyName);
        }

        /// <summary>
        /// Sends each packet the autosampler produces as its own SendPacket call, so each packet
        /// takes the lock separately.
        /// </summary>
        public void TransferConfig()
        {
            EventsLogger.Debug(this, "Выполняю {0}", MethodInfo.GetCurrentMethod().Name);
            Autosampler.TransferConfig().ProcessAll(p => SendPacket(p));
        }

        public void TransferMode()
        {
            EventsLogger.Debug(this, "Выполняю {0}", MethodInfo.GetCurrentMethod().Name);
            Autosampler.TransferMode().ProcessAll(p => SendPacket(p));
        }

        /// <summary>
        /// AsReset, AsStop and AsStart address the autosampler as Number minus one; for example,
        /// Number 1 gives sampler number 0.
        /// </summary>
        public void AsReset()
        {
            SendPacket(new AsActionNotificationPacket { AutoSampler = (AutoSamplerNumber)(Autosampler.Number - 1), ControlValue = (byte)RunningControl.Reset });
        }

        public void AsStop()
        {
            EventsLogger.Debug(this, "Выполняю {0}", MethodInfo.GetCurrentMethod().Name);
            SendPacket(new AsActionNotificationPacket { AutoSampler = (AutoSamplerNumber)(Autosampler.Number - 1), ControlValue = (byte)RunningControl.Stop });
        }

        public void AsStart()
        {
            EventsLogger.Debug(this, "Выполняю {0}", MethodInfo.GetCurrentMethod().Name);
            SendPacket(new AsActionNotificationPacket { AutoSampler = (AutoSamplerNumber)(Autosampler.Number - 1), ControlValue = (byte)RunningControl.Start });
        }        

        public event Action OnAlarm;
        protected virtual void RaiseOnAlarm()
        {
            OnAlarm?.Invoke();
        }

        /// <summary>
        /// Resets with the fixed sampler number 2 instead of one taken from the autosampler.
        /// </summary>
        public void AsResetPlate()
        {
            SendPacket(new AsActionNotificationPacket { AutoSampler = (AutoSamplerNumber)2, ControlValue = (byte)RunningControl.Reset });
        }

        /// <summary>
        /// The Rx events are raised from PacketReaded before the CRC check; the Tx events are
        /// raised from SendPacket after encoding and before the data is written.
        /// </summary>
        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataRx;
        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataTx;
        public event Action<IDiagnosticLogSupport, string> DiagDataTextRx;
        public event Action<IDiagnosticLogSupport, string> DiagDataTextTx;
        protected virtual void RaiseDiagDataRx(ArraySegment<byte> obj)
        {
            DiagDataRx?.Invoke(this, obj);
        }
        protected virtual void RaiseDiagDataTx(ArraySegment<byte> obj)
        {
            DiagDataTx?.Invoke(this, obj);
        }
        protected virtual void RaiseDiagDataTextRx(string obj)
        {
            DiagDataTextRx?.Invoke(this, obj);
        }
        protected virtual void RaiseDiagDataTextTx(string obj)
        {
            DiagDataTextTx?.Invoke(this, obj);
        }

        #region ISettingsExportSupport
        public event Action<ISettingsExportSupportDevice, string> OnDataToUI;
        /// <summary>
        /// Builds one JSON snapshot with the modes, the configuration parameters and the
        /// autosampler's A0 to W2 values for the UI.
        /// </summary>
        public string GetSettings()
        {
            var settings = new WelnovelUISettings
            {
                Modes = GetWelnovelModesEx(this.Modes),
                Configuration = GetWelnovelConfigEx(this.Configuration),
                Autosampler = GetAutosamplerForUI()
            };

            return Serializer.JsonSerializeToString(settings);
        }

        /// <summary>
        /// Each section is applied only when present, in this order: modes, configuration,
        /// autosampler values. A null result from parsing changes nothing.
        /// </summary>
        public void SetSettings(string settings)
        {
            var proxy = Serializer.JsonDeserializeFromString<WelnovelUISettings>(settings);
            if (proxy?.Modes != null)
            {
                SetModesFromUI(proxy.Modes);
            }

            if (proxy?.Configuration != null)
            {
                SetConfigFromUI(proxy.Configuration);
            }

            if (proxy?.Autosampler != null)
            {
                SetAutosamplerFromUI(proxy.Autosampler);
            }
        }

        /// <summary>
        /// Add, delete and refresh answer the UI through OnDataToUI; calibration and command
        /// requests send packets to the device. Any exception, including the one thrown for an
        /// unlisted command, is logged and swallowed.
        /// </summary>
        public void DataFromUI(string data)
        {
            try
            {
                var proxy = Serializer.JsonDeserializeFromString<WelnovelCommandProxy>(data);
                if (proxy == null)
                {
                    return;
                }

                switch (proxy.Command)
                {
                    case WelnovelCommand.AddMode:
                        AddModeExecute();
                        break;
                    case WelnovelCommand.DeleteMode:
                        RemoveModeExecute(proxy.Parameter);
                        break;
                    case WelnovelCommand.RefreshMode:
                        RefreshModeExecute(proxy.Parameter);
                        break;
                    case WelnovelCommand.RunCalibration:
                        var calibrationParameters = Serializer.JsonDeserializeFromString<CalibrationParameters>(proxy.Parameter);
                        if (calibrationParameters != null)
                        {
                            RunCalibrationExecute(calibrationParameters);
                        }
                        break;
                    case WelnovelCommand.RunCommand:
                        var commandParameters = Serializer.JsonDeserializeFromString<CommandParameters>(proxy.Parameter);
                        if (commandParameters != null)
                        {
                            RunCommandExecute(commandParameters);
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{0087AF92-4604-4F72-896F-1F44A3A1A205}");
            }
        }

        /// <summary>
        /// Returns true once the mode is parsed and applied. This includes a mode whose Id matches
        /// none of Modes, which SetModeFromUI ignores.
        /// </summary>
        public bool SetExtraneousMethod(string data)
        {
            try
            {
                var mode = Serializer.JsonDeserializeFromString<WelnovelModeEx>(data);
                if (mode == null)
                {
                    return false;
                }

                this.SetModeFromUI(mode);

                return true;
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{BF0C43C0-E0BC-4F23-83A5-44BE57420CE8}");
            }

            return false;
        }

        /// <summary>
        /// Returns the JSON form of the first mode with exactly this name, or null when none
        /// matches or an exception is logged.
        /// </summary>
        public string GetMethodByName(string name)
        {
            try
            {
                var mode = this.Modes.FirstOrDefault(m => m.Name == name);
                if (mode == null)
                {
                    return null;
                }

                return Serializer.JsonSerializeToString(this.GetWelnovelModeEx(mode));
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{4E628250-435A-4571-8F3E-E9B6C5F63937}");
            }

            return null;
        }

        /// <summary>
        /// Serializes the proxy to JSON before raising OnDataToUI.
        /// </summary>
        internal virtual void RaiseDataToUI(WelnovelCommandProxy data)
        {
            OnDataToUI?.Invoke(this, Serializer.JsonSerializeToString(data));
        }
        #endregion ISettingsExportSupport

        #region IModeConfigParamsPeripheralDevice
        /// <summary>
        /// Mode parameters come first, then configuration parameters.
        /// </summary>
        public IEnumerable<Param> GetModeConfig()
        {
            return GetModeParameters().Concat(GetConfigParameters());
        }

        /// <summary>
        /// Only configuration items whose Id matches a DeviceSetting parameter description are
        /// returned.
        /// </summary>
        private IEnumerable<Param> GetConfigParameters()
        {
            List<Param> configParams = new List<Param>();
            var configPInfos = _instrument.GetParamsByCategory(ParamCategory.DeviceSetting);
            if (!configPInfos.Any())
            {
                return configParams;
            }

            var temp = GetParameter(this.Configuration, configPInfos);
            if (temp.Any())
            {
                configParams.AddRange(temp);
            }

            return configParams;
        }

        /// <summary>
        /// Returns an empty list when there are no Mode descriptions or no current mode, for
        /// example before any SamplerStage has run. Vial number and volume come from the current
        /// settings and are added first, each only when a matching description exists and the value
        /// is non-zero; the mode's own items follow.
        /// </summary>
        private IEnumerable<Param> GetModeParameters()
        {
            List<Param> modeParams = new List<Param>();
            var modePInfos = _instrument.GetParamsByCategory(ParamCategory.Mode);
            if (!modePInfos.Any())
            {
                return modeParams;
            }

            var mode = this.currentMode;
            if (mode == null)
            {
                return modeParams;
            }

            var vialNumber = modePInfos.FirstOrDefault(pi => pi.Id.ParamId == "VialNumber");
            if (vialNumber != null && currentSettings.VialNumber != 0)
            {
                var t = CreateParam(vialNumber);
                t.Assigned = currentSettings.VialNumber;
                modeParams.Add(t);
            }
            var vol = modePInfos.FirstOrDefault(pi => pi.Id.ParamId == "Volume");
            if (vol != null && currentSettings.Volume != 0)
            {
                var t = CreateParam(vol);
                t.Assigned = currentSettings.Volume;
                modeParams.Add(t);
            }

            var temp = GetParameter(mode.Items, modePInfos);
            if (temp.Any())
            {
                modeParams.AddRange(temp);
            }


            return modeParams;
        }

        /// <summary>
        /// Output order follows the parameters collection; items without a description of the same
        /// Id are skipped, and so are all items when paramInfos is null.
        /// </summary>
        private IEnumerable<Param> GetParameter(ObservableCollection<ModeParameterBase> parameters, List<ParamInfo> paramInfos)
        {
            List<Param> list = new List<Param>();
            foreach (ModeParameterBase param in parameters)
            {
                var pInfo = paramInfos?.FirstOrDefault(pi => pi.Id.ParamId == param.Id);
                if (pInfo != null)
                {
                    var t = CreateParam(pInfo);
                    t.Assigned = param.GetValue<object>();
                    list.Add(t);
                }
            }

            return list;
        }

        private Param CreateParam(ParamInfo pInfo)
        {
            // The device number is looked up from the master for this device each time a parameter
            // is created.
            return new Param(pInfo.Id.DeviceId, Communication.Master.GetDeviceNumber(this), pInfo.Id.ParamId, pInfo);
        }
        #endregion

        #region Method
        /// <summary>
        /// Every value is passed as it is held; an enum goes out as its number.
        /// </summary>
        private WelnovelConfigEx GetWelnovelConfigEx(SamplerConfig config)
        {
            if (config == null)
            {
                return null;
            }

            var configEx = new WelnovelConfigEx();

            List<WelnovelParameter> parameters = new List<WelnovelParameter>();
            foreach (var parameter in config)
            {
                // Type is the name of the first generic argument of the parameter's runtime type;
                // for example, ConfigParameter<int> gives "Int32".
                var p = new WelnovelParameter
                {
                    Id = parameter.Id,
                    Name = parameter.Name,
                    IsEnabled = parameter.IsEnabled,
                    Value = parameter.GetValue<object>(),
                    Type = GetWelnovelParameterType(parameter.GetType()).Name
                };

                parameters.Add(p);
            }

            configEx.Parameters = parameters.ToArray();

            return configEx;
        }

        /// <summary>
        /// Each incoming value is matched to a configuration item by Id and converted to that
        /// item's generic argument type before being set.
        /// </summary>
        private void SetConfigFromUI(WelnovelConfigEx config)
        {
            if (config == null)
            {
                return;
            }

            foreach (var param in config.Parameters)
            {
                var p = Configuration.FirstOrDefault(i => i.Id == param.Id);
                if (p == null)
                {
                    return;
                }

                object value = GetValueFromUI(param.Value, Configuration.FirstOrDefault(i => i.Id == param.Id)?.GetType());
                p.SetValue<object>(value);
            }
        }

        /// <summary>
        /// A JSON number is read as a double and turned into text; any other JSON kind is read as a
        /// string; non-JSON values use ToString. The text is then parsed into the target type. For
        /// example, JSON 12 for a ConfigParameter&lt;int&gt; gives "12" and then 12. An enum is
        /// parsed by name or number, and a failed parse gives null. A type with no generic argument
        /// returns the value unchanged.
        /// </summary>
        private object GetValueFromUI(object paramValue, Type type)
        {
            string val = null;
            if (paramValue is JsonElement element)
            {
                if (element.ValueKind == JsonValueKind.Number)
                {
                    val = element.GetDouble().ToString();
                }
                else
                {
                    val = element.GetString();
                }
            }

            if (val == null)
            {
                val = paramValue.ToString();
            }

            var realType = GetWelnovelParameterType(type);
            if (realType == null)
            {
                return paramValue;
            }

            if (realType.IsEnum)
            {
                if (!Enum.TryParse(realType, val, out var value))
                {
                    return null;
                }
                return value;
            }
            return Convert.ChangeType(val, realType);
        }

        /// <summary>
        /// Returns null for a null type or one with no generic arguments, since GetGenericArguments
        /// then returns an empty array.
        /// </summary>
        private Type GetWelnovelParameterType(Type type)
        {
            if (type == null)
            {
                return null;
            }

            var genericArguments = type.GetGenericArguments();

            return genericArguments?.FirstOrDefault();
        }

        /// <summary>
        /// Null entries are skipped; each remaining mode is applied by SetModeFromUI.
        /// </summary>
        private void SetModesFromUI(WelnovelModeEx[] modes)
        {
            foreach (var mode in modes?.Where(mode => mode != null) ?? null!)
            {
                this.SetModeFromUI(mode);
            }
        }

        /// <summary>
        /// Only an existing mode with the same Id is changed: its name is replaced, then its
        /// parameters are updated by Id, and null parameters are skipped.
        /// </summary>
        private void SetModeFromUI(WelnovelModeEx mode)
        {
            if (mode == null)
            {
                return;
            }

            var existMode = this.Modes.FirstOrDefault(m => m.Id == mode.Id);
            if (existMode == null)
            {
                return;
            }

            existMode.Name = mode.Name;
            foreach (var param in mode.Parameters)
            {
                if (param == null)
                {
                    continue;
                }

                var existParam = existMode.Items.FirstOrDefault(p => p.Id == param.Id);
                if (existParam == null)
                {
                    return;
                }

                object value = this.GetValueFromUI(param.Value, existParam.GetType());
                existParam.SetValue<object>(value);
            }
        }

        /// <summary>
        /// A null Modes gives an empty array instead of null.
        /// </summary>
        private WelnovelModeEx[] GetWelnovelModesEx(Modes modes)
        {
            return modes?.Where(mode => mode != null).Select(mode => this.GetWelnovelModeEx(mode)).ToArray() ?? new WelnovelModeEx[0];
        }

        /// <summary>
        /// Maps the same fields as GetWelnovelConfigEx, plus the mode's Id and Name.
        /// </summary>
        private WelnovelModeEx GetWelnovelModeEx(SamplerMode mode)
        {
            if (mode == null)
            {
                return null;
            }

            WelnovelModeEx modeEx = new WelnovelModeEx();
            modeEx.Id = mode.Id;
            modeEx.Name = mode.Name;

            List<WelnovelParameter> parameters = new List<WelnovelParameter>();
            foreach (var parameter in mode.Items)
            {
                var p = new WelnovelParameter
                {
                    Id = parameter.Id,
                    Name = parameter.Name,
                    IsEnabled = parameter.IsEnabled,
                    Value = parameter.GetValue<object>(),
                    Type = GetWelnovelParameterType(parameter.GetType()).Name
                };

                parameters.Add(p);
            }

            modeEx.Parameters = parameters.ToArray();

            return modeEx;
        }

        /// <summary>
        /// The new mode is passed to CopyMode together with the autosampler, added to Modes, and
        /// sent back to the UI as JSON.
        /// </summary>
        private void AddModeExecute()
        {
            var mode = new SamplerMode();
            ModeHelper.CopyMode(Autosampler, mode);
            this.Modes.Add(mode);

            RaiseDataToUI(new WelnovelCommandProxy { Command = WelnovelCommand.AddMode, Parameter = Serializer.JsonSerializeToString(GetWelnovelModeEx(mode)) });
        }

        /// <summary>
        /// The last remaining mode is never removed: with one mode, the request is ignored and
        /// nothing is sent to the UI.
        /// </summary>
        private void RemoveModeExecute(string id)
        {
            var mode = this.Modes.FirstOrDefault(m => m.Id == id);
            if (mode == null)
            {
                return;
            }

            if (this.Modes.Count > 1)
            {
                this.Modes.Remove(mode);
                RaiseDataToUI(new WelnovelCommandProxy { Command = WelnovelCommand.DeleteMode, Parameter = mode.Id });
            }
        }

        /// <summary>
        /// Reapplies CopyMode with the autosampler onto the existing mode, then sends its updated
        /// JSON form to the UI.
        /// </summary>
        private void RefreshModeExecute(string id)
        {
            var mode = this.Modes.FirstOrDefault(m => m.Id == id);
            if (mode == null)
            {
                return;
            }

            ModeHelper.CopyMode(Autosampler, mode);

            RaiseDataToUI(new WelnovelCommandProxy { Command = WelnovelCommand.RefreshMode, Parameter = Serializer.JsonSerializeToString(this.GetWelnovelModeEx(mode)) });
        }

        /// <summary>
        /// Sends a calibration packet when isCalibration is set; otherwise sends a reset to the
        /// sampler number given in the parameters.
        /// </summary>
        private void RunCalibrationExecute(CalibrationParameters cp)
        {
            if (cp.isCalibration)
            {
                this.SetCalibration(cp.calibration);
            }
            else
            {
                this.SendPacket(new AsActionNotificationPacket { AutoSampler = cp.samplerNumber, ControlValue = (byte)RunningControl.Reset });
            }
        }

        private void RunCommandExecute(CommandParameters cp)
        {
            // The command type is sent as its byte value in the control field.
            this.SendPacket(new AsActionNotificationPacket { AutoSampler = cp.samplerNumber, ControlValue = (byte)cp.commandType });
        }

        /// <summary>
        /// Copies the nine A, B and W values from the autosampler into a plain object for JSON.
        /// </summary>
        private AutosamplerEx GetAutosamplerForUI()
        {
            var sampler = new AutosamplerEx();
            sampler.A0 = Autosampler.A0;
            sampler.A1 = Autosampler.A1;
            sampler.A2 = Autosampler.A2;
            sampler.B0 = Autosampler.B0;
            sampler.B1 = Autosampler.B1;
            sampler.B2 = Autosampler.B2;
            sampler.W0 = Autosampler.W0;
            sampler.W1 = Autosampler.W1;
            sampler.W2 = Autosampler.W2;

            return sampler;
        }

        /// <summary>
        /// Every public property of the incoming object is copied to the autosampler property with
        /// the same name. Names with no match are skipped by the null check.
        /// </summary>
        private void SetAutosamplerFromUI(AutosamplerEx sampler)
        {
            var properties = sampler.GetType().GetProperties();
            foreach (var property in properties)
            {
                Autosampler.GetType().GetProperty(property.Name)?.SetValue(Autosampler, property.GetValue(sampler));
            }
        }
        #endregion
    }
}
