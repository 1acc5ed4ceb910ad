/*
 * Keeps a local mirror of the instrument's parameters and keeps it in step in both directions over
 * one client. Incoming bytes run OnDataReceived, the frame processor, PacketReaded and
 * ProcessCommand, which finds or creates the Param under _commandSync and sets the property chosen
 * by the command's type while _updatingParam marks it; ProcessParam then updates the start-channel
 * stage, time and RunMethod waiters. Local edits run the other way: every Param added to Params is
 * subscribed, and OnParameterChanged turns a changed value into a command that WriteCommand frames
 * through the shared buffer. A timer pings the instrument and reopens a silent link, and nothing
 * is sent until Connect has attached a connected client.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Modes;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.CommonPM3;
using Rennodex.Panel.SimplePM3.Maintenance;
using Rennodex.Panel3.Maintenance;
using Command = Rennodex.Panel.CommonPM3.Command;
using Device = Rennodex.Panel.CommonPM3.Device;
using Param = Rennodex.Panel.Common.Param;
using ParamType = Rennodex.Panel.CommonPM3.ParamType;
using ParamWriter = Rennodex.Panel.CommonPM3.Helpers.ParamWriter;

namespace Rennodex.Panel.SimplePM3
{
    /// <summary>
    /// PM3 instrument: parameters travel as PM3 text commands (108's CommandSerializer) in frames (FrameProcessor) over TCP.
    /// The instrument sends all its parameters after connection and ends the list with N1CF; start channels are the
    /// devices "H" (Stage, CST = stage time in minutes, AnalysisTime, Start, Stop, RunMethod); device "N" takes the
    /// commands X (ping, answered by N1Ack), ReSendData, SC (save configuration) and RBT (reboot).
    /// </summary>
    public class Instrument : NotifyPropertyChanged, IMultipleStartSource, IMultipleStopSource, IMaintenanceSupportInstrument,
        IInstrumentSaveConfigSupport, IRebootSupport
    {
        /// <summary>
        /// TCP port of a PM3 instrument, taken when the connection parameters carry none (a search result has none).
        /// </summary>
        public const int DefaultPort = 2010;

        /// <summary>
        /// Name of the parameter description file handed to ParamInfoEngine by the constructor and
        /// again by RefreshParamInfos, unless a subclass overrides LoadParamInfos.
        /// </summary>
        private const string ParamInfosFileName = "PM3_ParamInfos_Rus.xml";
        /// <summary>
        /// Only this device's Version parameter feeds the Version property, in ProcessParam.
        /// </summary>
        private const string ChromatographDeviceId = "C";
        /// <summary>
        /// Commands of this device are never stored as parameters: ProcessCommand checks only for
        /// CF and returns.
        /// </summary>
        private const string CommandDeviceId = "N";
        /// <summary>
        /// For this device the device number is the 1-based start channel, which indexes _stage and
        /// _time as channel - 1.
        /// </summary>
        internal const string StartChannelDeviceId = "H";
        private const string AllParamsLoadedParamId = "CF";
        private const string PingParamId = "X";
        private const string ResendParamId = "ReSendData";
        private const string SaveConfigParamId = "SC";
        private const string RebootParamId = "RBT";
        private const string StageParamId = "Stage";
        /// <summary>
        /// Measured value in minutes: 1.5 becomes a TimeSpan of 90 seconds in SetTime.
        /// </summary>
        private const string StageTimeParamId = "CST";
        private const string AnalysisTimeParamId = "AnalysisTime";
        /// <summary>
        /// Start, Stop and RunMethod are sent as Config values counting 0..9 by
        /// SendStartChannelCommand.
        /// </summary>
        private const string StartParamId = "Start";
        private const string StopParamId = "Stop";
        private const string RunMethodParamId = "RunMethod";

        /// <summary>
        /// Ping period, and the silence after which the link is taken as lost and opened again.
        /// </summary>
        private const int PingInterval = 2000;
        /// <summary>
        /// Five ping periods: on a 2000 ms tick the reopen happens on the first tick after 10 s
        /// without data, so between 10 and 12 s after the last receive.
        /// </summary>
        private static readonly TimeSpan ReceiveTimeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Serializes setting a value from a command with the start-channel updates, so
        /// _updatingParam names only the one parameter being set at that moment.
        /// </summary>
        private readonly object _commandSync = new object();
        /// <summary>
        /// Reused for every outgoing frame; WriteCommand locks on this stream itself so concurrent
        /// writers cannot mix their commands.
        /// </summary>
        private readonly MemoryStream _writeBuffer = new MemoryStream(10 * 1024);
        /// <summary>
        /// Both parses incoming frames and builds outgoing packets; ConnectionConnected resets it
        /// before the new link's data arrives.
        /// </summary>
        private readonly FrameProcessor _frameProcessor;
        private readonly CommandSerializer _commandSerializer = new CommandSerializer();
        private readonly ParamWriter _paramWriter = new ParamWriter();
        private readonly ParamInfoEngine _paramInfoEngine;
        private readonly RefParamInfos _refParamInfos;
        /// <summary>
        /// Keyed by 1-based start channel; handles are kept and reused across RunMethod calls, and
        /// each one is Reset before its command goes out.
        /// </summary>
        private readonly ConcurrentDictionary<int, ManualResetEvent> _runMethodWaiters = new ConcurrentDictionary<int, ManualResetEvent>();
        private readonly Pm3MaintenanceManager _maintenanceManager;
        /// <summary>
        /// A System.Threading.Timer, so ticks run on pool threads and can overlap with receiving
        /// and sending.
        /// </summary>
        private readonly Timer _receiveTimer;

        /// <summary>
        /// Replaced by Connect(Client); the timer and WriteCommand copy it to a local first so a
        /// concurrent replacement cannot change it halfway through their checks.
        /// </summary>
        private Client _connection;
        private ConnectionParameters _connectionParams;
        /// <summary>
        /// Set while a value is written from a command or by SendStartChannelCommand;
        /// OnParameterChanged skips this one object so the value is not echoed back to the
        /// instrument.
        /// </summary>
        private Param _updatingParam;
        /// <summary>
        /// Updated on each received chunk and on connect; only the timer reads it.
        /// </summary>
        private DateTime _lastReceive;
        /// <summary>
        /// Starts with one channel and only grows, through EnsureChannel; index is channel - 1.
        /// </summary>
        private InstrumentStage[] _stage = new InstrumentStage[1];
        private TimeSpan[] _time = new TimeSpan[1];

        public Instrument()
        {
            // Params and ParamInfos must exist before RefParamInfos and ParamInfoEngine are built
            // from them.
            Params = new Params();
            ParamInfos = new ParamInfos();
            // A virtual call from the constructor: an override runs before the derived class's
            // constructor body, so it cannot rely on fields that body sets.
            LoadParamInfos(ParamInfos);
            _refParamInfos = new RefParamInfos(ParamInfos);
            _paramInfoEngine = new ParamInfoEngine(this);

            // Frames completed while Read runs are handed to PacketReaded on the same thread.
            _frameProcessor = new FrameProcessor { PacketReaded = PacketReaded };

            // Changes are seen at once, on the thread that makes them, so values set from a command are told apart.
            Params.CollectionChanged += ParamsCollectionChanged;

            _maintenanceManager = new Pm3MaintenanceManager(this);
            // The first tick comes one PingInterval after construction; ticks before Connect
            // return at once because _connection is still null.
            _receiveTimer = new Timer(ReceiveTimerTick, null, PingInterval, PingInterval);
        }

        #region Plugin-specific parts

        protected virtual void LoadParamInfos(ParamInfos paramInfos)
        {
            ParamInfoEngine.LoadParamInfos(paramInfos, ParamInfosFileName);
        }

        public virtual string PluginId => Plugin.ID;

        public InstrumentNamespace NameSpace => InstrumentNamespace.PM3;

        /// <summary>
        /// Fallback used by GetAnalysisTime and GetModeAnalysisTime when the AnalysisTime parameter
        /// has no Assigned value.
        /// </summary>
        protected virtual double GetDefaultAnalysisTime()
        {
            return 1;
        }

        /// <summary>
        /// The instrument began an analysis on the start channel.
        /// </summary>
        protected virtual void ChromatographStarted(int channel)
        {
            Started?.Invoke(this, new InstrumentMultiStartEventArgs(channel));
        }

        /// <summary>
        /// The instrument ended an analysis on the start channel.
        /// </summary>
        protected virtual void ChromatographStopped(int channel)
        {
            Stopped?.Invoke(this, new InstrumentMultiStartEventArgs(channel));
        }

        public virtual InstrumentMaintenance GetInstrumentMaintenance()
        {
            return new InstrumentMaintenance
            {
                Instrument = this,
                Operations = _maintenanceManager.Operations
            };
        }

        public virtual void Dispose()
        {
            // The timer goes first so no tick pings or reopens the link while it is being closed.
            _receiveTimer.Dispose();
            _maintenanceManager.Dispose();
            Params.CollectionChanged -= ParamsCollectionChanged;
            _connection?.Close();
        }

        #endregion

        /// <summary>
        /// True: the link is not checked for silence (the owner of the connection watches it).
        /// </summary>
        public bool NoReceiveTimer { get; set; }

        /// <summary>
        /// The date the time-based maintenance counts by; none while the instrument is not connected.
        /// </summary>
        public DateTime? CurrentDate => IsConnected ? DateTime.Now : null;

        /// <summary>
        /// Raised for every parameter a command of the instrument has set.
        /// </summary>
        public event Action<Param> ParamReceived;

        #region Connection

        public void Initialize(InstrumentSettings settings)
        {
            Settings = settings;
        }

        public InstrumentSettings Settings { get; private set; }

        public void Connect(string connection)
        {
            try
            {
                // When Deserialize throws, _connectionParams keeps its earlier value and the
                // exception is only logged, not thrown.
                _connectionParams = ConnectionParameters.Deserialize(connection);
                // A port of 0 or less, as in a search result, becomes DefaultPort: Port 0 connects
                // to 2010.
                var port = _connectionParams.Port > 0 ? _connectionParams.Port : DefaultPort;
                Connect(new ClientTcp(null) { Ip = new IPAddress(_connectionParams.Address), Port = port });
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{3C1B7E52-8D0A-4F6E-9B27-5A4E0D913C86}");
            }
        }

        public void Connect(Client connection)
        {
            // The old client's handlers are removed before Close, so its Disconnected does not
            // reach this instance; the state is reset explicitly below instead.
            if (_connection != null)
            {
                _connection.DataReceived1 -= OnDataReceived;
                _connection.Connected -= ConnectionConnected;
                _connection.Disconnected -= ConnectionDisconnected;
                _connection.ConnectionFailed -= ConnectionFailed;
                _connection.Close();
            }

            IsConnected = false;
            IsAllParamsLoaded = false;

            _connection = connection;
            _connection.DataReceived1 += OnDataReceived;
            _connection.Connected += ConnectionConnected;
            _connection.Disconnected += ConnectionDisconnected;
            _connection.ConnectionFailed += ConnectionFailed;

            // A client passed in already connected raises no Connected, so the handler is called
            // here to reset the frame processor and mark the instrument connected.
            if (_connection.IsConnected)
                ConnectionConnected(_connection, EventArgs.Empty);
            _connection.Open();
        }

        public void Disconnect()
        {
            _connection?.Close();
        }

        public bool IsConnected { get; private set; }

        public bool IsAllParamsLoaded { get; private set; }

        public event EventHandler ConnectedStateChanged;

        public event Action<IInstrument> AllParametersLoaded;

        public event Action<IInstrument> OnShutDown;

        public event Action<IInstrument> OnConnectionFailed;

        public event Action<IInstrument> OnDataCorrupted;

        private void ConnectionConnected(object sender, EventArgs e)
        {
            // Resetting _lastReceive matters: without it the first tick after reconnecting could
            // see the old silence and reopen the link again.
            _frameProcessor.Reset();
            _lastReceive = DateTime.UtcNow;
            IsConnected = true;
            ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ConnectionDisconnected(object sender, EventArgs e)
        {
            IsConnected = false;
            // Cleared so AllParametersLoaded fires again when the instrument sends its list after
            // the next connection ends with CF.
            IsAllParamsLoaded = false;
            ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ConnectionFailed(object sender, EventArgs e)
        {
            OnConnectionFailed?.Invoke(this);
        }

        /// <summary>
        /// Pings the instrument (it answers N1X with N1Ack) and opens the link again after ReceiveTimeout of silence.
        /// </summary>
        private void ReceiveTimerTick(object state)
        {
            try
            {
                var connection = _connection;
                // NoReceiveTimer stops the pings as well as the silence check.
                if (NoReceiveTimer || connection == null || !IsConnected)
                    return;

                if (DateTime.UtcNow - _lastReceive > ReceiveTimeout)
                {
                    EventsLogger.Info(this, "Нет данных от прибора {0} {1} с, переподключение", connection, ReceiveTimeout.TotalSeconds);
                    // The same client object is closed and reopened, so all handlers attached in
                    // Connect stay in place.
                    connection.Close();
                    connection.Open();
                    return;
                }

                // The ping is N1X with value 1; any answer bytes refresh _lastReceive through
                // OnDataReceived.
                WriteCommand(CreateCommand(CommandDeviceId, 1, PingParamId, ParamType.Sample, 1));
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{9E04A6D1-2F35-4B8C-A7E1-6D3C0B58F294}");
            }
        }

        #endregion

        #region Receiving

        private void OnDataReceived(ArraySegment<byte> data)
        {
            // Any bytes count as life, even a partial or corrupt frame, so only total silence
            // triggers a reopen.
            _lastReceive = DateTime.UtcNow;
            DiagDataRx?.Invoke(this, data);
            _frameProcessor.Read(data);
        }

        private void PacketReaded(ArraySegment<byte> frame)
        {
            if (frame.Array == null)
                return;

            // The last two bytes of the frame are its CRC.
            foreach (var command in _commandSerializer.ReadCommands(frame.Array.Take(frame.Count - 2).ToArray()))
            {
                // One failing command does not stop the rest of the frame.
                try
                {
                    ProcessCommand(command);
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{D2A95C03-6B1E-4E7F-8C40-1F7B3E9A5D62}");
                }

                // Raised for every command, including one whose processing threw and was logged.
                DiagDataTextRx?.Invoke(this, command.ToString());
            }
        }

        private void ProcessCommand(Command command)
        {
            if (command.Device.Id == CommandDeviceId)
            {
                if (command.Param.Id == AllParamsLoadedParamId)
                {
                    // Stays true until a disconnect or a new Connect clears it.
                    IsAllParamsLoaded = true;
                    AllParametersLoaded?.Invoke(this);
                }
                return;
            }

            Param param;
            // Finding or creating the parameter and setting its value happen together under the
            // lock, so SendStartChannelCommand cannot swap _updatingParam in between.
            lock (_commandSync)
            {
                param = GetOrCreateParam(command, (deviceId, number, paramId, info) => new Param(deviceId, number, paramId, info, this));
                if (param == null)
                    return;

                try
                {
                    _updatingParam = param;
                    SetParamValue(param, command);
                }
                finally
                {
                    // A failing command leaves later local edits of the parameter sent.
                    _updatingParam = null;
                }
            }

            // Runs outside the lock, so handlers may edit parameters or write commands; such edits
            // are sent because _updatingParam is null again.
            ProcessParam(param);
            ParamReceived?.Invoke(param);
        }

        private static object GetValue(Param param, Command command)
        {
            // A list comes back for a ProgInfo parameter or data with more than one item: items
            // [10, 20] give the list, [10] gives just 10.
            return param.Info is ProgInfo || command.Data.Items.Count > 1 ? command.Data.Items : command.Data.Item;
        }

        private void SetParamValue(Param param, Command command)
        {
            switch (command.Param.Type)
            {
                case ParamType.Sample:
                    param.Measured = GetValue(param, command);
                    break;
                case ParamType.Config:
                case ParamType.Regime:
                    param.Assigned = GetValue(param, command);
                    break;
                case ParamType.Target:
                    param.Controlled = GetValue(param, command);
                    break;
                case ParamType.Warning:
                    // Any value above zero marks the parameter wrong: 0 gives false, 2 gives true;
                    // text that is not a number throws and is logged by PacketReaded.
                    param.Wrong = Convert.ToDouble(command.Data.Item) > 0;
                    break;
                case ParamType.Counter:
                    param.Counter = Convert.ToInt32(command.Data.Item);
                    break;
                case ParamType.Info:
                    param.AllowableValue = GetValue(param, command);
                    break;
                case ParamType.Remove:
                    // Removal still passes through ProcessParam and ParamReceived afterwards, with
                    // the parameter no longer in Params.
                    RemoveParam(param);
                    break;
            }
        }

        private void ProcessParam(Param param)
        {
            if (param.Id.DeviceId == ChromatographDeviceId && param.Id.ParamId == "Version")
                Version = Convert.ToString(param.Measured ?? param.Assigned);

            if (param.Id.DeviceId != StartChannelDeviceId)
                return;

            var channel = param.Id.DeviceNumber;
            // Channels below 1 would index the arrays at -1, so they are ignored.
            if (channel < 1)
                return;

            switch (param.Id.ParamId)
            {
                case StageParamId:
                    // The measured integer is cast straight to InstrumentStage.
                    SetStage(channel, (InstrumentStage)ParamValueHelper.GetValue<int>(param, p => p.Measured));
                    break;
                case StageTimeParamId:
                    SetTime(channel, TimeSpan.FromMinutes(ParamValueHelper.GetValue<double>(param, p => p.Measured)));
                    break;
                case AnalysisTimeParamId:
                    // Reports the Assigned value through GetAnalysisTime, or the default when none
                    // is assigned yet.
                    AnalysisTimeChanged?.Invoke(this, channel, GetAnalysisTime(channel));
                    break;
                case RunMethodParamId:
                    // Any answer for RunMethod confirms it.
                    if (_runMethodWaiters.TryGetValue(channel, out var waiter))
                        waiter.Set();
                    break;
            }
        }

        /// <summary>
        /// Looks the parameter up by device id, device number and parameter id; a new one is built
        /// from a bare ParamInfo, given its real info by ParamInfoEngine, and then added, so
        /// Params.Add subscribes it before any value is set.
        /// </summary>
        private T GetOrCreateParam<T>(Command command, Func<string, int, string, ParamInfo, T> factory) where T : Param
        {
            try
            {
                var existed = Params[command.Device.Id, command.Device.Number, command.Param.Id];
                if (existed == null)
                {
                    // A removal of an unknown parameter creates nothing.
                    if (command.Param.Type == ParamType.Remove)
                        return null;

                    existed = factory(command.Device.Id, command.Device.Number, command.Param.Id,
                        new ParamInfo(command.Device.Id, command.Param.Id, new DeviceInfo(command.Device.Id, DeviceCategory.Simple, "")));
                    // The factory is passed on, so the engine builds any parameter it creates with
                    // the same type.
                    existed.Info = _paramInfoEngine.GetInfo(existed, Params, ParamInfos, _refParamInfos, factory);
                    existed.Owner = this;
                    // Adding raises CollectionChanged, which subscribes OnParameterChanged to the
                    // new parameter.
                    Params.Add(existed);
                }

                // A parameter of a different type under the same key makes this cast throw; the
                // catch logs it and returns null, which every caller treats as nothing to do.
                return (T)existed;
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, command.Device.Id + command.Device.Number + command.Param.Id + "{5F7C2E18-A94B-4D03-B6E2-8C1A0F4D7B35}");
                return null;
            }
        }

        #endregion

        #region Sending

        /// <summary>
        /// Keeps exactly the parameters in Params subscribed: removed items lose the handler, added
        /// ones gain it.
        /// </summary>
        private void ParamsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (var param in e.OldItems.OfType<Param>())
                    param.PropertyChanged -= OnParameterChanged;
            if (e.NewItems != null)
                foreach (var param in e.NewItems.OfType<Param>())
                    param.PropertyChanged += OnParameterChanged;
        }

        /// <summary>
        /// Values changed here (not by a command of the instrument) go to the instrument.
        /// </summary>
        private void OnParameterChanged(object sender, PropertyChangedEventArgs arg)
        {
            // Compared by reference, so only the one parameter being set from a command is
            // skipped; other parameters changed meanwhile are still sent.
            if (!(sender is Param param) || sender == _updatingParam)
                return;

            switch (arg.PropertyName)
            {
                case nameof(Param.Assigned):
                    // Assigned always goes back as Config, so a value that came in as Regime is
                    // returned as Config after a local edit.
                    SendParam(param, ParamType.Config);
                    break;
                case nameof(Param.Controlled):
                    SendParam(param, ParamType.Target);
                    break;
                case nameof(Param.Measured):
                    // The start channels are driven by Start, Stop and RunMethod only.
                    if (param.Id.DeviceId != StartChannelDeviceId)
                        SendParam(param, ParamType.Sample);
                    break;
            }
        }

        protected void SendParam(Param param, ParamType paramType)
        {
            try
            {
                // Errors in building or writing are logged, never thrown to the code that changed
                // the value.
                WriteCommand(_paramWriter.ToCommand(param, paramType));
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{0B6E3A94-7C21-4F5D-9E08-2D4B1A7C6F53}");
            }
        }

        /// <summary>
        /// Integer-as-string data is the default; only Reboot passes another data type.
        /// </summary>
        private static Command CreateCommand(string deviceId, int number, string paramId, ParamType paramType, object value,
            DataType dataType = DataType.IntegerAsString)
        {
            return new Command
            {
                Device = new Device { Id = deviceId, Number = number },
                Param = new CommonPM3.Param { Id = paramId, Type = paramType },
                Data = new Data { Type = dataType, Item = value }
            };
        }

        /// <summary>
        /// Commands written while there is no link are dropped.
        /// </summary>
        public void WriteCommand(params Command[] commands)
        {
            // The whole build-and-write holds the buffer lock, so packets from different threads
            // go out one at a time.
            lock (_writeBuffer)
            {
                try
                {
                    var connection = _connection;
                    if (connection == null || !connection.IsConnected)
                        return;

                    // The stream is reused, so position and length are cleared; otherwise bytes
                    // from the previous frame would stay in it.
                    _writeBuffer.Position = 0;
                    _writeBuffer.SetLength(0);
                    foreach (var command in commands)
                        _paramWriter.WriteCommand(command, _writeBuffer);

                    // When the writer produced no bytes for any command, no empty frame is sent.
                    if (_writeBuffer.Length == 0)
                        return;

                    // GetBuffer returns the whole underlying array, larger than the data, so Take
                    // limits it to Length.
                    var packet = _frameProcessor.CreatePacket(_writeBuffer.GetBuffer().Take((int)_writeBuffer.Length));
                    connection.Write(packet);

                    // The diagnostic events fire only after Write returned without throwing.
                    DiagDataTx?.Invoke(this, packet);
                    foreach (var command in commands)
                        DiagDataTextTx?.Invoke(this, command.ToString());
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{E81D4C07-3A9F-4B62-8D15-7F0E2C6A9B41}");
                }
            }
        }

        public virtual void ResendData()
        {
            WriteCommand(CreateCommand(CommandDeviceId, 1, ResendParamId, ParamType.Sample, 1));
        }

        /// <summary>
        /// The instrument keeps its current configuration (command N1SC).
        /// </summary>
        public void SaveConfigToInstrument()
        {
            WriteCommand(CreateCommand(CommandDeviceId, 1, SaveConfigParamId, ParamType.Sample, 1));
        }

        /// <summary>
        /// Command N1RBT.
        /// </summary>
        public void Reboot()
        {
            // Unlike the other N commands, reboot carries an empty string as String data instead
            // of the integer 1.
            WriteCommand(CreateCommand(CommandDeviceId, 1, RebootParamId, ParamType.Sample, string.Empty, DataType.String));
        }

        #endregion

        #region Start channels

        /// <summary>
        /// Returns the live array; EnsureChannel replaces it with a larger copy, so a reference
        /// kept by a caller does not see channels added later.
        /// </summary>
        public InstrumentStage[] Stage => _stage;

        public TimeSpan[] Time => _time;

        public int StartChannelsCount => _stage.Length;

        public event StageChangedEventHandler StageChanged;

        public event InstrumentMultiStartEventHandler Started;

        public event InstrumentMultiStartEventHandler SequenceStarted;

        public event InstrumentMultiStartEventHandler Stopped;

        public event InstrumentMultiStartEventHandler SequenceStopped;

        public event Action<int, TimeSpan> StageTimeChanged;

        public event Action<IInstrument, int, double> AnalysisTimeChanged;

        public event Action<IMultipleStopSource> StartChannelsCountChanged;

        /// <summary>
        /// Grows the per-channel arrays to hold the start channel (1-based).
        /// </summary>
        private void EnsureChannel(int channel)
        {
            // Example: channel 3 with one channel known resizes both arrays to 3; the new entries
            // keep their default values.
            if (channel <= _stage.Length)
                return;

            var stage = _stage;
            Array.Resize(ref stage, channel);
            var time = _time;
            Array.Resize(ref time, channel);
            // Both arrays are replaced before the event, so handlers see the new count in
            // StartChannelsCount.
            _time = time;
            _stage = stage;
            StartChannelsCountChanged?.Invoke(this);
        }

        private void SetStage(int channel, InstrumentStage stage)
        {
            EnsureChannel(channel);
            var old = _stage[channel - 1];
            // A repeat of the same stage raises nothing.
            if (old == stage)
                return;

            _stage[channel - 1] = stage;
            RaisePropertyChanged(nameof(Stage));
            StageChanged?.Invoke(this, new StageChangedEventArgs(channel, old, stage));

            // Entering InProgress counts as a start; leaving it for any other stage counts as a
            // stop, so InProgress to the next stage raises Stopped.
            if (stage == InstrumentStage.InProgress)
                ChromatographStarted(channel);
            else if (old == InstrumentStage.InProgress)
                ChromatographStopped(channel);
        }

        private void SetTime(int channel, TimeSpan time)
        {
            EnsureChannel(channel);
            // Unlike SetStage, this raises StageTimeChanged even when the time has not changed.
            _time[channel - 1] = time;
            StageTimeChanged?.Invoke(channel, time);
        }

        public bool IsOnAnalysis(int channel)
        {
            // Channels outside 1..StartChannelsCount are never on analysis, so no exception for an
            // unknown channel.
            return channel >= 1 && channel <= _stage.Length && _stage[channel - 1] == InstrumentStage.InProgress;
        }

        /// <summary>
        /// Sends a changed value of the start channel's command parameter, so the instrument sees a new command.
        /// </summary>
        private void SendStartChannelCommand(int startChannel, string paramId)
        {
            // Creates the command parameter if the instrument has not sent it yet, so the counter
            // has somewhere to live.
            var param = GetOrCreateParam(new Command
            {
                Device = new Device { Id = StartChannelDeviceId, Number = startChannel },
                Param = new CommonPM3.Param { Id = paramId }
            }, (deviceId, number, id, info) => new Param(deviceId, number, id, info, this));
            if (param == null)
                return;

            // Counts 0..9 so each command differs from the last one.
            var value = ((param.Assigned as int? ?? 0) + 1) % 10;
            // Example: Assigned 9 gives 0; an Assigned that is not a boxed int, such as a value
            // received as text, counts as 0 and gives 1.
            lock (_commandSync)
            {
                // Marked as updating so OnParameterChanged does not send a Config itself; the
                // explicit command below is the only one sent.
                _updatingParam = param;
                try
                {
                    param.Assigned = value;
                }
                finally
                {
                    _updatingParam = null;
                }
            }

            // Sent outside the lock; when there is no connected client it is dropped, but the
            // counter has already moved on.
            WriteCommand(CreateCommand(StartChannelDeviceId, startChannel, paramId, ParamType.Config, value));
        }

        public void Start(int startChannel)
        {
            SendStartChannelCommand(startChannel, StartParamId);
        }

        public virtual void Stop(int startChannel)
        {
            SendStartChannelCommand(startChannel, StopParamId);
        }

        /// <summary>
        /// One wait handle per start channel (index = channel - 1); the channel's one is set when the instrument answers RunMethod.
        /// </summary>
        public ManualResetEvent[] RunMethod(int startChannel)
        {
            // Grows the arrays first so the returned array also covers this channel.
            EnsureChannel(startChannel);
            var waiter = _runMethodWaiters.GetOrAdd(startChannel, c => new ManualResetEvent(false));
            // Reset before sending, so an answer to an earlier RunMethod cannot look like the
            // answer to this one.
            waiter.Reset();
            SendStartChannelCommand(startChannel, RunMethodParamId);

            // Handles for all channels 1..StartChannelsCount, created where missing; only this
            // channel's handle was reset.
            return Enumerable.Range(1, _stage.Length)
                .Select(c => _runMethodWaiters.GetOrAdd(c, n => new ManualResetEvent(false)))
                .ToArray();
        }

        public void SetAnalysisTime(int startChannel, double time)
        {
            var param = GetOrCreateParam(new Command
            {
                Device = new Device { Id = StartChannelDeviceId, Number = startChannel },
                Param = new CommonPM3.Param { Id = AnalysisTimeParamId }
            }, (deviceId, number, id, info) => new Param(deviceId, number, id, info, this));
            if (param == null)
                return;

            // Goes to the instrument through OnParameterChanged.
            param.Assigned = time;
            // Raised with the requested time whether or not the command could be sent.
            AnalysisTimeChanged?.Invoke(this, startChannel, time);
        }

        public double GetAnalysisTime(int startChannel)
        {
            var param = Params[StartChannelDeviceId, startChannel, AnalysisTimeParamId];
            // An AnalysisTime parameter that is unknown or not assigned yields
            // GetDefaultAnalysisTime.
            return param?.Assigned == null ? GetDefaultAnalysisTime() : ParamValueHelper.GetValue<double>(param, p => p.Assigned);
        }

        public double GetModeAnalysisTime(string modeXml, int startChannel)
        {
            var param = LoadModeParams(modeXml)?[StartChannelDeviceId, startChannel, AnalysisTimeParamId];
            return param?.Assigned == null ? GetDefaultAnalysisTime() : ParamValueHelper.GetValue<double>(param, p => p.Assigned);
        }

        #endregion

        #region Parameters and modes

        public Params Params { get; private set; }

        public ParamInfos ParamInfos { get; private set; }

        public void RefreshParamInfos()
        {
            LoadParamInfos(ParamInfos);

            // Iterates a copy, so Params may change while new infos are assigned.
            foreach (var param in Params.ToArray())
            {
                param.Info = _paramInfoEngine.GetInfo(param, Params, ParamInfos, _refParamInfos, (s, i, p, info) => new Param(s, i, p, info, this));
            }
        }

        public virtual void RunConfig()
        {
        }

        public T AddParam<T>(string deviceId, int number, string paramId, Func<string, int, string, ParamInfo, T> factory) where T : Param
        {
            // The command carries no parameter type; an existing parameter of another type than T
            // makes GetOrCreateParam log and return null.
            return GetOrCreateParam(new Command
            {
                Device = new Device { Id = deviceId, Number = number },
                Param = new CommonPM3.Param { Id = paramId }
            }, factory);
        }

        public void RemoveParam(Param param)
        {
            if (param == null)
                return;

            // Removal raises CollectionChanged, which unsubscribes OnParameterChanged, so later
            // edits of the removed object are not sent.
            Params.Remove(param);
        }

        public string GetModeText => ModeHelper.GetModeText(Params);

        public string GetModeXml(ModeType modeType)
        {
            // The instrument's Version, set from the C device's Version parameter, goes into the
            // mode text together with PluginId.
            return ModeHelper.GetModeXml(modeType, type => ModeHelper.GetParamsForMode(Params, modeType), PluginId, Version);
        }

        public void SetModeXml(ModeType modeType, string xml)
        {
            ModeHelper.SetModeXml(this, modeType, xml, LoadParamInfos);
        }

        public string CheckMode(ModeType modeType, string xml, int startChannel)
        {
            return ModeHelper.CheckMode(this, modeType, xml, startChannel, (a, b) => null);
        }

        public Params LoadModeParams(string xml)
        {
            return null;
        }

        public IInstrumentUnits Units { get; set; }

        public object Tag { get; set; }

        public string Version { get; private set; }

        public string Model { get; set; }

        /// <summary>
        /// Set only by Connect(string); connecting with Connect(Client) leaves whatever serial was
        /// there before.
        /// </summary>
        public string SerialNumber => _connectionParams?.Serial;

        public IEnumerable<UnitVersion> GetVersions()
        {
            yield break;
        }

        #endregion

        #region IDiagnosticLogSupport

        /// <summary>
        /// Raw received bytes, raised before frame parsing, so they include partial and corrupt
        /// frames.
        /// </summary>
        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataRx;

        /// <summary>
        /// Whole outgoing packets as written, frame bytes included.
        /// </summary>
        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataTx;

        public event Action<IDiagnosticLogSupport, string> DiagDataTextRx;

        public event Action<IDiagnosticLogSupport, string> DiagDataTextTx;

        #endregion
    }
}
