/*
 * Drives a photodiode array detector over TCP. Outgoing commands are serialized into an in-memory
 * queue and handed to the connection one per NeedData call. Incoming bytes are cut into fixed
 * 824-byte frames, parsed by header code and routed either into MeasuredData or into the shared
 * packet objects. The packet objects, this device and MeasuredData are exposed together as one
 * FlatParams set, and a change to one of their properties is turned by ParameterChanged into a
 * write packet for the instrument. On connect, a one-second timer waits for the connect packet to
 * report a positive Count and then sends a fixed nine-step start-up sequence; the _sync lock and
 * the _isUpdatingFromDevice flag keep values read from the device from being echoed back as
 * writes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Rennodex.Panel.Common.Communication;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Helpers;
using Timer = System.Threading.Timer;
using Rennodex.VirtualChromatograph.CALNOREN.Properties;
using TcpConnection = Rennodex.VirtualChromatograph.Rennodex.Helpers.TcpConnection;
using ReaderWrapper = Rennodex.VirtualChromatograph.CALNOREN.Helpers.ReaderWrapper;
using WriterWrapper = Rennodex.VirtualChromatograph.CALNOREN.Helpers.WriterWrapper;
using Rennodex.Converter.Logger;
using System.Diagnostics;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    internal class Device : NotifyPropertyChanged, ILcRemoteDevice, ILcPassiveDevice, ILcDevice, ILcExtStartDevice, ILcDiagnosticSupport, ILcStandBySupport, ILcDiagnosticsLogSupport, ILcLeakControlDevice
    {
        /// <summary>
        /// Created lazily by the Connection getter, which the constructor calls first when it
        /// subscribes to the connection events.
        /// </summary>
        TcpConnection _connection;
        public const string ID = "OKFHPLCPhotoDiodeArrayDetector";

        public event EventHandler OnExternalStart;

        public MeasuredData MeasuredData { get; private set; }

        /// <summary>
        /// Assigned in the constructor rather than here because it is built with a reference to
        /// this device.
        /// </summary>
        readonly StatusInfoPacket _statusInfoPacket;
        readonly ConnectPacket _connectPacket = new ConnectPacket();
        readonly ParametersPacket _parametersPacket = new ParametersPacket();
        readonly CommandPacket _commandPacket = new CommandPacket(CommandPacket.Mode.None);
        readonly DiagnosticPacket _diagPacket = new DiagnosticPacket();
        readonly MarkOutPacket _markOutPacket = new MarkOutPacket(MarkOutPacket.Command.Off);
        /// <summary>
        /// A new timer is created on every connect and disposed on disconnect; its callback drives
        /// the start-up sequence in OnTimer.
        /// </summary>
        Timer _tmr;
        /// <summary>
        /// Length of an unfinished frame held at the start of _inBuffer; 0 means the next read
        /// starts a fresh frame.
        /// </summary>
        int _prevBytesRead;

        /// <summary>
        /// Holds exactly one frame; a frame is parsed only after all 824 bytes have been read into
        /// it.
        /// </summary>
        readonly byte[] _inBuffer = new byte[824];

        /// <summary>
        /// Shared packet objects: frames with an unrecognised header code are read into each of
        /// them, and ParameterChanged reads their current values when building write packets.
        /// </summary>
        readonly IPDAPacket[] _packets;
        readonly FlatParams _params;
        /// <summary>
        /// True only while ConnectionDataReceived processes a chunk under _sync, so property
        /// changes raised by parsing are not sent back to the device.
        /// </summary>
        bool _isUpdatingFromDevice;
        /// <summary>
        /// Step of the start-up sequence: 0 to 8 select the next packet to send, and 9 means the
        /// sequence has finished.
        /// </summary>
        int _isInitPacketsSent;

        /// <summary>
        /// FIFO of already serialized outgoing packets; each stream is disposed after
        /// ConnectionNeedData copies it out.
        /// </summary>
        readonly Queue<Stream> _packetsQueue = new Queue<Stream>();
        readonly object _sync = new object();

        #region Параметры прибора

        [ConfigParameterAttribute(Alias = "CountPerScan")]
        public int CountPerScan
        {
            // Fixed at 800 whatever StartScan and EndScan are set to.
            get { return 800; }
        }

        /// <summary>
        /// The scan range defaults to 190 to 950.
        /// </summary>
        float _startScan = 190.0f;
        [ConfigParameterAttribute(Alias = "StartScan")]
        public float StartScan
        {
            get { return _startScan; }
            set { SetProperty(ref _startScan, value); }
        }

        float _endScan = 950.0f;
        [ConfigParameterAttribute(Alias = "EndScan")]
        public float EndScan
        {
            get { return _endScan; }
            set { SetProperty(ref _endScan, value); }
        }

        string _fixedChannels = string.Empty;
        [ModeParameterAttribute(Alias = "FixChannels")] 
        public string FixChannels
        {
            get { return _fixedChannels; }
            set { SetProperty(ref _fixedChannels, value); }
        }
       

        #endregion параметры

        public Device()
        {
            // MeasuredData must exist before the FlatParams set is built, because it is one of the
            // objects passed to it.
            MeasuredData = new MeasuredData();

            // Must be created before GetPackets runs; that method reads this field, and a null
            // field would put null into _packets.
            _statusInfoPacket = new StatusInfoPacket(this);

            _packets = GetPackets();

            // The parameter set covers every packet in _packets plus this device and MeasuredData.
            var objects = new List<object>(_packets){this, MeasuredData};

            // GetItemId supplies each object's id; objects that are not IComposite get null.
            _params = new FlatParams(objects, Id, GetItemId,true);
            _params.ParameterChanged += ParameterChanged;

            ((TcpConnection)Connection).Connected += ConnectedToDevice;
            ((TcpConnection)Connection).DataReceived += ConnectionDataReceived;
            ((TcpConnection)Connection).NeedData += ConnectionNeedData;
            ((TcpConnection)Connection).Disconnected += OnDeviceDisconnected;
        }

        /// <summary>
        /// Starts at -1 so that the first CheckSatus call is processed for any other status value.
        /// </summary>
        private int _oldValue  = -1;

        void OnDeviceDisconnected(object sender, EventArgs e)
        {
            try
            {
                // If a disconnect comes before any connect, _tmr is still null; the resulting
                // NullReferenceException is caught and logged here.
                _tmr.Dispose();
            }
            catch (Exception error)
            {
                EventsLogger.Error(this, error, "Dispose timer");
            }
        }

        void EnqueuePacket(params IPDAPacket[] packets)
        {
            // Takes _sync so that enqueuing waits for a frame being parsed; DequeuePacket takes
            // only the queue lock, so the sending side never waits on a parse.
            lock (_sync)
            {
                lock (_packetsQueue)
                {
                    foreach (var packet in packets)
                    {
                        // сохраняем сначала в памяти (надеюсь что это будет работать быстрее чем irectrect storage)
                        var ms = new MemoryStream();
                        // Serialized immediately, so the queued bytes hold the values the packet
                        // had at enqueue time, whatever changes afterwards.
                        packet.Serialize(new WriterWrapper(new BinaryWriter(ms)));
                        _packetsQueue.Enqueue(ms);

                        var code = packet.Code;
                        // Logs only a text summary; the byte segment passed is always empty, and
                        // length is the serialized size.
                        RaiseTx(new ArraySegment<byte>(new byte[0]), string.Format("send {0:X2}, size={1}, start={2}, length={3}...", code, packet.DataSize, packet.DataStart, ms.Length));
                    }
    
                }
            }
        }

        Stream DequeuePacket()
        {
            lock (_packetsQueue)
            {
                // With an empty queue null is returned, and ConnectionNeedData writes nothing to
                // the stream.
                if (_packetsQueue.Count == 0)
                    return null;

                return _packetsQueue.Dequeue();
            }
        }

        // функция возвращения идентификатора объекта
        string GetItemId(object item)
        {
            var composite = item as IComposite;
            if (composite == null)
                return null;

            return composite.Id;
        }

        protected virtual void ConnectionNeedData(Stream stream)
        {
            var packet = DequeuePacket();
            if (packet == null)
                return;

            // Writing left the position at the end, so it is rewound before copying.
            packet.Position = 0;
            packet.CopyTo(stream);
            // Each stream is sent once and then disposed; packets queued together go out in order,
            // one per NeedData call.
            packet.Dispose();
        }

        void _parse()
        {
            // Parses the whole 824-byte buffer, which the callers fill completely before calling.
            var ms = new MemoryStream(_inBuffer);
            var reader = new ReaderWrapper(new BinaryReader(ms));

            var headerPacket = new HeaderPacket();
            reader.BaseReader.BaseStream.Position = 0;
            // Every frame begins with the header, so it is read from position 0 to get the code
            // and the data range.
            headerPacket.Serialize(reader);

            // The logged length is always 824, since the stream wraps the fixed buffer.
            RaiseRx(new ArraySegment<byte>(new byte[0]), string.Format("recv {0:X2}, size={1}, start={2}, length={3}...", headerPacket.Code, headerPacket.DataSize, headerPacket.DataStart, ms.Length));

            switch (headerPacket.Code)
            {
                // Codes 3, 1 and 5 carry intensity data for the range given by DataStart and
                // DataSize.
                case 3:
                case 1:
                case 5:
                    MeasuredData.FillPdaIntensity(reader, headerPacket.DataStart, headerPacket.DataSize);
                    break;

                // Codes 6, 4 and 2 carry absorbance data for the range given in the header.
                case 6:
                case 4:
                case 2:
                    MeasuredData.FillPdaAbsorbance(reader, headerPacket.DataStart, headerPacket.DataSize);
                    break;

                // Code 50 is read by FillMwAbsorbance without any header range.
                case 50:
                    MeasuredData.FillMwAbsorbance(reader);
                    break;

                default:
                    // Any other code is offered to every shared packet, in the order of _packets,
                    // to read as it sees fit.
                    foreach (var packet in _packets)
                    {
                        // Rewound before each packet, because the previous packet's read moved the
                        // position.
                        reader.BaseReader.BaseStream.Position = 0;
                        packet.Serialize(reader);
                    }
                    break;
            }
        }

        void ParseFrame()
        {
            try
            {
                // Exceptions are logged and swallowed, so one bad frame does not stop the
                // remaining frames of the same chunk from being read.
                _parse();
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "Parse frame");
            }
        }

        protected virtual void ConnectionDataReceived(Stream inStream)
        {
            lock (_sync)
            {
                try
                {
                    // Set inside the _sync lock; ParameterChanged takes the same lock, so on this
                    // thread it sees true and skips, and other threads wait until parsing ends.
                    _isUpdatingFromDevice = true;

                    try
                    {

                        // в случае неоконченного прочтения продолжем чиать из оставшегося
                        if (_prevBytesRead > 0)
                        {
                            // читаем окончание; a read still short of the frame is kept for the next call
                            _prevBytesRead += inStream.Read(_inBuffer, _prevBytesRead, _inBuffer.Length - _prevBytesRead);
                            // This return still runs the finally block, which clears the flag; the
                            // partial length stays stored for the next call.
                            if (_prevBytesRead < _inBuffer.Length)
                                return;
                            // The stored partial frame is now complete, so it is parsed before new
                            // frames are read from offset 0.
                            ParseFrame();
                        }

                        int bytesRead;
                        while (true)
                        {
                            // Each new frame is read from offset 0, overwriting the frame that was
                            // just parsed.
                            bytesRead = inStream.Read(_inBuffer, 0, _inBuffer.Length);
                            // Any short read ends the loop, including 0 bytes when the stream has
                            // no more data, which stores 0 and leaves no partial frame.
                            if (_inBuffer.Length != bytesRead)
                                break;

                            ParseFrame();
                        }

                        // The input is cut into fixed 824-byte frames. A short read is kept at the
                        // start of the buffer, and its length is stored here so the next calls can
                        // finish that frame. For example, if 500 bytes arrive, 500 is stored and
                        // the remaining 324 may come in one call or in several.
                        _prevBytesRead = bytesRead;
                    }
                    catch (Exception e)
                    {
                        // On a read failure the partial frame is dropped, so the next call starts
                        // with a fresh frame.
                        _prevBytesRead = 0;
                        EventsLogger.Error(this, e, "{27CC484E-C44B-48A8-A034-BCFFAC7AB3F9}");
                    }
                }
                finally
                {
                    // Cleared on every path out of the lock, including early returns and
                    // exceptions.
                    _isUpdatingFromDevice = false;
                }
            }
        }

        void OnTimer(object stateInfo)
        {
            // Nothing is sent until a frame read into _connectPacket has given it a positive
            // Count.
            if (_connectPacket.Count <= 0)
                return;

            // One packet per tick: with a one-second period and Count already positive, step 0 is
            // sent on the first tick and step 8 about eight seconds later.
            switch (_isInitPacketsSent)
            {
                case 0:
                    // FaultControlPacket(false) is sent first, and the parameterless
                    // FaultControlPacket follows on the next tick.
                    EnqueuePacket(new FaultControlPacket(false));

                    _isInitPacketsSent = 1;
                    break;

                case 1:
                    EnqueuePacket(new FaultControlPacket());
                    _isInitPacketsSent = 2;
                    break;

                case 2:
                    EnqueuePacket(new ShutterControlPacket(false));
                    _isInitPacketsSent = 3;
                    break;

                case 3:
                    EnqueuePacket(new FilterControlPacket(false));
                    _isInitPacketsSent = 4;
                    break;

                case 4:
                    // Stops any PDA absorbance transmission before the parameters are written.
                    EnqueuePacket(new CommandPacket(CommandPacket.Mode.PdaAbsorbanceTransmissionStop));
                    _isInitPacketsSent = 5;
                    break;

                case 5:
                    // Built from the current _parametersPacket with the eight channel wavelengths
                    // set to fixed values.
                    EnqueuePacket(new ParametersPacket(ParametersPacket.Mode.WriteMWaves, _parametersPacket)
                     {
                         WaveLength1C = 214,
                         WaveLength2C = 254,
                         WaveLength3C = 280,
                         WaveLength4C = 313,
                         WaveLength5C = 365,
                         WaveLength6C = 436,
                         WaveLength7C = 546,
                         WaveLength8C = 795
                     });
                    _isInitPacketsSent = 6;
                    break;

                case 6:
                    EnqueuePacket(new ParametersPacket(false, true, false, false, false, false));
                    _isInitPacketsSent = 7;
                    break;

                case 7:
                    // Re-sends the current BandWidth from the shared status packet.
                    EnqueuePacket(new StatusInfoPacket(this, _statusInfoPacket.BandWidth));
                    _isInitPacketsSent = 8;
                    break;

                case 8:
                    // Sends a remote-control packet with all six values set to 0.
                    EnqueuePacket(new RemoteControlPacket(0, 0, 0, 0, 0, 0));
                    _isInitPacketsSent = 9;
                    // No case matches 9, so later ticks return without sending anything until
                    // ConnectedToDevice resets the step.
                    break;
            }
        }

        protected virtual void ConnectedToDevice(object sender, EventArgs e)
        {
            // A new connection restarts the start-up sequence and drops any half-read frame left
            // from the previous connection.
            _isInitPacketsSent = 0;
            _prevBytesRead = 0;
            // вызываем непрерывно
            _tmr = new Timer(OnTimer, this, 0, 1000);
        }

        IPDAPacket[] GetPackets()
        {
            // This order is the order in which the default branch of _parse offers a frame to the
            // packets.
            return new IPDAPacket[] { _connectPacket, _statusInfoPacket, _parametersPacket, _commandPacket, _diagPacket, _markOutPacket };
        }

        protected virtual void ParameterChanged(object sender, EventArgs eventArgs)
        {
            // The lock orders this with ConnectionDataReceived; the check that follows skips
            // changes raised while a received frame is being parsed.
            lock (_sync)
            {
                // обновление внутренних структур не должно вызывать обратное обновление параметров
                if (_isUpdatingFromDevice)
                    return;

                // Only changes raised by a packet object lead to a write; any other sender is
                // ignored.
                var packet = sender as IPDAPacket;
                if (packet == null)
                    return;

                var eventArg = (PropertyChangedEventArgs)eventArgs;
                EventsLogger.Debug(this, $"ParameterChanged {eventArg.PropertyName}");

                // Property names not listed below are ignored; each case reads the current values
                // from the shared packets rather than from the event.
                switch (eventArg.PropertyName)
                {
                    // status

                    case "DeuteriumLampUseTimeConfig":
                    case "DeuteriumLampTimeConfig":
                        // Either lamp-time property sends both values together, followed by a
                        // parameterless DeuteriumLampControlPacket in the same enqueue call.
                        EnqueuePacket(new DeuteriumLampControlPacket(_statusInfoPacket.DeuteriumLampUseTimeConfig, _statusInfoPacket.DeuteriumLampTimeConfig), new DeuteriumLampControlPacket());
                        break;

                    case "IsDeuteriumLampOnConfig":
                        EnqueuePacket(new DeuteriumLampControlPacket(_statusInfoPacket.IsDeuteriumLampOnConfig), new DeuteriumLampControlPacket());
                        break;

                    case "TungstenLampUseTimeConfig":
                    case "TungstenLampTimeConfig":
                        EnqueuePacket(new TungstenLampControlPacket(_statusInfoPacket.TungstenLampUseTimeConfig, _statusInfoPacket.TungstenLampTimeConfig), new TungstenLampControlPacket());
                        break;

                    case "IsTungstenLampOnConfig":
                        EnqueuePacket(new TungstenLampControlPacket(_statusInfoPacket.IsTungstenLampOnConfig), new TungstenLampControlPacket());
                        break;

                    case "IsFaultOn":
                        EnqueuePacket(new FaultControlPacket(_statusInfoPacket.IsFaultOn), new FaultControlPacket());
                        break;

                    case "IsShutterOnConfig":
                        // The shutter and filter cases enqueue a single control packet with no
                        // follow-up packet.
                        EnqueuePacket(new ShutterControlPacket(_statusInfoPacket.IsShutterOnConfig));
                        break;

                    case "IsFilterOnConfig":
                        EnqueuePacket(new FilterControlPacket(_statusInfoPacket.IsFilterOnConfig));
                        break;

                    case "MarkInputConfig":
                    case "StartInputConfig":
                    case "ReadyInputConfig":
                    case "MarkOutputConfig":
                    case "StartOutputConfig":
                    case "ReadyOutputConfig":
                        // Any of the six remote I/O settings sends all six at once, followed by a
                        // QuerySystemStatusPacket.
                        EnqueuePacket(new RemoteControlPacket(_statusInfoPacket.MarkInputConfig, _statusInfoPacket.StartInputConfig, _statusInfoPacket.ReadyInputConfig, _statusInfoPacket.MarkOutputConfig, _statusInfoPacket.StartOutputConfig, _statusInfoPacket.ReadyOutputConfig), new QuerySystemStatusPacket());
                        break;

                    case "Calibration1C":
                    case "Calibration2C":
                    case "Calibration3C":
                    case "Calibration4C":
                        // A change to any one calibration value sends all four values in channel
                        // order.
                        EnqueuePacket(new CalibrationControlPacket(new[] { _statusInfoPacket.Calibration1C, _statusInfoPacket.Calibration2C, _statusInfoPacket.Calibration3C, _statusInfoPacket.Calibration4C }));
                        break;

                    // parameters

                    case "WaveLength1C":
                    case "WaveLength2C":
                    case "WaveLength3C":
                    case "WaveLength4C":
                    case "WaveLength5C":
                    case "WaveLength6C":
                    case "WaveLength7C":
                    case "WaveLength8C":
                        // A change to any channel wavelength writes the whole group in WriteMWaves
                        // mode from the shared parameters packet.
                        EnqueuePacket(new ParametersPacket(ParametersPacket.Mode.WriteMWaves, _parametersPacket));
                        break;

                    case "Threshold1C":
                    case "ThresholdPeakWidth1C":
                    case "StartDelay1C":
                    case "StopDelay1C":
                    case "PulseWidth1C":
                    case "DARefChannel1C":
                    case "OutType1C":
                        // Changes to any switch-1 setting rewrite the whole switch-1 group; switch
                        // 2 and the DA groups below work the same way.
                        EnqueuePacket(new ParametersPacket(ParametersPacket.Mode.WriteSw1, _parametersPacket));
                        break;

                    case "Threshold2C":
                    case "ThresholdPeakWidth2C":
                    case "StartDelay2C":
                    case "StopDelay2C":
                    case "PulseWidth2C":
                    case "DARefChannel2C":
                    case "OutType2C":
                        EnqueuePacket(new ParametersPacket(ParametersPacket.Mode.WriteSw2, _parametersPacket));
                        break;

                    case "DAIWaveLengthC":
                    case "DAIScaleC":
                    case "DAIOffsetC":
                    case "DAIPlotTypeC":
                        EnqueuePacket(new ParametersPacket(ParametersPacket.Mode.WriteDa1, _parametersPacket));
                        break;

                    case "DAIIWaveLengthC":
                    case "DAIIScaleC":
                    case "DAIIOffsetC":
                    case "DAIIPlotTypeC":
                        EnqueuePacket(new ParametersPacket(ParametersPacket.Mode.WriteDa2, _parametersPacket));
                        break;

                    // diagnostic

                    case "CommandGatherData":
                        // Sends the current CommandGatherData value as a new command packet.
                        EnqueuePacket(new CommandPacket(_commandPacket.CommandGatherData));
                        break;

                    case "MarkOutC":
                        EnqueuePacket(new MarkOutPacket(_markOutPacket.MarkOutC));
                        break;

                    case "MarkerZero":
                    case "StartZero":
                    case "StartChart":
                    case "MarkerChart":
                    case "MarkerLamp":
                    case "ReadyLampOff":
                        // Any of these six flags sends all six together from the shared parameters
                        // packet.
                        EnqueuePacket(new ParametersPacket(_parametersPacket.MarkerZero, _parametersPacket.StartZero, _parametersPacket.StartChart,
                            _parametersPacket.MarkerChart, _parametersPacket.MarkerLamp, _parametersPacket.ReadyLampOff));
                        break;

                    case "SamplingFrequency":
                        // The sampling frequency, response time and filter cases each send only
                        // their own value.
                        EnqueuePacket(new ParametersPacket(_parametersPacket.SamplingFrequency));
                        break;

                    case "ResponseTime":
                        EnqueuePacket(new ParametersPacket(_parametersPacket.ResponseTime));
                        break;

                    case "Filter":
                        EnqueuePacket(new ParametersPacket(_parametersPacket.Filter));
                        break;
                }
            }
        }

        #region ILcRemoteDevice

        [IgnoreParameter]
        public string Id
        {
            get { return ID; }
        }

        [IgnoreParameter]
        public string Serial
        {
            get { return "NS"; }
        }

        [IgnoreParameter]
        public string Name
        {
            get { return Resources.PDA_Device_Name; }
        }

        [IgnoreParameter]
        public ILcConnection Connection
        {
            // Created on first access with a fixed IP address and port.
            get { return _connection ?? (_connection = new TcpConnection { Ip = new System.Net.IPAddress(new [] { (byte)10, (byte)10, (byte)10, (byte)60 }), Port = 1004 }); }
        }

        [IgnoreParameter]
        public FlatParams Parameters
        {
            get { return _params; }
        }

        public virtual void StartAnalysis()
        {
            // Starts continuous absorbance transmission; StopAnalysis, StandBy and Stop send the
            // matching stop command.
            EnqueuePacket(new CommandPacket(CommandPacket.Mode.PdaCotinuousAbsorbanceTransmissionStart));
        }

        public virtual void StopAnalysis()
        {
            EnqueuePacket(new CommandPacket(CommandPacket.Mode.PdaAbsorbanceTransmissionStop));
        }

        public virtual void RunMethod()
        {
            EventsLogger.Debug(this, "RunMethod");
        }

        [IgnoreParameter]
        public bool IsReady
        {
            // Only a FaultStatus of 1 counts as not ready; any other value, including 0, reports
            // ready.
            get { return _statusInfoPacket.FaultStatus != 1; }
        }

        #endregion

        #region ILcDiagnosticSupport

        public void Diagnostic()
        {
            // Queues a new DiagnosticPacket rather than the shared _diagPacket.
            EnqueuePacket(new DiagnosticPacket());
        }

        #endregion

        #region ILcStandBySupport

        public void StandBy()
        {
            EnqueuePacket(new CommandPacket(CommandPacket.Mode.PdaAbsorbanceTransmissionStop));
        }

        public void Stop()
        {
            // Queued in order: the transmission stop goes out first, then the deuterium and then
            // the tungsten lamp packets, each with false.
            EnqueuePacket(new CommandPacket(CommandPacket.Mode.PdaAbsorbanceTransmissionStop));
            EnqueuePacket(new DeuteriumLampControlPacket(false));
            EnqueuePacket(new TungstenLampControlPacket(false));
        }

        #endregion

        #region Support logs

        public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Rx;

        public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Tx;

        protected virtual void RaiseRx(ArraySegment<byte> arg2, string arg3)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave it null.
            Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> handler = Rx;
            if (null != handler) handler(this, arg2, arg3);
        }

        protected virtual void RaiseTx(ArraySegment<byte> arg2, string arg3)
        {
            Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> handler = Tx;
            if (null != handler) handler(this, arg2, arg3);
        }

        #endregion Support logs

        #region Support leak control for HPLC CALNOREN

        // как только загорается или гаснет , вызвать событие
        public void CheckSatus(int value)
        {
            // A value equal to the previous call's value returns at once, so handlers and
            // LeakMessage are updated only when the status changes.
            if (value == this._oldValue) return;

            switch (value)
            {
                case (int)ErrorCode.NoFaultMessages:
                    this.LeakMessage = null;
                    break;
                case (int)ErrorCode.LeakDetecterOperated:
                    this.OnLeakDetected?.Invoke(this);
                    this.LeakMessage = "Сработал датчик утечки.";
                    break;
                case (int)ErrorCode.ThirdPartyDeviceError:
                    this.LeakMessage = "Ошибка внешнего устройства";
                    break;
                case (int)ErrorCode.DeuteriumLampIgnFail:
                    this.LeakMessage = "Ошибка включения лампы D2";
                    break;
                case (int)ErrorCode.WLampLowStep1:
                    this.LeakMessage = "Низкая интенсивность лампы W";
                    break;
                case (int)ErrorCode.ExcessiveDarkCurrent:
                    this.LeakMessage = "Чрезмерный темновой ток";
                    break;
                case (int)ErrorCode.ExcessiveLightCurrent:
                    this.LeakMessage = "Чрезмерная интенсивность";
                    break;
                case (int)ErrorCode.WavelengthCalibrationError:
                    this.LeakMessage = "Ошибка калибровки длины волны";
                    break;
                case (int)ErrorCode.WavelengthAccuracyError:
                    this.LeakMessage = "Ошибка правильности длины волны";
                    break;
                case (int)ErrorCode.DeuteriumLampManagementError:
                    this.LeakMessage = "Ошибка управления лампой D";
                    break;
                case (int)ErrorCode.WLampLowStep2:
                    this.LeakMessage = "Низкая интенсивность лампы W";
                    break;
                case (int)ErrorCode.Overheat:
                    this.LeakMessage = "Перегрев";
                    break;
                case (int)ErrorCode.PowerFail:
                    this.LeakMessage = "Ошибка питания";
                    break;
                case (int)ErrorCode.LowLightUp:
                    this.LeakMessage = "Низкая интенсивность излучения";
                    break;
                    
                case (int)ErrorCode.LeakDetecterOperatedConfirm:
                    this.LeakMessage = null;
                    break;
    
            }
            if (value == (int)ErrorCode.LeakDetecterOperated)
            {
                this.OnLeakDetected?.Invoke(this);
                this.LeakMessage = "Сработал датчик утечки.";
            }
            else this.LeakMessage = null;
            // Stored last, so the next call compares against this value.
            this._oldValue = value;
        }

        public event Action<ILcLeakControlDevice> OnLeakDetected;

        public const string LeakMessagePropertyName = "LeakMessage";
        string _leakMessage;
        /// <summary>
        /// Exposed as a measured parameter under the alias LeakMessage; null means no message is
        /// shown.
        /// </summary>
        [MeasuredParameter(Alias = "LeakMessage")]
        public string LeakMessage
        {
            get { return _leakMessage; }
            set { SetProperty(ref _leakMessage, value); }
        }

        #endregion
    }
}
