/*
 * Drives a UV detector through a fixed set of packet objects and maps the packets it receives into
 * panel properties. Updates arrive in PacketUpdated, which sets the stage from the state packet,
 * fills the signal arrays from state or acquisition packets, logs scan lines and stores diagnostic
 * results. The method program is a flat list of triples (time, wavelength A, wavelength B). The
 * first triple lives in the setup packet's InitEvent and the rest in the base class's
 * EventPackets. RunMethod sends config, setup and events, then arms _firstConnected so the next
 * setup update reads the events back from the instrument. Acquisition samples come at a base rate
 * of 50: below that they are buffered and averaged, above it they are upsampled, and at exactly 50
 * they pass through.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Uvc9020;
using InstrumentStage = Rennodex.Panel.Common.Primitives.InstrumentStage;

namespace Rennodex.Panel.HPLC.Calnoren.Uvd9020
{
    /// <summary>
    /// The base class supplies EventPackets, SendPacket, SendWithConfirm, SetProperty and the
    /// property notifications used throughout.
    /// </summary>
    public class Instrument : BriberexInstrumentBase<EventPacket>, IHPLCLeakControlDevice, IHPLCSleepModeSupport
    {
        #region Const

        /// <summary>
        /// Extension of the files CreateScanStream opens under the log folder.
        /// </summary>
        private const string ScanExtension = ".scan";

        #endregion

        #region Fields

        /// <summary>
        /// WriteScan writes only while this is open; CreateScanStream and CloseScanStream set and
        /// clear it.
        /// </summary>
        FileStream _scanStream;
        /// <summary>
        /// Set by RunMethod and consumed once by the next setup packet update, which then requests
        /// the stored events back.
        /// </summary>
        private bool _firstConnected;


        /// <summary>
        /// Backing value for InstrumentStage; its setter raises StageChanged only when the value
        /// really changes.
        /// </summary>
        private InstrumentStage _instrumentStage;

        #region Packets

        /// <summary>
        /// PacketUpdated compares the sender by reference against these fields, so each packet must
        /// stay the same instance for its handling to run.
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

        #endregion

        #region Parameters

        #region Program

        /// <summary>
        /// Values per program event in the flat Program list: time, wavelength A, wavelength B.
        /// </summary>
        private const int ParamsCount = 3;

        #endregion

        /// <summary>
        /// When false, the Program setter copies wavelength A into wavelength B for every event.
        /// </summary>
        private bool _doubleWaveMode;

        #region Measurement

        /// <summary>
        /// These start as one-element arrays so FillAnalysisSignals can read the last element as an
        /// upsampling seed before the first acquisition packet arrives.
        /// </summary>
        private float[] _sigAAbsorbance = new float[1];
        private float[] _sigAReferenceE = new float[1];
        private float[] _sigASampleE = new float[1];
        private float[] _sigBAbsorbance = new float[1];
        private float[] _sigBReferenceE = new float[1];
        private float[] _sigBSampleE = new float[1];

        /// <summary>
        /// Hold raw samples across acquisition packets when FreqValue is below 50, so an averaging
        /// group can span packets; samples left over wait for the next packet.
        /// </summary>
        private readonly Queue<Signal> _sigABuffer = new Queue<Signal>();
        private readonly Queue<Signal> _sigBBuffer = new Queue<Signal>();

        #endregion

        #endregion

        #region DIAGNOSTIC

        /// <summary>
        /// Defaults to the base rate of 50, which selects the pass-through path; the Frequency
        /// setter keeps this in step with _frequency.
        /// </summary>
        private double _freqValue = 50d;
        private DetectorFrequency _frequency = DetectorFrequency.F50;
        /// <summary>
        /// Filled either by index through DiagnosticItemsSetters or from the setup packet by
        /// ResetDiagResults.
        /// </summary>
        private DiagResult _diagVccCheck;
        private DiagResult _diagVddCheck;
        private DiagResult _diagVssCheck;
        private DiagResult _diagDcCheck;
        private DiagResult _diagWPowerCheck;
        private DiagResult _diagSignalICheck;
        private DiagResult _diagSignalIiCheck;
        private DiagResult _diagDiiLamp;
        private DiagResult _diagCalibration;
        private DiagResult _diagWLamp;
        private DiagResult _diagCutFilterCheck;

        #endregion

        #endregion

        protected override void LoadParamInfos(ParamInfos paramInfos)
        {
            ParamInfoEngine.LoadParamInfos(paramInfos, "OKFUVD_ParamInfos_Rus.xml");
        }

        /// <summary>
        /// Returns the eight fixed packet instances given to the base class; program events are
        /// sent as separate EventPacket objects.
        /// </summary>
        internal override IPacket[] GetPackets()
        {
            return new IPacket[] { _informPacket, _configPacket, _setupPacket, _statePacket, _selfMsgPacket, _diagDataPacket, _asqDataPacket, _scanDataPacket };
        }

        public override string PluginId => "UVD9020";

        #region Public api

        public override void RunConfig()
        {
            // Config and setup go out together in one SendPacket call, unconfirmed.
            SendPacket(new ParametrizedPacket(_configPacket), new ParametrizedPacket(_setupPacket));
        }

        /// <summary>
        /// The channel is ignored, and only Run counts; Scanning maps to the Analysis stage but
        /// returns false here.
        /// </summary>
        public override bool IsOnAnalysis(int channel) => _statePacket.State == CurrentState.Run;

        public override string SerialNumber { get; set; }
        
        public override IEnumerable<UnitVersion> GetVersions()
        {
            // Yields an empty sequence.
            yield break;
        }

        public override InstrumentStage InstrumentStage
        {
            get => _instrumentStage;
            set
            {
                var before = _instrumentStage;
                // SetProperty returns true only on an actual change, so the event carries the old
                // and new stage, always with channel 1.
                if (SetProperty(ref _instrumentStage, value, InstrumentStagePropertyName))
                    RaiseStageChanged(new StageChangedEventArgs(1, before, value));
            }
        }

        /// <summary>
        /// Stores the command in the setup packet and sends the whole packet. With confirm, the
        /// result comes from SendWithConfirm waiting for a self-message reply; without it, the
        /// result is always true. The command stays in _setupPacket afterwards, so any later send
        /// of the setup packet carries it again.
        /// </summary>
        private bool SendCommand(Command command, bool confirm = true)
        {
            EventsLogger.Debug(this, $"Send command {command} +");

            try
            {
                _setupPacket.Command = command;
                if (confirm)
                    return SendWithConfirm(new ParametrizedPacket(_setupPacket), _selfMsgPacket);
                
                SendPacket(new ParametrizedPacket(_setupPacket));
                return true;
            }
            finally
            {
                EventsLogger.Debug(this, $"Send command {command} -");
            }
        }

        public override void Start()
        {
            EventsLogger.Debug(this, "Start+");

            // The confirmation result is ignored.
            SendCommand(Command.AcquisitionStart);

            EventsLogger.Debug(this, "Start-");
        }

        public override void Stop()
        {
            EventsLogger.Debug(this, "Stop+");
            // Stop comes before ReadyInit; each is confirmed in turn.
            SendCommand(Command.Stop);
            SendCommand(Command.ReadyInit);
            EventsLogger.Debug(this, "Stop-");
        }

        /// <summary>
        /// Sends the whole method in a fixed order. A running detector is stopped without
        /// confirmation and given one second. Command None is then sent so the config and setup
        /// packets that follow repeat no earlier command. The returned event is already signalled,
        /// so a caller waiting on it does not block.
        /// </summary>
        public override ManualResetEvent RunMethod()
        {
            if (_statePacket.State == CurrentState.Run)
            {
                SendCommand(Command.Stop, false);
                Thread.Sleep(1000);
            }

            SendCommand(Command.None, false);

            SendPacket(new ParametrizedPacket(_configPacket));
            // Only EventPackets are counted; the first triple travels inside the setup packet as
            // InitEvent. A three-triple program gives ProgramCount 2.
            _setupPacket.ProgramCount = (uint)EventPackets.Count;

            SendPacket(new ParametrizedPacket(_setupPacket));
            var packets = new List<ParametrizedPacket>(EventPackets.Select((eventPacket, i) => new ParametrizedPacket(eventPacket, index: (uint)i)));
            SendPacket(packets.ToArray());
            // Arms the read-back in PacketUpdated for the next setup packet update.
            _firstConnected = true;

            SendCommand(Command.ReadyInit);
            // This send still carries Command.ReadyInit, because SendCommand left it in the
            // packet.
            SendPacket(new ParametrizedPacket(_setupPacket));
            return new ManualResetEvent(true);
        }

        public event Action<IHPLCLeakControlDevice> OnLeakDetected;

        #endregion
 
        /// <summary>
        /// The checks are independent ifs after the base handling, so one packet may match several
        /// branches.
        /// </summary>
        protected override void PacketUpdated(IPacket sender)
        {
            base.PacketUpdated(sender);

            if (sender == _asqDataPacket)
                FillAnalysisSignals();

            if (sender == _statePacket)
            {
                // Outside Run the state packet's single samples drive the signal properties;
                // during Run they come from acquisition packets instead.
                if (_statePacket.State != CurrentState.Run)
                    FillIdleSignals();

                InstrumentStage = CalcStage(_statePacket.State);
            }            

            // A type test rather than a reference test, so any setup or event packet instance
            // triggers it, including the events requested during read-back.
            if (sender is SetupPacket || sender is EventPacket) RaisePropertyChanged(nameof(Program));

            if (sender == _diagDataPacket)
            {
                // The Diagnosis value is used as an index into the setter list, so its numbering
                // must match that list's order. A value outside 0..10 makes the list indexer throw
                // ArgumentOutOfRangeException.
                DiagnosticItemsSetters[(int)_diagDataPacket.Diagnosis](_diagDataPacket.Pass ? DiagResult.Enabled : DiagResult.Disabled);
            }

            if (sender == _scanDataPacket)
            {
                WriteScan();
            }

            if (sender == _setupPacket)
            {
                // The lamp and filter properties read InitEvent from this packet, so views bound
                // to them refresh here.
                RaisePropertyChanged(nameof(DIILamp), nameof(WLamp), nameof(CutFilter));

                if (_firstConnected)
                {
                    // Cleared first so the read-back happens once per RunMethod.
                    _firstConnected = false;

                    EventPackets.Clear();
                    // The local events are cleared, and each of ProgramCount events is requested
                    // by index off the calling thread.
                    PanelThreadHelper.QueueUserWorkItem(() =>
                    {
                        for (uint i = 0; i < _setupPacket.ProgramCount; ++i)
                        {
                            SendPacket(new ParametrizedPacket(new EventPacket("EventPacket"), position: 0, index: i));
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Both lamps off forces Idle whatever the state; for example, Run with both lamps off
        /// gives Idle, not Analysis. Scanning counts as Analysis, Diagnosis as Idle, and any
        /// unlisted state as Heating.
        /// </summary>
        private InstrumentStage CalcStage(CurrentState state)
        {
            if (_statePacket.DIILamp == false && _statePacket.WLamp == false)
                return InstrumentStage.Idle;

            switch (state)
            {
                case CurrentState.Initializing:
                    return InstrumentStage.Heating;
                case CurrentState.Ready:
                    return InstrumentStage.Ready;
                case CurrentState.Run:
                    return InstrumentStage.Analysis;
                case CurrentState.Scanning:
                    return InstrumentStage.Analysis;
                case CurrentState.Diagnosis:
                    return InstrumentStage.Idle;
                case CurrentState.Fault:
                    return InstrumentStage.Fault;
                default:
                    return InstrumentStage.Heating;
            }
        }

        #region Parameters

        #region Program

        [AssignedParameter]
        public List<double> Program
        {
            // Flattens InitEvent followed by EventPackets into triples; InitEvent plus two events
            // gives nine values, with times widened from float and wavelengths from UInt16.
            get
            {
                var res = new List<double>();
                var events = (new[] { _setupPacket.InitEvent }).Concat(EventPackets);
                foreach (var @event in events)
                {
                    res.Add(@event.Time);
                    res.Add(@event.WavelengthA);
                    res.Add(@event.WavelengthB);
                }

                return res;
            }
            set
            {
                try
                {
                    // Detached so the Clear and the later Adds raise no per-item
                    // EventsCollectionChanged; the finally block reattaches it even after a
                    // failure.
                    EventPackets.CollectionChanged -= EventsCollectionChanged;
    EventPackets.Clear();

                    var count = value.Count;
                    // The first triple is InitEvent, so its time is forced to 0. This writes into
                    // the caller's list.
                    if (count > 0 && Math.Abs(value[0] - 0) > Single.Epsilon)
                    {
                        value[0] = 0;
                    }

                    var list = new List<EventPacket>();
                    // This creates one new event per triple after the first, which reuses
                    // InitEvent; a trailing partial triple counts too. For example, 9 values give
                    // InitEvent plus 2 new events, and so do 7.
                    while ((count + ParamsCount - 1) / ParamsCount > list.Count + 1)
                    {
                        list.Add(new EventPacket("EventPacket"));
                    }

                    var events = (new[] { _setupPacket.InitEvent }).Concat(list).ToArray();

                    // A trailing partial triple sets only the fields it has. With 7 values, the
                    // third event gets only Time from value[6] and keeps its default wavelengths.
                    for (int i = 0; i < value.Count; i += ParamsCount)
                    {
                        int idx = i / ParamsCount;
                        if (count > i)
                        {
                            events[idx].Time = Convert.ToSingle(value[i]);
                        }

                        if (count > i + 1)
                        {
                            // Convert.ToUInt16 rounds and throws OverflowException outside
                            // 0..65535. The catch below then leaves EventPackets empty, because
                            // the new events are added only after this loop.
                            events[idx].WavelengthA = Convert.ToUInt16(value[i + 1]);
                        }

                        if (count > i + 2)
                        {
                            // In single-wave mode value[i + 2] is ignored and B mirrors A.
                            events[idx].WavelengthB = DoubleWaveMode
                                ? Convert.ToUInt16(value[i + 2])
                                : events[idx].WavelengthA;
                        }

                        // Every event takes its lamp flags from InitEvent; the lamp setters rely
                        // on this when they reassign Program to itself.
                        events[idx].DIILamp = _setupPacket.InitEvent.DIILamp;
                        events[idx].WLamp = _setupPacket.InitEvent.WLamp;
                    }

                    foreach (var @event in list)
                    {
                        // Events are added only after all of their fields are set, while the
                        // handler is still detached.
                        EventPackets.Add(@event);
                    }

                    // Raised because the stored values may differ from those assigned (first time
                    // zeroed, B mirrored, wavelengths rounded).
                    RaisePropertyChanged(nameof(Program));
                }
                catch (Exception e)
                {
                    EventsLogger.Error(this, e, "{DAEA35DC-1706-4B13-B742-96C87DC17EF8}");
                }
                finally
                {
                    EventPackets.CollectionChanged += EventsCollectionChanged;
                }
            }
        }

        #endregion

        #region DIILamp

        [AssignedParameter(Alias = nameof(DIILamp))]
        public bool DIILamp
        {
            // Stored in InitEvent. The setter reassigns Program to itself, which rebuilds
            // EventPackets as new objects that all carry the new lamp flag.
            get => _setupPacket.InitEvent.DIILamp;
            set
            {
                _setupPacket.InitEvent.DIILamp = value;
                RaisePropertyChanged(nameof(DIILamp));
                Program = Program;
            }
        }

        #endregion

        #region WLamp

        [AssignedParameter(Alias = nameof(WLamp))]
        public bool WLamp
        {
            get => _setupPacket.InitEvent.WLamp;
            set
            {
                // Same round trip as DIILamp: every rebuilt event copies the new WLamp value.
                _setupPacket.InitEvent.WLamp = value;
                RaisePropertyChanged(nameof(WLamp));
                Program = Program;
            }
        }

        #endregion

        #region CutFilter

        [AssignedParameter(Alias = nameof(CutFilter))]
        public CutFilter CutFilter
        {
            // Unlike the lamps, this is kept only in InitEvent, with no Program round trip.
            get => _setupPacket.InitEvent.CutFilter;
            set
            {
                _setupPacket.InitEvent.CutFilter = value;
                RaisePropertyChanged(nameof(CutFilter));
            }
        }

        #endregion

        #region DoubleWaveMode

        [AssignedParameter(Alias = nameof(DoubleWaveMode))]
        public bool DoubleWaveMode
        {
            get => _doubleWaveMode;
            // Existing events are not changed; the new mode applies the next time Program is
            // assigned.
            set => SetProperty(ref _doubleWaveMode, value, DoubleWaveModePropertyName);
        }

        public string DoubleWaveModePropertyName = nameof(DoubleWaveMode);

        #endregion

        #endregion
       
        #region Signals

        /// <summary>
        /// Wraps each single state sample in a one-element array; absorbance is not scaled by 1000
        /// here, unlike the acquisition paths.
        /// </summary>
        private void FillIdleSignals()
        {
            SigAAbsorbance = new[] { _statePacket.SignalA.Absorbance };
            SigAReferenceE = new[] { _statePacket.SignalA.ReferenceE };
            SigASampleE = new[] { _statePacket.SignalA.SampleE };

            SigBAbsorbance = new[] { _statePacket.SignalB.Absorbance };
            SigBReferenceE = new[] { _statePacket.SignalB.ReferenceE };
            SigBSampleE = new[] { _statePacket.SignalB.SampleE };

        }

        /// <summary>
        /// Writes one comma-separated line per scan packet: wavelength, reference, sample,
        /// absorbance. The writer is flushed but not disposed, since disposing a StreamWriter
        /// closes the stream beneath it.
        /// </summary>
        private void WriteScan()
        {
            if (_scanStream == null)
            {
                return;
            }

            var writer = new StreamWriter(_scanStream);
            writer.WriteLine($"{_scanDataPacket.Wavelength}, {_scanDataPacket.ReferenceE}, {_scanDataPacket.SampleE}, {_scanDataPacket.Absorbance}");
            writer.Flush();
        }

        /// <summary>
        /// FreqValue picks the path. Below 50, samples are queued and averaged in groups. Above 50,
        /// each channel's values are upsampled from 50 to FreqValue, seeded with the last value
        /// published before. At exactly 50 the packet's samples are published as they are.
        /// Absorbance is scaled by 1000 on every path.
        /// </summary>
        private void FillAnalysisSignals()
        {
            if (50 > FreqValue)
            {
                QueueHelper.Put(_sigABuffer, _asqDataPacket.SignalsA);
                QueueHelper.Put(_sigBBuffer, _asqDataPacket.SignalsB);
                FillSignalA(50);
                FillSignalB(50);
            }
            else
            {
                // True only strictly above 50, so exactly 50 takes the pass-through branch.
                bool bOut = FreqValue > 50;

                // sig a
                int count = _asqDataPacket.SignalsA.Count;

                float[] sigA = new float[count];
                float[] sigrA = new float[count];
                float[] sigsA = new float[count];

                for (int i = 0; i < count; i++)
                {
                    var sig = _asqDataPacket.SignalsA[i];
                    sigA[i] = sig.Absorbance * 1000;
                    sigrA[i] = sig.ReferenceE;
                    sigsA[i] = sig.SampleE;
                }

                // The last element of the previously published array is the seed that IncFreq
                // continues from.
                SigAAbsorbance = bOut
                                     ? FrequencyChanger.IncFreq(
                                         sigA, SigAAbsorbance[SigAAbsorbance.Length - 1], 50f, (float)FreqValue)
                                     : sigA;
                SigAReferenceE = bOut
                                     ? FrequencyChanger.IncFreq(
                                         sigrA, SigAReferenceE[SigAReferenceE.Length - 1], 50f, (float)FreqValue)
                                     : sigrA;
                SigASampleE = bOut
                                     ? FrequencyChanger.IncFreq(
                                         sigsA, SigASampleE[SigASampleE.Length - 1], 50f, (float)FreqValue)
                                     : sigsA;

                // sig b
                count = _asqDataPacket.SignalsB.Count;

                // Channel B repeats channel A's conversion on the packet's own B samples.
                float[] sigB = new float[count];
                float[] sigrB = new float[count];
                float[] sigsB = new float[count];

                for (int i = 0; i < count; i++)
                {
                    var sig = _asqDataPacket.SignalsB[i];
                    sigB[i] = sig.Absorbance * 1000;
                    sigrB[i] = sig.ReferenceE;
                    sigsB[i] = sig.SampleE;
                }

                SigBAbsorbance = bOut
                                     ? FrequencyChanger.IncFreq(
                                         sigB, SigBAbsorbance[SigBAbsorbance.Length - 1], 50f, (float)FreqValue)
                                     : sigB;
                SigBReferenceE = bOut
                                     ? FrequencyChanger.IncFreq(
                                         sigrB, SigBReferenceE[SigBReferenceE.Length - 1], 50f, (float)FreqValue)
                                     : sigrB;
                SigBSampleE = bOut
                                     ? FrequencyChanger.IncFreq(
                                         sigsB, SigBSampleE[SigBSampleE.Length - 1], 50f, (float)FreqValue)
                                     : sigsB;
            }
        }

        /// <summary>
        /// Group size is 50 / FreqValue truncated: FreqValue 10 gives 5, and 20 gives 2. With 12
        /// buffered samples at 10, two averages are published and 2 samples wait. Fewer buffered
        /// samples than one group publishes empty arrays.
        /// </summary>
        private void FillSignalA(double baseFrequency)
        {
            int excess = (int)(baseFrequency / FreqValue);
            var sourceList = new List<Signal[]>();
            while (_sigABuffer.Count >= excess)
            {
                sourceList.Add(QueueHelper.Take(_sigABuffer, excess).ToArray());
            }

            SigAAbsorbance = sourceList.Select(s => s.Average(sig => sig.Absorbance) * 1000).ToArray();
            SigAReferenceE = sourceList.Select(s => s.Average(sig => sig.ReferenceE)).ToArray();
            SigASampleE = sourceList.Select(s => s.Average(sig => sig.SampleE)).ToArray();
        }

        /// <summary>
        /// Same grouping and averaging as FillSignalA, over the channel B buffer.
        /// </summary>
        private void FillSignalB(double baseFrequency)
        {
            int excess = (int)(baseFrequency / FreqValue);
            var sourceList = new List<Signal[]>();
            while (_sigBBuffer.Count >= excess)
            {
                sourceList.Add(QueueHelper.Take(_sigBBuffer, excess).ToArray());
            }

            SigBAbsorbance = sourceList.Select(s => s.Average(sig => sig.Absorbance) * 1000).ToArray();
            SigBReferenceE = sourceList.Select(s => s.Average(sig => sig.ReferenceE)).ToArray();
            SigBSampleE = sourceList.Select(s => s.Average(sig => sig.SampleE)).ToArray();
        }

        [MeasuredParameter]
        public float[] SigAAbsorbance
        {
            get => _sigAAbsorbance;
            set
            {
                // While locked the assignment is dropped without notification, and the previous
                // array stays as the next upsampling seed.
                if (IsLocked) return;

                _sigAAbsorbance = value;
                RaisePropertyChanged(nameof(SigAAbsorbance));
            }
        }

        [MeasuredParameter]
        public float[] SigAReferenceE
        {
            get => _sigAReferenceE;
            set
            {
                // Same lock rule as SigAAbsorbance.
                if (IsLocked) return;

                _sigAReferenceE = value;
                RaisePropertyChanged(nameof(SigAReferenceE));
            }
        }

        [MeasuredParameter]
        public float[] SigASampleE
        {
            get => _sigASampleE;
            set
            {
                // Same lock rule as SigAAbsorbance.
                if (IsLocked) return;

                _sigASampleE = value;
                RaisePropertyChanged(nameof(SigASampleE));
            }
        }

        [MeasuredParameter]
        public float[] SigBAbsorbance
        {
            get => _sigBAbsorbance;
            set
            {
                // Same lock rule as SigAAbsorbance.
                if (IsLocked) return;

                _sigBAbsorbance = value;
                RaisePropertyChanged(nameof(SigBAbsorbance));
            }
        }

        [MeasuredParameter]
        public float[] SigBReferenceE
        {
            get => _sigBReferenceE;
            set
            {
                // Same lock rule as SigAAbsorbance.
                if (IsLocked) return;

                _sigBReferenceE = value;
                RaisePropertyChanged(nameof(SigBReferenceE));
            }
        }

        [MeasuredParameter]
        public float[] SigBSampleE
        {
            get => _sigBSampleE;
            set
            {
                // Same lock rule as SigAAbsorbance.
                if (IsLocked) return;

                _sigBSampleE = value;
                RaisePropertyChanged(nameof(SigBSampleE));
            }
        }

        [AssignedParameter(Alias = "FreqValue")]
        public double FreqValue
        {
            get => _freqValue;
            // Can also be assigned directly, bypassing Frequency; FillAnalysisSignals and
            // FillSignalA/B read it on every packet.
            set => SetProperty(ref _freqValue, value, nameof(FreqValue));
        }

        [AssignedParameter(Alias = "Frequency")]
        public DetectorFrequency Frequency
        {
            get => _frequency;
            set
            {
                SetProperty(ref _frequency, value, nameof(Frequency));
                // Keeps the numeric rate in step with the enum, so both properties notify.
                FreqValue = FrequencyConverter.ToDouble(value);
            }
        }

        #endregion

        /// <summary>
        /// Closes any open stream first, then creates a file named by local time to the second
        /// under the log folder's PluginId subfolder. FileMode.Create overwrites a file opened
        /// within the same second. FileShare.Read lets others read it while it is open. On failure
        /// the error is logged and the stream stays null, so WriteScan drops lines.
        /// </summary>
        private void CreateScanStream()
        {
            try
            {
                CloseScanStream();

                var dir = Path.Combine(EventsLogger.GetLogFolder(), PluginId);
                Directory.CreateDirectory(dir);
                var name = Path.Combine(dir, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ScanExtension);
                _scanStream = new FileStream(name, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{3A1D9BD2-579A-4F49-9F21-FA7C3CB2D612}");
            }
        }

        /// <summary>
        /// Flushes and closes, then clears the field so WriteScan stops writing. If Close throws,
        /// the field keeps the old stream.
        /// </summary>
        private void CloseScanStream()
        {
            try
            {
                if (_scanStream == null)
                {
                    return;
                }

                _scanStream.Flush();
                _scanStream.Close();
                _scanStream = null;
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{19ADAEB7-0AE7-4522-BE2B-8E2E98370178}");
            }
        }

        /// <summary>
        /// Each lamp setter rebuilds the program first. The confirmed Stop then sends _setupPacket,
        /// whose InitEvent already holds both lamps off.
        /// </summary>
        public void Sleep()
        {
            DIILamp = false;
            WLamp = false;

            SendCommand(Command.Stop);
        }

        /// <summary>
        /// Has no effect for this instrument.
        /// </summary>
        public void Halt()
        {
        }

        #region DIAGNOSTIC

        [MeasuredParameter(Alias = "DiagVccCheck")]
        public DiagResult DiagVccCheck
        {
            get => _diagVccCheck;
            // The diagnostic properties notify only when the result changes, through SetProperty.
            set => SetProperty(ref _diagVccCheck, value, nameof(DiagVccCheck));
        }

        [MeasuredParameter(Alias = "DiagVddCheck")]
        public DiagResult DiagVddCheck
        {
            get => _diagVddCheck;
            set => SetProperty(ref _diagVddCheck, value, nameof(DiagVddCheck));
        }

        [MeasuredParameter(Alias = "DiagVssCheck")]
        public DiagResult DiagVssCheck
        {
            get => _diagVssCheck;
            set => SetProperty(ref _diagVssCheck, value, nameof(DiagVssCheck));
        }

        [MeasuredParameter(Alias = "DiagDcCheck")]
        public DiagResult DiagDcCheck
        {
            get => _diagDcCheck;
            set => SetProperty(ref _diagDcCheck, value, nameof(DiagDcCheck));
        }

        [MeasuredParameter(Alias = "DiagWPowerCheck")]
        public DiagResult DiagWPowerCheck
        {
            get => _diagWPowerCheck;
            set => SetProperty(ref _diagWPowerCheck, value, nameof(DiagWPowerCheck));
        }

        [MeasuredParameter(Alias = "DiagSignalICheck")]
        public DiagResult DiagSignalICheck
        {
            get { return _diagSignalICheck; }
            set => SetProperty(ref _diagSignalICheck, value, nameof(DiagSignalICheck));
        }

        [MeasuredParameter(Alias = "DiagSignalIICheck")]
        public DiagResult DiagSignalIICheck
        {
            get => _diagSignalIiCheck;
            set => SetProperty(ref _diagSignalIiCheck, value, nameof(DiagSignalIICheck));
        }

        [MeasuredParameter(Alias = "DiagDIILamp")]
        public DiagResult DiagDIILamp
        {
            get { return _diagDiiLamp; }
            set => SetProperty(ref _diagDiiLamp, value, nameof(DiagDIILamp));
        }

        [MeasuredParameter(Alias = "DiagCalibration")]
        public DiagResult DiagCalibration
        {
            get => _diagCalibration;
            set => SetProperty(ref _diagCalibration, value, nameof(DiagCalibration));
        }

        [MeasuredParameter(Alias = "DiagWLamp")]
        public DiagResult DiagWLamp
        {
            get => _diagWLamp;
            set => SetProperty(ref _diagWLamp, value, nameof(DiagWLamp));
        }

        [MeasuredParameter(Alias = "DiagCutFilterCheck")]
        public DiagResult DiagCutFilterCheck
        {
            get => _diagCutFilterCheck;
            set => SetProperty(ref _diagCutFilterCheck, value, nameof(DiagCutFilterCheck));
        }

        /// <summary>
        /// Built once and cached in _itemSetters. Its eleven entries are indexed 0..10 by the
        /// diagnosis number in PacketUpdated, so reordering them changes which property a diagnosis
        /// result updates.
        /// </summary>
        [IgnoreParameter]
        private IList<Action<DiagResult>> DiagnosticItemsSetters => _itemSetters ?? (_itemSetters = new List<Action<DiagResult>>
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
            dr => DiagCutFilterCheck = dr,
        });

        #endregion

        #region DIAGNOSTIC

        /// <summary>
        /// Sets each result to DiagResult 0 when the matching flag in the setup packet's Diagnosis
        /// is zero, and to DiagResult 1 otherwise.
        /// </summary>
        private void ResetDiagResults()
        {
            DiagCalibration = (DiagResult)(_setupPacket.Diagnosis.Calibration == 0 ? 0 : 1);
            DiagCutFilterCheck = (DiagResult)(_setupPacket.Diagnosis.CutFilterCheck == 0 ? 0 : 1);
            DiagDIILamp = (DiagResult)(_setupPacket.Diagnosis.DIILampOn == 0 ? 0 : 1);
            DiagDcCheck = (DiagResult)(_setupPacket.Diagnosis.DcCheck == 0 ? 0 : 1);
            DiagSignalICheck = (DiagResult)(_setupPacket.Diagnosis.SignalICheck == 0 ? 0 : 1);
            DiagSignalIICheck = (DiagResult)(_setupPacket.Diagnosis.SignalIICheck == 0 ? 0 : 1);
            DiagVccCheck = (DiagResult)(_setupPacket.Diagnosis.VccCheck == 0 ? 0 : 1);
            DiagVddCheck = (DiagResult)(_setupPacket.Diagnosis.VddCheck == 0 ? 0 : 1);
            DiagVssCheck = (DiagResult)(_setupPacket.Diagnosis.VssCheck == 0 ? 0 : 1);
            DiagWLamp = (DiagResult)(_setupPacket.Diagnosis.WLampOn == 0 ? 0 : 1);
            DiagWPowerCheck = (DiagResult)(_setupPacket.Diagnosis.WPowerCheck == 0 ? 0 : 1);
        }

        #endregion

        /// <summary>
        /// Cache for DiagnosticItemsSetters; null until first use.
        /// </summary>
        private List<Action<DiagResult>> _itemSetters;

        /// <summary>
        /// Property name passed to SetProperty by the InstrumentStage setter.
        /// </summary>
        public static string InstrumentStagePropertyName = nameof(InstrumentStage);
    }
}
