/*
 * Presents a liquid autosampler as a chromatograph device that talks to the instrument over a TCP
 * connection. Outgoing traffic goes through a queue. Diagnostic and the initialization timer
 * enqueue frames built by the data manager's processing layer. NeedData, called by the connection,
 * dequeues one frame per call, encodes it and writes it. Incoming bytes go through DataReceived,
 * which cuts them into frames, hands them to the parser and logs the model status that results.
 * The panel exchanges state through the string parameter C, whose getter and setter call into the
 * same data manager.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Timers;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Primitives;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler.LASDataManager2;
using Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler.LASDataManager2.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Properties;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Timer = System.Timers.Timer;


namespace Rennodex.VirtualChromatograph.Rennodex.LiquidAutoSampler
{
    /// <summary>
    /// The one DataManager instance ties the panel, the parser and the outgoing queue together: its
    /// model sections supply the panel parameters and receive the parsed frames.
    /// </summary>
    class Device : Common.Interfaces.ILcAutosamplerDevice, Common.Interfaces.ILcExtStartDevice, Common.Interfaces.ILcRemoteDevice, Common.Interfaces.ILcPassiveDevice, Common.Interfaces.ILcDevice, INotifyPropertyChanged, Common.Interfaces.ILcDiagnosticSupport, Common.Interfaces.ILcAnalysisTimeSubscriber, Common.Interfaces.ILcChromatographStageSubscriber
    {
        /// <summary>
        /// Reported to the panel through PeripheryID; it differs from paramInfoId, which Id
        /// returns.
        /// </summary>
        internal const string id = "LiquidEthernetAutosampler";
        readonly FlatParams _params;
        readonly Common.Interfaces.ILcConnection _iLcConnection;
        private Helpers.TcpConnection _connection;
        readonly Timer _timerForInitialization;
        private readonly PacketSerializer _packetSerializer;
        private readonly IPacket[] _packets;
        private int _lastCommand;

        const string paramInfoId = "Rennodex.LiquidAutosampler";
        int defaultPort = 4242;
        readonly object _syncReceive = new object();
        LASDataManager2.DataManager _dataManager = new DataManager();
        LogWriter logWriter = new LogWriter();
        /// <summary>
        /// Bytes left over after the last frame of a receive; DataReceived puts them in front of
        /// the next chunk, so the field starts empty.
        /// </summary>
        byte[] _dataTale = new byte[0];

        public Device()
        {
            // The connection's events drive all traffic: Connected starts initialization polling,
            // NeedData pulls outgoing frames and DataReceived pushes incoming bytes.
            _connection = new Helpers.TcpConnection { Ip = new IPAddress(new byte[] { 10, 10, 10, 150 }), Port = defaultPort };
            _connection.Connected += Connected;
            _connection.Disconnected += Disconnected;
            _connection.DataReceived += DataReceived;
            _connection.NeedData += NeedData;
            _iLcConnection = _connection;
            // The parameter set is built from this object and four sections of the autosampler
            // model, all owned by _dataManager, under the value of Id.
            _params = new FlatParams(new object[] { this, _dataManager.CommandProcessor.Processing.AutoSamplerModel.Initialization, _dataManager.CommandProcessor.Processing.AutoSamplerModel.Status, _dataManager.CommandProcessor.Processing.AutoSamplerModel.DiagnosticResults, _dataManager.CommandProcessor.Processing.AutoSamplerModel.Service }, Id);
            // Changes to model frames reach the panel as one "C" notification through
            // ParameterChanged; the C setter detaches this handler while it applies panel data.
            _params.ParameterChanged += ParameterChanged;
            // Created stopped with a 3000 ms interval; Connected attaches DataToSampler and starts
            // it.
            _timerForInitialization = new Timer(3000);
        }

        /// <summary>
        /// Only the initialization timer is released at finalization.
        /// </summary>
        ~Device()
        {
            _timerForInitialization.Dispose();
        }
        #region Client
        /// <summary>
        /// Called by the connection with the stream to write to. Sends at most one queued command
        /// per call, so several enqueued commands go out over successive calls, and an empty queue
        /// writes nothing. Exceptions are logged to the communication log and not rethrown to the
        /// connection.
        /// </summary>
        void NeedData(Stream stream)
        {
            try
            {
                if (_dataManager.CommandProcessor._commandQueue1.Count == 0)
                    return;

                using (var memory = new MemoryStream())
                using (var writer = new BinaryWriter(memory))
                {
                    CommandStructure command;
                    _dataManager.CommandProcessor._commandQueue1.TryDequeue(out command);
                    memory.Write(command.Command, 0, command.Command.Length);

                    // The raw command bytes are wrapped by PacketDecoder.EncodePacket before
                    // writing; the log shows the encoded bytes and the command's name.
                    var result = PacketDecoder.EncodePacket(memory);
                    stream.Write(result, 0, result.Length);
                    logWriter.Logger(SamplerLogFileType.Communication, "LAS::NeedData::OutputData => " + BitConverter.ToString(result) + " // " + command.Name, SamplerLogType.Info);
                }
            }
            catch (Exception exception)
            {
                logWriter.Logger(SamplerLogFileType.Communication, "LAS::NeedData => " + exception.Message, SamplerLogType.Error);
            }
        }

        /// <summary>
        /// Runs under _syncReceive, so overlapping receives cannot interleave their use of
        /// _dataTale. The whole stream is read and added after the previous leftover before frames
        /// are cut.
        /// </summary>
        void DataReceived(Stream stream)
        {
            lock (_syncReceive)
            {
                try
                {
                    var data = new byte[stream.Length];
                    stream.Read(data, 0, data.Length);
                    data = _dataTale.Concat(data).ToArray();
                    MemoryStream memory = new MemoryStream(data);
                    // Frames are taken from the combined buffer; whatever remains after ReadFrames
                    // becomes the new leftover and is carried into the next call instead of being
                    // parsed now.
                    memory.SeekTo(192);
                    var frames = memory.ReadFrames(193);
                    _dataTale = memory.ReadToEnd();
                    // With no frame yet, nothing is parsed or logged; the leftover still holds the
                    // bytes for the next call.
                    if (frames.Length == 0)
                        return;

                    logWriter.Logger(SamplerLogFileType.Communication, "LAS::DataReceived::InputData => " + BitConverter.ToString(frames), SamplerLogType.Info);
                    // Parsing updates the shared AutoSamplerModel; the status fields logged below
                    // are read back from it after parsing.
                    _dataManager.CommandProcessor.Processing.ParseDataFromBuffer(frames);
                    var x = _dataManager.CommandProcessor.Processing.AutoSamplerModel;

                    logWriter.Logger(SamplerLogFileType.Communication, "LAS::DataReceived::SamplerState => Stage: " + (Enum.GetName(typeof(MethodStage), x.Status.DeviceStage)) + "//State: " + Enum.GetName(typeof(SamplerStateId), x.Status.DeviceState) + "//OperationFlag: " + x.Status.OperationFlag + "//OperationStatus: " + x.Status.OperationStatus + "//ErrorCode: " + x.Status.DeviceError + "->" + ErrorConverter.Convert(x.Status.DeviceError), SamplerLogType.Info);
                }
                catch (Exception exception)
                {
                    logWriter.Logger(SamplerLogFileType.Communication, "LAS::DataReceived => " + exception.Message, SamplerLogType.Error);
                }
            }
        }

        /// <summary>
        /// Only changes raised by frame objects are passed on, each as a change notification for
        /// the composite C parameter.
        /// </summary>
        void ParameterChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is IFrame))
                return;

            RaisePropertyChanged("C");
        }

        /// <summary>
        /// Each connect attaches DataToSampler to the timer and starts it.
        /// </summary>
        private void Connected(object sender, EventArgs e)
        {
            _timerForInitialization.Elapsed += DataToSampler;
            _timerForInitialization.Start();
            logWriter.Logger(SamplerLogFileType.Communication, "LAS::Connected", SamplerLogType.Info);
        }

        /// <summary>
        /// Timer tick. While the model reports a DeviceType other than 1, an information request is
        /// queued for NeedData to send, so the request repeats every 3 s. Once DeviceType reads 1
        /// the timer stops and no further ticks come until it is started again.
        /// </summary>
        void DataToSampler(object sender, ElapsedEventArgs e)
        {
            if (_dataManager.CommandProcessor.Processing.AutoSamplerModel.Initialization.DeviceType != 1)
            {
                byte[] dataToSampler = _dataManager.CommandProcessor.Processing.InfoRequestFrameBuilder();
                _dataManager.CommandProcessor._commandQueue1.Enqueue(new CommandStructure(dataToSampler, "Initialization"));
            }
            else
            {
                _timerForInitialization.Stop();
            }
        }

        private void Disconnected(object sender, EventArgs e)
        {
            logWriter.Logger(SamplerLogFileType.Communication, "Disconnected", SamplerLogType.Info);
        }
        #endregion
        #region Implementation of Common.Interfaces.ILcDevice
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        public string Id
        {
            get { return paramInfoId; }
        }

        public string Name
        {
            get { return Resources.AutoLiquidSampler; }
        }
        public FlatParams Parameters
        {
            get { return _params; }
        }

        /// <summary>
        /// OnExternalStart subscribers run synchronously before the log line is written.
        /// </summary>
        public void StartAnalysis()
        {
            RaiseOnExternalStart();
            logWriter.Logger(SamplerLogFileType.PluginWork, "LAS::StartAnalysis", SamplerLogType.Info);
        }

        public void StopAnalysis()
        {
        }

        public void RunMethod()
        {
        }

        public bool IsReady { get { return true; } }
        public Common.Interfaces.ILcConnection Connection { get { return _iLcConnection; } }
        public string Serial { get { return null; } }

        public event EventHandler OnExternalStart;
        protected virtual void RaiseOnExternalStart()
        {
            var handler = OnExternalStart;
            if (handler != null) handler(this, EventArgs.Empty);
        }
        #endregion
        #region model
        [MeasuredParameter(Alias = "PeripheryID")]
        public string PeripheryID
        {
            get { return id; }
        }

        /// <summary>
        /// Composite panel parameter. Getter and setter lock on this object, so a read cannot
        /// interleave with an update. The setter detaches ParameterChanged, so frame changes made
        /// while DataFromPanel applies the value do not each raise "C". When DataFromPanel returns
        /// true, no notification is raised; otherwise exactly one "C" notification is raised. The
        /// finally block reattaches the handler even if DataFromPanel throws.
        /// </summary>
        [ModeParameter(Alias = "C")]
        public string C
        {
            get
            {
                lock (this)
                {
                    return _dataManager.DataToPanel();
                }
            }
            set
            {
                lock (this)
                {
                    try
                    {
                        _params.ParameterChanged -= ParameterChanged;
                        if (_dataManager.DataFromPanel(value))
                            return;
                        RaisePropertyChanged("C");
                    }
                    finally
                    {
                        _params.ParameterChanged += ParameterChanged;
                    }
                }
            }
        }
        #endregion
        #region Implementation of Common.Interfaces.ILcDiagnosticSupport
        /// <summary>
        /// The diagnostics frame is sent on a later NeedData call, behind any commands already
        /// queued.
        /// </summary>
        public void Diagnostic()
        {
            byte[] diagnosticFrame = _dataManager.CommandProcessor.Processing.DiagnosticsFrameBuilder();
            _dataManager.CommandProcessor._commandQueue1.Enqueue(new CommandStructure(diagnosticFrame, "Diagnostics"));
            logWriter.Logger(SamplerLogFileType.Communication, "LAS::Diagnostics => Request", SamplerLogType.Info);
        }
        #endregion

        /// <summary>
        /// The cast to UInt16 drops the fraction, so 12.7 becomes 12.
        /// </summary>
        public void SetAnalysisTime(double value)
        {
            _dataManager.CommandProcessor.Processing.AutoSamplerModel.Mode.AnalysisTime = (UInt16)value;
        }

        /// <summary>
        /// Stored as a byte in the model's chromatograph state.
        /// </summary>
        public void SetStage(int stage)
        {
            _dataManager.CommandProcessor.Processing.AutoSamplerModel.ChromatographState.ChromState = (byte)stage;
        }
    }
}
