/*
 * Drives a two-channel UV detector over a packet protocol. It pushes configuration, setup and a
 * timed event program to the device, reacts to incoming packets, and publishes measured signals,
 * diagnostic results and leak alarms as bindable properties. Commands are sent by overwriting the
 * Command field of the single shared setup packet, so any later plain send of that packet carries
 * the last command written. Incoming packets reach PacketUpdated, which dispatches on the sender
 * instance: acquisition data goes to frequency conversion, state packets give idle readings and
 * leak checks, diagnostic packets go to the result setters, and scan points are appended to a
 * file. The program is a flat array of Time, WavelengthA, WavelengthB triples; its first row lives
 * in the setup packet's InitEvent and the rest in EventPackets. The _firstConnected flag makes the
 * next setup packet that arrives trigger a fresh readback of every event row.
 */
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives;
using System.Net;


namespace Rennodex.VirtualChromatograph.CALNOREN.Uvc9020
{
    class Device : BriberexDeviceBase<EventPacket>,
        ILcDiagnosticSupport,
        ILcStandBySupport,
        ILcProgrammableDevice,
        ILcLeakControlDevice
    {
        /// <summary>
        /// Serves both as the device Id and as the name of the subfolder that scan files are
        /// written to.
        /// </summary>
        public const string ID = "CALNORENUvc";

        /// <summary>
        /// Each packet object is created once and reused. PacketUpdated matches incoming updates
        /// against these fields by reference, and outgoing sends wrap the same objects, so their
        /// fields are state shared by the send and receive paths.
        /// </summary>
        private readonly InformPacket _informPacket = new InformPacket("InformPacket");
        private readonly ConfigPacket _configPacket = new ConfigPacket("ConfigPacket");
        private readonly SetupPacket _setupPacket = new SetupPacket("SetupPacket");
        private readonly EventPacket _eventPacket = new EventPacket("EventPacket");
        private readonly StatePacket _statePacket = new StatePacket("StatePacket");
        private readonly SelfMsgPacket _selfMsgPacket = new SelfMsgPacket("SelfMsgPacket");
        private readonly DiagDataPacket _diagDataPacket = new DiagDataPacket("DiagDataPacket");
        private readonly AsqDataPacket _asqDataPacket = new AsqDataPacket("AsqDataPacket");
        private readonly ScanDataPacket _scanDataPacket = new ScanDataPacket("ScanDataPacket");

        private const string ScanExtension = ".scan";
        private ILcConnection _connection;
        /// <summary>
        /// Holds a value only between CreateScanStream and CloseScanStream; while it is null,
        /// WriteScan drops incoming scan points.
        /// </summary>
        private FileStream _scanStream;

        /// <summary>
        /// Number of floats per program row (Time, WavelengthA, WavelengthB); the Program getter
        /// and setter and CalcAnalysisTime all step by it.
        /// </summary>
        private const int ParamsCount = 3;
        /// <summary>
        /// The signal arrays start with one element so that Last() has a previous value to pass to
        /// IncFreq the first time FillAnalysisSignals interpolates.
        /// </summary>
        private float[] _sigAAbsorbance = new float[1];
        private float[] _sigAReferenceE = new float[1];
        private float[] _sigASampleE = new float[1];

        private float[] _sigBAbsorbance = new float[1];
        private float[] _sigBReferenceE = new float[1];
        private float[] _sigBSampleE = new float[1];

        /// <summary>
        /// Raw samples carried over between acquisition packets when the output rate is below 50;
        /// FillSignalA and FillSignalB drain them in blocks.
        /// </summary>
        private readonly Queue<Signal> _sigABuffer = new Queue<Signal>();
        private readonly Queue<Signal> _sigBBuffer = new Queue<Signal>();

        private bool _doubleWaveMode;
        /// <summary>
        /// When true, the next setup packet to arrive clears EventPackets and requests every event
        /// row from the device; PacketUpdated clears the flag when it acts on it.
        /// </summary>
        private bool _firstConnected;

        /// <summary>
        /// Output rate for the published signals, kept in step with _frequency by the Frequency
        /// setter; 50 is the rate that incoming samples are treated as having.
        /// </summary>
        private double _freqValue = 50;
        private DetectorFrequency _frequency = DetectorFrequency.F50;

        internal override IPacket[] GetPackets()
        {
            return new IPacket[]
            {
                _informPacket,
                _configPacket,
                _setupPacket,
                _statePacket,
                _selfMsgPacket,
                _diagDataPacket,
                _asqDataPacket,
                _scanDataPacket
            };
        }

        /// <summary>
        /// Writes the command into the shared setup packet. With confirm, it sends that packet and
        /// returns the result of SendWithConfirm, matched against the self-message packet; without
        /// confirm it always returns true.
        /// </summary>
        private bool SendCommand(Command command, bool confirm = true)
        {
            _setupPacket.Command = command;

            if (confirm)
            {
                return SendWithConfirm(new ParametrizedPacket(this._setupPacket), this._selfMsgPacket);
            }
            SendPacket(new ParametrizedPacket(_selfMsgPacket));
            return true;
        }

        [IgnoreParameter]
        public override string Id => ID;

        [IgnoreParameter]
        public override string Serial => "NS";

        [IgnoreParameter]
        public override string Name => Resources.Uvc9020_Plugin_Name;

        /// <summary>
        /// Created with a fixed TCP endpoint on first access and cached, so every later read
        /// returns the same instance.
        /// </summary>
        [IgnoreParameter]
        public override ILcConnection Connection
            => _connection ?? (_connection = new TcpConnection
            {
                Ip = new IPAddress(new byte[] {10, 10, 10, 20}),
                Port = 4242
            });

        public override void RunMethod()
        {
            // A running acquisition is stopped and given a second to settle before the new
            // configuration and program are sent.
            if (_statePacket.State == CurrentState.Run)
            {
                SendCommand(CALNOREN.Uvc9020.Command.Stop, true);
                Thread.Sleep(1000);
            }
            SendCommand(CALNOREN.Uvc9020.Command.None, false);

            SendPacket(new ParametrizedPacket(this._configPacket));
            // ProgramCount must match the number of event rows sent right after, so it is set
            // before the setup packet goes out.
            _setupPacket.ProgramCount = (uint) EventPackets.Count;
            SendPacket(new ParametrizedPacket(this._setupPacket));
            // Each event row is wrapped with its index i and the whole batch is sent in one call.
            var packets = new List<ParametrizedPacket>(EventPackets.Select((eventPacket, i) => new ParametrizedPacket(eventPacket, 0, -1, (uint) i)));
            SendPacket(packets.ToArray());
            // The next setup packet will then trigger a readback, so EventPackets is refilled from
            // what the device reports.
            _firstConnected = true;
            SendCommand(CALNOREN.Uvc9020.Command.ReadyInit, true);
			base.RunMethod();
        }

        /// <summary>
        /// Sends the config packet twice, the second time with extra arguments, then the setup
        /// packet. No command is set and nothing is confirmed, and unlike RunMethod the event
        /// program is not sent.
        /// </summary>
        public override void RunConfig()
        {
            SendPacket(new ParametrizedPacket(_configPacket));
            SendPacket(new ParametrizedPacket(_configPacket, 0, 24));
            SendPacket(new ParametrizedPacket(_setupPacket));
        }

        /// <summary>
        /// Requires state Ready and at least one lamp on; with both lamps off the device is never
        /// reported ready.
        /// </summary>
        public override bool IsReady => _statePacket.State == CurrentState.Ready && (DIILamp || WLamp);

        [IgnoreParameter]
        public override EventPacket EventPacket => _eventPacket;

        public override void StartAnalysis()
        {
            // Base start runs first, then the confirmed acquisition command; the confirm result is
            // not checked.
            base.StartAnalysis();
            SendCommand(CALNOREN.Uvc9020.Command.AcquisitionStart, true);
        }

        public override void StopAnalysis()
        {
            base.StopAnalysis();
            // Stop and then ReadyInit, each confirmed, ending with the same command that RunMethod
            // ends with.
            SendCommand(CALNOREN.Uvc9020.Command.Stop, true);
            SendCommand(CALNOREN.Uvc9020.Command.ReadyInit, true);
        }

        protected override void ConnectedToDevice(object sender, EventArgs e)
        {
            base.ConnectedToDevice(sender, e);
            // Makes the first setup packet after a (re)connect pull the event program from the
            // device.
            _firstConnected = true;
        }

        [ModeParameter(Alias = "Command")]
        public int Command
        {
            get { return (int) _setupPacket.Command; }
            // The int is cast to Command without a range check; the confirm result is ignored.
            set
            {
                _setupPacket.Command = (Command) value;
                RaisePropertyChanged("Command");
                SendWithConfirm(new ParametrizedPacket(this._setupPacket), this._selfMsgPacket);
            }
        }

        /// <summary>
        /// The checks are independent, not exclusive: an update of _setupPacket passes both the
        /// SetupPacket type test and the reference test, so it raises the Program notifications and
        /// the lamp and filter notifications.
        /// </summary>
        protected override void PacketUpdated(IPacket sender)
		{
            base.PacketUpdated(sender);

            if (sender == _asqDataPacket)
            {
                FillAnalysisSignals();
            }

            // Outside Run, state packets supply one-sample readings and the leak flag is checked.
            // In Run, the signal arrays come only from acquisition packets.
            if (sender == _statePacket && _statePacket.State != CurrentState.Run)
            {
                FillIdleSignals();
                if (_statePacket.ErrorCode.HasFlag(ErrorCode.Leak))
                {
                    OnLeakDetected?.Invoke(this);
                }
            }

            if (sender is SetupPacket || sender is EventPacket)
            {
                RaisePropertyChanged("Program");
                RaiseProgramChanged();
            }

            if (sender == _diagDataPacket)
            {
                // The Diagnosis value is used directly as an index into the 11 setters, so it must
                // lie from 0 to 10 in the list's order; a pass maps to Good and anything else to
                // Error.
                DiagnosticItemsSetters[(int) _diagDataPacket.Diagnosis](_diagDataPacket.Pass ? DiagResult.Good : DiagResult.Error);
            }

            if (sender == _scanDataPacket)
            {
                WriteScan();
            }

            if (sender == _setupPacket)
            {
                RaisePropertyChanged(nameof(DIILamp), nameof(WLamp), nameof(CutFilter));
                // The flag is cleared before the work is queued, so only one readback runs per
                // connect or RunMethod.
                if (_firstConnected)
                {
                    _firstConnected = false;
                    EventPackets.Clear();
                    // Requests go out on a worker thread. The loop rereads
                    // _setupPacket.ProgramCount on each pass, and a count of 0 requests nothing.
                    PanelThreadHelper.QueueUserWorkItem(() =>
                    {
                        for (uint i = 0; i < _setupPacket.ProgramCount; i++)
                        {
                            // A fresh EventPacket is passed for each index i, so the request does
                            // not reuse any existing row.
                            SendPacket(new ParametrizedPacket(new EventPacket("EventPacket"), 0, 0, i));
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Appends one scan point as a text line, or does nothing when no scan stream is open.
        /// </summary>
        private void WriteScan()
        {
            if (_scanStream == null)
            {
                return;
            }
            // The writer is flushed but not disposed, because disposing a StreamWriter also closes
            // the FileStream it wraps, and later points still need that stream.
            var sw = new StreamWriter(_scanStream);
            // Column order is wavelength, reference energy, sample energy, absorbance,
            // comma-separated.
            sw.WriteLine("{0}, {1}, {2}, {3}",
                _scanDataPacket.Wavelength,
                _scanDataPacket.ReferenceE,
                _scanDataPacket.SampleE,
                _scanDataPacket.Absorbance);
            sw.Flush();
        }

        /// <summary>
        /// Replaces any open scan file with a new one under the logger folder in a subfolder named
        /// by ID. On failure the error is logged and no stream is left open, so scan points are
        /// dropped.
        /// </summary>
        private void CreateScanStream()
        {
            try
            {
                CloseScanStream();
                var logPath = Path.Combine(EventsLogger.GetLogFolder(), ID);
                Directory.CreateDirectory(logPath);
                // The name is the local time with dashes instead of colons, which Windows file
                // names do not allow. Two files opened in the same second share a name, and
                // FileMode.Create overwrites the first.
                var path = Path.Combine(logPath, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ScanExtension);
                // FileShare.Read lets other processes read the file while points are still being
                // appended.
                _scanStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{3A1D9BD2-579A-4F49-9F21-FA7C3CB2D612}");
            }
        }

        /// <summary>
        /// Flushes and closes the scan file and clears the field. If closing throws, the error is
        /// logged and the field keeps its old value.
        /// </summary>
        private void CloseScanStream()
        {
            try
            {
                if (_scanStream != null)
                {
                    _scanStream.Flush();
                    _scanStream.Close();
                    _scanStream = null;
                }
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{19ADAEB7-0AE7-4522-BE2B-8E2E98370178}");
            }
        }

        [ModeParameter]
        public float[] Program
        {
            get
            {
                // Row 0 comes from InitEvent and the rest from EventPackets, flattened in order.
                // Example: InitEvent (0, 254, 280) plus one event (5, 220, 0) gives [0, 254, 280,
                // 5, 220, 0].
                IEnumerable<EventPacket> allPackets = Enumerable.Concat(new[] {_setupPacket.InitEvent}, EventPackets);
                var result = new List<float>();
                foreach (EventPacket packet in allPackets)
                {
                    result.Add(packet.Time);
                    result.Add(packet.WavelengthA);
                    result.Add(packet.WavelengthB);
                }
                return result.ToArray();
            }
            set
            {
                try
                {
                    // Отключаем событие, чтобы оно не работало при изменении кол-ва эл-ов
                    EventPackets.CollectionChanged -= EventsCollectionChanged;
                    // EventPackets is emptied first, and the new rows are added only at the end,
                    // so if any step below throws the list is left empty.
                    EventPackets.Clear();
                    int count = value.Length;
                    // The first row is InitEvent, so its time is forced to 0; this writes into the
                    // caller's array.
                    if (count > 0 && Math.Abs(value[0] - 0) > float.Epsilon)
                    {
                        value[0] = 0;
                    }
                        
                    var packetsList = new List<EventPacket>();
                    // Builds one new EventPacket per row after the first, since row 0 goes into
                    // InitEvent. Example: 9 values give 3 rows, so 2 new packets; 7 values still
                    // give 2 new packets (rows are counted rounding up), and the trailing row's extra
                    // value fills only the Time of the third packet.
                    while ((count + ParamsCount - 1)/ParamsCount > packetsList.Count + 1)
                    {
                        packetsList.Add(new EventPacket("EventPacket"));
                    }
                    // Index 0 is the live InitEvent, so row 0 changes the setup packet directly
                    // instead of a new packet.
                    EventPacket[] packets = Enumerable.Concat(new[] {_setupPacket.InitEvent}, packetsList).ToArray();
                    for (int i = 0; i < value.Length; i += ParamsCount)
                    {
                        int ix = i/ParamsCount;
                        // Each field is written only if the array reaches it, so a trailing
                        // incomplete row leaves the remaining fields at their defaults.
                        if(count > i)
                            packets[ix].Time = Convert.ToSingle(value[i]);
                        if (count > i + 1)
                            packets[ix].WavelengthA = Convert.ToUInt16(value[i + 1]);
                        if (count > i + 2)
                            packets[ix].WavelengthB = Convert.ToUInt16(value[i + 2]);
                        // Every row gets the InitEvent lamp states, which is how the lamp setters
                        // spread a change to all rows.
                        packets[ix].DIILamp = _setupPacket.InitEvent.DIILamp;
                        packets[ix].WLamp = _setupPacket.InitEvent.WLamp;
                    }

                    // The handler is detached here, so EventsCollectionChanged does not run for
                    // these additions; the notifications are raised explicitly below.
                    foreach (EventPacket packet in packetsList)
                    {
                        EventPackets.Add(packet);
                    }
                    RaisePropertyChanged("Program");
                    RaiseProgramChanged();
                }
                catch(Exception e)
                {
                    EventsLogger.Error(this,e, "{DAEA35DC-1706-4B13-B742-96C87DC17EF8}");
                }
                finally
                {
                    // Включаем обратно
                    EventPackets.CollectionChanged += EventsCollectionChanged;
                }
            }
        }

        [ModeParameter(Alias = "DIILamp")]
        public bool DIILamp
        {
            get { return _setupPacket.InitEvent.DIILamp; }
            set
            {
                _setupPacket.InitEvent.DIILamp = value;
                RaisePropertyChanged("DIILamp");
                // Reassigning Program to itself rebuilds the event rows, which copies the new lamp
                // state into each row, and raises the Program notifications.
                Program = Program;
            }
        }

        [ModeParameter(Alias = "WLamp")]
        public bool WLamp
        {
            get { return _setupPacket.InitEvent.WLamp; }
            set
            {
                _setupPacket.InitEvent.WLamp = value;
                RaisePropertyChanged("WLamp");
                // Same rebuild as DIILamp, spreading the WLamp state to every event row.
                Program = Program;
            }
        }

        [ModeParameter(Alias = "CutFilter")]
        public CutFilter CutFilter
        {
            get { return _setupPacket.InitEvent.CutFilter; }
            set
            {
                _setupPacket.InitEvent.CutFilter = value; 
                RaisePropertyChanged("CutFilter");
                // CutFilter is stored only on InitEvent; the rebuild is not needed to copy it but
                // does refresh the event rows and raise the change notifications.
                Program = Program;
            }
        }

        [ConfigParameter(Alias = "DoubleWaveMode")]
        public bool DoubleWaveMode
        {
            get { return _doubleWaveMode; }
            set { SetProperty(ref _doubleWaveMode, value, DoubleWaveModePropertyName); }
        }

        public string DoubleWaveModePropertyName = "DoubleWaveMode";

        /// <summary>
        /// Publishes the state packet's current readings as one-element arrays; unlike acquisition
        /// data, absorbance is not multiplied by 1000 here.
        /// </summary>
        private void FillIdleSignals()
        {
            SigAAbsorbance = new[] {_statePacket.SignalA.Absorbance};
            SigAReferenceE = new[] {_statePacket.SignalA.ReferenceE};
            SigASampleE = new[] {_statePacket.SignalA.SampleE};

            SigBAbsorbance = new[] {_statePacket.SignalB.Absorbance};
            SigBReferenceE = new[] {_statePacket.SignalB.ReferenceE};
            SigBSampleE = new[] {_statePacket.SignalB.SampleE};
        }

        private void FillAnalysisSignals()
        {
            // Below 50, samples are buffered and averaged in blocks so the output rate drops to
            // FreqValue.
            if (FreqValue < 50) //если считываем быстрее частоты детектора
            {
                _sigABuffer.Put(_asqDataPacket.SignalsA);
                _sigBBuffer.Put(_asqDataPacket.SignalsB);
                FillSignalA(50);
                FillSignalB(50);
                return;
            }
            // At exactly 50 the samples pass through unchanged; above 50 they are upsampled with
            // IncFreq.
            bool interpolate = FreqValue > 50;
            var count = _asqDataPacket.SignalsA.Count;
            float[] sigAAbsorbance = new float[count];
            float[] sigAReferenceE = new float[count];
            float[] sigASampleE = new float[count];

            for (int i = 0; i < count; i++)
            {
                var temp = _asqDataPacket.SignalsA[i];
                // Absorbance is scaled by 1000 on this path and in the averaging path alike.
                sigAAbsorbance[i] = temp.Absorbance*1000;
                sigAReferenceE[i] = temp.ReferenceE;
                sigASampleE[i] = temp.SampleE;
            }

            // IncFreq receives the last value published before this packet as its starting point,
            // along with the source rate 50 and the target rate.
            SigAAbsorbance = interpolate ? sigAAbsorbance.IncFreq(SigAAbsorbance.Last(), 50f, (float) FreqValue) : sigAAbsorbance;
            SigAReferenceE = interpolate ? sigAReferenceE.IncFreq(SigAReferenceE.Last(), 50f, (float) FreqValue) : sigAReferenceE;
            SigASampleE = interpolate ? sigASampleE.IncFreq(SigASampleE.Last(), 50f, (float) FreqValue) : sigASampleE;
            
            // Channel B reuses the local arrays that were named for channel A; they are
            // reallocated at B's own sample count.
            count = _asqDataPacket.SignalsB.Count;
            sigAAbsorbance = new float[count];
            sigAReferenceE = new float[count];
            sigASampleE = new float[count];

            for (int i = 0; i < count; i++)
            {
                var temp = _asqDataPacket.SignalsB[i];
                sigAAbsorbance[i] = temp.Absorbance*1000;
                sigAReferenceE[i] = temp.ReferenceE;
                sigASampleE[i] = temp.SampleE;
            }

            SigBAbsorbance = interpolate ? sigAAbsorbance.IncFreq(SigBAbsorbance.Last(), 50f, (float) FreqValue) : sigAAbsorbance;
            SigBReferenceE = interpolate ? sigAReferenceE.IncFreq(SigBReferenceE.Last(), 50f, (float) FreqValue) : sigAReferenceE;
            SigBSampleE = interpolate ? sigASampleE.IncFreq(SigBSampleE.Last(), 50f, (float) FreqValue) : sigASampleE;
        }

        /// <summary>
        /// Averages buffered samples in blocks of x = (int)(50 / FreqValue). Example: FreqValue 10
        /// gives x = 5, so 12 buffered samples give 2 points. FreqValue 40 gives 1.25, which
        /// truncates to 1, so each sample is published on its own.
        /// </summary>
        private void FillSignalA(double baseFrequency)
        {
            int x = (int) (baseFrequency/FreqValue);
            var result = new List<Signal[]>();
            // The loop ends only as Take removes the x samples it returns, so fewer than x stay
            // queued for the next acquisition packet.
            while(_sigABuffer.Count >= x)
            {
                result.Add(_sigABuffer.Take(x));
            }
            // If fewer than x samples are buffered, all three arrays become empty for this packet.
            SigAAbsorbance = result.Select(s => s.Average(sig => sig.Absorbance)*1000).ToArray();
            SigAReferenceE = result.Select(s => s.Average(sig => sig.ReferenceE)).ToArray();
            SigASampleE = result.Select(s => s.Average(sig => sig.SampleE)).ToArray();
        }

        /// <summary>
        /// Same block averaging as FillSignalA, applied to the channel B buffer.
        /// </summary>
        private void FillSignalB(double baseFrequency)
        {
            int x = (int) (baseFrequency/FreqValue);
            var result = new List<Signal[]>();
            while(_sigBBuffer.Count >= x)
            {
                result.Add(_sigBBuffer.Take(x));
            }
            SigBAbsorbance = result.Select(s => s.Average(sig => sig.Absorbance)*1000).ToArray();
            SigBReferenceE = result.Select(s => s.Average(sig => sig.ReferenceE)).ToArray();
            SigBSampleE = result.Select(s => s.Average(sig => sig.SampleE)).ToArray();
        }

        /// <summary>
        /// Each SetProperty call stores a new array reference and raises the change notification
        /// under the property name.
        /// </summary>
        [MeasuredParameter]
        public float[] SigAAbsorbance
        {
            get { return _sigAAbsorbance; }
            set { SetProperty(ref _sigAAbsorbance, value, "SigAAbsorbance"); }
        }

        [MeasuredParameter]
        public float[] SigAReferenceE
        {
            get { return _sigAReferenceE; }
            set { SetProperty(ref _sigAReferenceE, value, "SigAReferenceE"); }
        }

        [MeasuredParameter]
        public float[] SigASampleE
        {
            get { return _sigASampleE; }
            set { SetProperty(ref _sigASampleE, value, "SigASampleE"); }
        }

        [MeasuredParameter]
        public float[] SigBAbsorbance
        {
            get { return _sigBAbsorbance; }
            set { SetProperty(ref _sigBAbsorbance, value, "SigBAbsorbance"); }
        }

        [MeasuredParameter]
        public float[] SigBReferenceE
        {
            get { return _sigBReferenceE; }
            set { SetProperty(ref _sigBReferenceE, value, "SigBReferenceE"); }
        }

        [MeasuredParameter]
        public float[] SigBSampleE
        {
            get { return _sigBSampleE; }
            set { SetProperty(ref _sigBSampleE, value, "SigBSampleE"); }
        }

        [ConfigParameter(Alias = "FreqValue")]
        public double FreqValue
        {
            get { return _freqValue; }
            // FreqValue can also be set directly, but the next Frequency assignment overwrites it.
            set { SetProperty(ref _freqValue, value, "FreqValue"); }
        }

        [ConfigParameter(Alias = "Frequency")]
        public DetectorFrequency Frequency
        {
            get { return _frequency; }
            set 
            {
                SetProperty(ref _frequency, value, "Frequency");
                // FreqValue is derived after the enum is stored, so a Frequency change triggers
                // two change notifications.
                FreqValue = FrequencyConverter.ToDouble(value);
            }
        }

        /// <summary>
        /// Clears the command with None first, then starts diagnosis; both are confirmed and the
        /// results are ignored.
        /// </summary>
        void ILcDiagnosticSupport.Diagnostic()
        {
            SendCommand(CALNOREN.Uvc9020.Command.None);
            SendCommand(CALNOREN.Uvc9020.Command.DiagnosisStart);
        }

        /// <summary>
        /// Each lamp setter rebuilds the program once before Stop is sent; Stop below does exactly
        /// the same.
        /// </summary>
        void ILcStandBySupport.StandBy()
        {
            DIILamp = false;
            WLamp = false;

            SendCommand(CALNOREN.Uvc9020.Command.Stop);
        }

        void ILcStandBySupport.Stop()
        {
            DIILamp = false;
            WLamp = false;
            SendCommand(CALNOREN.Uvc9020.Command.Stop);
        }

        public double AnalysisTime
        {
            get { return CalcAnalysisTime(Program); }
        }

        /// <summary>
        /// Returns the largest time in the program, not the last one. Example: [0,254,0, 12,254,0,
        /// 5,280,0] gives 12. A null or empty program gives 0.
        /// </summary>
        private double CalcAnalysisTime(float[] program)
        {
            if (program == null || program.Length == 0)
            {
                return 0;
            }
            return program.Where((t, i) => i % ParamsCount == 0).Max();
        }

        public event Action<ILcProgrammableDevice> ProgramChanged;

        protected virtual void RaiseProgramChanged()
        {
            // The handler is copied to a local so that an unsubscribe on another thread between
            // the check and the call cannot leave it null.
            var handler = ProgramChanged;
            if (handler != null) handler(this);
        }

        /// <summary>
        /// Raised from PacketUpdated when a state packet outside Run carries the Leak error flag.
        /// </summary>
        public event Action<ILcLeakControlDevice> OnLeakDetected;

        #region Diagnostic

        /// <summary>
        /// The diagnostic results are written through DiagnosticItemsSetters when a diagnostic
        /// packet arrives, one item per packet.
        /// </summary>
        [MeasuredParameter(Alias = "DiagVccCheck")]
        public DiagResult DiagVccCheck
        {
            get { return _diagVccCheck; }
            set { SetProperty(ref _diagVccCheck, value, "DiagVccCheck"); }
        }

        [MeasuredParameter(Alias = "DiagVddCheck")]
        public DiagResult DiagVddCheck
        {
            get { return _diagVddCheck; }
            set { SetProperty(ref _diagVddCheck, value, "DiagVddCheck"); }
        }

        [MeasuredParameter(Alias = "DiagVssCheck")]
        public DiagResult DiagVssCheck
        {
            get { return _diagVssCheck; }
            set { SetProperty(ref _diagVssCheck, value, "DiagVssCheck"); }
        }

        [MeasuredParameter(Alias = "DiagDcCheck")]
        public DiagResult DiagDcCheck
        {
            get { return _diagDcCheck; }
            set { SetProperty(ref _diagDcCheck, value, "DiagDcCheck"); }
        }

        [MeasuredParameter(Alias = "DiagWPowerCheck")]
        public DiagResult DiagWPowerCheck
        {
            get { return _diagWPowerCheck; }
            set { SetProperty(ref _diagWPowerCheck, value, "DiagWPowerCheck"); }
        }

        [MeasuredParameter(Alias = "DiagSignalICheck")]
        public DiagResult DiagSignalICheck
        {
            get { return _diagSignalICheck; }
            set { SetProperty(ref _diagSignalICheck, value, "DiagSignalICheck"); }
        }

        [MeasuredParameter(Alias = "DiagSignalIICheck")]
        public DiagResult DiagSignalIICheck
        {
            get { return _diagSignalIiCheck; }
            set { SetProperty(ref _diagSignalIiCheck, value, "DiagSignalIICheck"); }
        }

        [MeasuredParameter(Alias = "DiagDIILamp")]
        public DiagResult DiagDIILamp
        {
            get { return _diagDiiLamp; }
            set { SetProperty(ref _diagDiiLamp, value, "DiagDIILamp"); }
        }

        [MeasuredParameter(Alias = "DiagCalibration")]
        public DiagResult DiagCalibration
        {
            get { return _diagCalibration; }
            set { SetProperty(ref _diagCalibration, value, "DiagCalibration"); }
        }

        [MeasuredParameter(Alias = "DiagWLamp")]
        public DiagResult DiagWLamp
        {
            get { return _diagWLamp; }
            set { SetProperty(ref _diagWLamp, value, "DiagWLamp"); }
        }

        [MeasuredParameter(Alias = "DiagCutFilterCheck")]
        public DiagResult DiagCutFilterCheck
        {
            get { return _diagCutFilterCheck; }
            set { SetProperty(ref _diagCutFilterCheck, value, "DiagCutFilterCheck"); }
        }

        /// <summary>
        /// Created on first use; the position of each setter is the numeric Diagnosis value it
        /// handles, so the order must not change.
        /// </summary>
        [IgnoreParameter]
        private IList<Action<DiagResult>> DiagnosticItemsSetters
            => _itemSetters ?? (_itemSetters =
                new List<Action<DiagResult>>
                {
                    dr => DiagVccCheck = dr,
                    dr => DiagVddCheck = dr,
                    dr => DiagVssCheck = dr,
                    dr => DiagDcCheck = dr,
                    dr => DiagWPowerCheck = dr,
                    dr => DiagSignalICheck = dr,
                    dr => DiagSignalIICheck = dr,
                    dr => DiagDIILamp = dr,
                    dr => DiagCalibration = dr,
                    dr => DiagWLamp = dr,
                    dr => DiagCutFilterCheck = dr
                });

        private DiagResult _diagVccCheck, _diagVddCheck, _diagVssCheck, _diagDcCheck, _diagWPowerCheck, _diagSignalICheck, _diagSignalIiCheck, _diagDiiLamp, _diagCalibration, _diagWLamp, _diagCutFilterCheck;

        private IList<Action<DiagResult>> _itemSetters;

        /// <summary>
        /// Marks each check InProgress if its flag in the setup packet's Diagnosis is nonzero, and
        /// None otherwise.
        /// </summary>
        private void ResetDiagResults()
        {
            DiagCalibration = _setupPacket.Diagnosis.Calibration == 0 ? DiagResult.None : DiagResult.InProgress;
            DiagCutFilterCheck = _setupPacket.Diagnosis.CutFilterCheck == 0 ? DiagResult.None : DiagResult.InProgress;
            DiagDIILamp = _setupPacket.Diagnosis.DIILampOn == 0 ? DiagResult.None : DiagResult.InProgress;
            DiagDcCheck = _setupPacket.Diagnosis.DcCheck == 0 ? DiagResult.None : DiagResult.InProgress;
            DiagSignalICheck = _setupPacket.Diagnosis.SignalICheck == 0 ? DiagResult.None : DiagResult.InProgress;
            DiagSignalIICheck = _setupPacket.Diagnosis.SignalIICheck == 0 ? DiagResult.None : DiagResult.InProgress;
            DiagVccCheck = _setupPacket.Diagnosis.VccCheck == 0 ? DiagResult.None : DiagResult.InProgress;
            DiagVddCheck = _setupPacket.Diagnosis.VddCheck == 0 ? DiagResult.None : DiagResult.InProgress;
            DiagVssCheck = _setupPacket.Diagnosis.VssCheck == 0 ? DiagResult.None : DiagResult.InProgress;
            DiagWLamp = _setupPacket.Diagnosis.WLampOn == 0 ? DiagResult.None : DiagResult.InProgress;
            DiagWPowerCheck = _setupPacket.Diagnosis.WPowerCheck == 0 ? DiagResult.None : DiagResult.InProgress;
        }

        #endregion
    }
}
