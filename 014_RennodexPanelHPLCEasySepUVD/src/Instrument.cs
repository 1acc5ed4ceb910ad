/*
 * Drives a UV detector over a packet link. After connecting, a background loop polls detector data
 * and status. Each received packet's Updated event copies its fields into the bindable properties
 * through a PropertyMapper. Detector and spectrum samples pass through SamplesProcessor instances,
 * whose callbacks publish the Signal and SpectrumSignal arrays. The flat Program list is parsed
 * into time/wavelength/zero steps: RunMethod moves the detector to the first step's wavelength,
 * and Start then sends the step program or starts a spectrum scan, depending on DataType.
 * CalcStage turns the analysis, lamp, wavelength, connection and calibration flags into the
 * instrument stage.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.VirtualChromatograph.EasySep.Helpers;

namespace Rennodex.Panel.HPLC.EasySep.UVD
{
    /// <summary>
    /// Meets IHPLCLeakControlDevice by raising OnLeakDetected when the device error code switches
    /// to 5; see ErrorCode and LeakDetected.
    /// </summary>
    public class Instrument : EasySepInstrumentBase, IHPLCLeakControlDevice
    {
        /// <summary>
        /// Receive packets, built together on the first read of Packets, which also assigns the
        /// four typed packet fields below.
        /// </summary>
        private IPacket<byte>[] _packets;
        private StatePacket _statePacket;
        private DetectorDataPacket _detectorDataPacket;
        private DetectorSettingsPacket _detectorSettingsPacket;
        private DetectorSpectrumDataPacket _detectorSpectrumDataPacket;
        /// <summary>
        /// These outgoing packets are reused on every send, so values written into them by the
        /// mapper or the poll loop stay there between sends.
        /// </summary>
        private readonly SetDetectorSettingsPacket _setDetectorSettingsPacket = new SetDetectorSettingsPacket();
        private readonly GetDetectorDataPacket _getDetectorDataPacket = new GetDetectorDataPacket();
        private readonly StartSpectrumScanPacket _startSpectrumScanPacket = new StartSpectrumScanPacket();
        /// <summary>
        /// Pairs instrument properties with packet fields. Each AddMap takes the instrument setter
        /// and getter, then the packet setter and getter. PacketUpdated calls ToOwner for a
        /// received packet, and RunMethod calls ToMember for the outgoing ones.
        /// </summary>
        private readonly PropertyMapper _mapper;
        private double _analysisTime;
        /// <summary>
        /// Output rates chosen by Frequency, which is an index into this table; e.g. Frequency 3
        /// selects 20, the same as DeviceFrequency.
        /// </summary>
        private readonly ushort[] _frequencies = new ushort[] { 1, 5, 10, 20, 40, 60 };
        private readonly ConcurrentDictionary<byte, ManualResetEvent> _responces = new ConcurrentDictionary<byte, ManualResetEvent>();
        /// <summary>
        /// One processor handles the detector signal and reports to SamplesReaded; the other
        /// handles spectrum scan data and reports to SpectrumSamplesReaded.
        /// </summary>
        private readonly SamplesProcessor _samplesProcessor;
        private readonly SamplesProcessor _spectrumSamplesProcessor;

        private const int RefreshFrequency = 1;
        private const int DeviceFrequency = 20; // для корректной работы подстраиваем частоту передаваемых значений под частоту устройства

        public event Action<IHPLCLeakControlDevice> OnLeakDetected;

        /// <summary>
        /// Field initializers run before this body, so FrequncyPrepared reads _frequency = 3 here
        /// and the signal processor starts at 20. Maps are registered for each packet. Only the
        /// received packets get Updated hooked to PacketUpdated; the three outgoing packets only
        /// get maps.
        /// </summary>
        public Instrument()
        {
            _samplesProcessor = new SamplesProcessor(10, DeviceFrequency, FrequncyPrepared);
            _spectrumSamplesProcessor = new SamplesProcessor(10, 1, 1);
            _samplesProcessor.SamplesReaded = SamplesReaded;
            _spectrumSamplesProcessor.SamplesReaded = SpectrumSamplesReaded;

            _mapper = new PropertyMapper();
            _mapper[_detectorSettingsPacket].AddMap(d => WaveLength = d, () => WaveLength, d => _detectorSettingsPacket.WaveLength = d, () => _detectorSettingsPacket.WaveLength);
            _mapper[_detectorSettingsPacket].AddMap(d => Capacity = d, () => Capacity, d => _detectorSettingsPacket.Capacity = d, () => _detectorSettingsPacket.Capacity);
            _mapper[_detectorSettingsPacket].AddMap(d => OutputDiapason = d, () => OutputDiapason, d => _detectorSettingsPacket.OutputDiapason = d, () => _detectorSettingsPacket.OutputDiapason);
            _mapper[_detectorSettingsPacket].AddMap(d => RiseTime = d, () => RiseTime, d => _detectorSettingsPacket.RiseTime = d, () => _detectorSettingsPacket.RiseTime);

            _mapper[_setDetectorSettingsPacket].AddMap(d => WaveLength = d, () => WaveLength, d => _setDetectorSettingsPacket.WaveLength = d, () => _setDetectorSettingsPacket.WaveLength);
            _mapper[_setDetectorSettingsPacket].AddMap(d => Capacity = d, () => Capacity, d => _setDetectorSettingsPacket.Capacity = d, () => _setDetectorSettingsPacket.Capacity);
            _mapper[_setDetectorSettingsPacket].AddMap(d => OutputDiapason = d, () => OutputDiapason, d => _setDetectorSettingsPacket.OutputDiapason = d, () => _setDetectorSettingsPacket.OutputDiapason);
            _mapper[_setDetectorSettingsPacket].AddMap(d => RiseTime = d, () => RiseTime, d => _setDetectorSettingsPacket.RiseTime = d, () => _setDetectorSettingsPacket.RiseTime);

            _detectorSettingsPacket.Updated += PacketUpdated;

            _mapper[_detectorDataPacket].AddMap(d => InternalSamples = d, () => InternalSamples, d => _detectorDataPacket.Samples = d, () => _detectorDataPacket.Samples);
            _mapper[_detectorDataPacket].AddMap(d => ErrorCode = d, () => ErrorCode, d => _detectorDataPacket.ErrorCode = d, () => _detectorDataPacket.ErrorCode);
            _mapper[_detectorDataPacket].AddMap(d => WaveLengthProgramFlag = d, () => WaveLengthProgramFlag, d => _detectorDataPacket.WaveLengthProgramFlag = d, () => _detectorDataPacket.WaveLengthProgramFlag);
            _mapper[_detectorDataPacket].AddMap(d => Flag = d, () => Flag, d => _detectorDataPacket.FlagX3 = d, () => _detectorDataPacket.FlagX3);
            _mapper[_detectorDataPacket].AddMap(d => RefreshCode = d, () => RefreshCode, d => _detectorDataPacket.RefreshCode = d, () => _detectorDataPacket.RefreshCode);
            _mapper[_detectorDataPacket].AddMap(d => CurrentWaveLength = d, () => CurrentWaveLength, d => _detectorDataPacket.WaveLength = d, () => _detectorDataPacket.WaveLength);

            _detectorDataPacket.Updated += PacketUpdated;

            _mapper[_statePacket].AddMap(d => LightEnergy = d, () => LightEnergy, d => _statePacket.LightEnergy = d, () => _statePacket.LightEnergy);
            _mapper[_statePacket].AddMap(d => DeuteriumLamp = d, () => DeuteriumLamp, d => _statePacket.DeuteriumLamp = d, () => _statePacket.DeuteriumLamp);
            _mapper[_statePacket].AddMap(d => DeuteriumLampTurnOnTime = d, () => DeuteriumLampTurnOnTime, d => _statePacket.DeuteriumLampTurnOnTime = d, () => _statePacket.DeuteriumLampTurnOnTime);
            _mapper[_statePacket].AddMap(d => DeuteriumLampUsageTime = d, () => DeuteriumLampUsageTime, d => _statePacket.DeuteriumLampUsageTime = d, () => _statePacket.DeuteriumLampUsageTime);

            _statePacket.Updated += PacketUpdated;

            _mapper[_detectorSpectrumDataPacket].AddMap(d => SpectrumSamplesInternal = d, () => SpectrumSamplesInternal, floats => _detectorSpectrumDataPacket.Samples = floats, () => _detectorSpectrumDataPacket.Samples);
            _mapper[_detectorSpectrumDataPacket].AddMap(d => SampleStopWaveLength = d, () => SampleStopWaveLength, obj => _detectorSpectrumDataPacket.StopWaveLength = obj, () => _detectorSpectrumDataPacket.StopWaveLength);
            _mapper[_detectorSpectrumDataPacket].AddMap(d => SampleStartWaveLength = d, () => SampleStartWaveLength, obj => _detectorSpectrumDataPacket.StartWaveLength = obj, () => _detectorSpectrumDataPacket.StartWaveLength);
            _mapper[_detectorSpectrumDataPacket].AddMap(d => SpectrumErrorCode = d, () => SpectrumErrorCode, obj => _detectorSpectrumDataPacket.ErrorCode = obj, () => _detectorSpectrumDataPacket.ErrorCode);
            _mapper[_detectorSpectrumDataPacket].AddMap(d => SpectrumRefreshCode = d, () => SpectrumRefreshCode, obj => _detectorSpectrumDataPacket.RefreshCode = obj, () => _detectorSpectrumDataPacket.RefreshCode);

            _detectorSpectrumDataPacket.Updated += PacketUpdated;

            _mapper[_startSpectrumScanPacket].AddMap(d => StartWaveLength = d, () => (ushort)StartWaveLength, d => _startSpectrumScanPacket.StartWaveLength = d, () => _startSpectrumScanPacket.StartWaveLength);
            _mapper[_startSpectrumScanPacket].AddMap(d => StopWaveLength = d, () => (ushort)StopWaveLength, d => _startSpectrumScanPacket.StopWaveLength = d, () => _startSpectrumScanPacket.StopWaveLength);
            _mapper[_startSpectrumScanPacket].AddMap(d => ScanResolution = d, () => (byte)ScanResolution, d => _startSpectrumScanPacket.ScanResolution = d, () => _startSpectrumScanPacket.ScanResolution);
        }

        /// <summary>
        /// Lazily builds the list returned by GetPackets. The assignments inside the initializer
        /// are what set _statePacket, _detectorDataPacket, _detectorSettingsPacket and
        /// _detectorSpectrumDataPacket, so those fields stay null until this property is first
        /// read.
        /// </summary>
        private IPacket<byte>[] Packets => _packets ?? (_packets = new IPacket<byte>[] { _statePacket = new StatePacket(), _detectorDataPacket = new DetectorDataPacket(), new ResponseOkPacket(), new ResponseErrorPacket(), _detectorSettingsPacket = new DetectorSettingsPacket(), _detectorSpectrumDataPacket = new DetectorSpectrumDataPacket(), new SerialNumberPacket() });

        /// <summary>
        /// Copies a received packet's mapped fields into the instrument properties. A settings
        /// packet also re-raises Program, whose default is built from WaveLength. A detector data
        /// packet re-runs CalcStage, so the stage follows the latest wavelength and flags.
        /// </summary>
        private void PacketUpdated(object sender, EventArgs e)
        {
            _mapper[sender].ToOwner();
            if (sender == _detectorSettingsPacket) RaisePropertyChanged(ProgramPropertyName);
            if (sender == _detectorDataPacket) CalcStage();
        }

        /// <summary>
        /// After the base handling, starts a named thread that sends three requests in order, then
        /// polls until IsConnected turns false.
        /// </summary>
        protected override void ClientConnected(object sender, EventArgs e)
        {
            base.ClientConnected(sender, e);
            PanelThreadHelper.StartThread(() =>
            {
                SendPacketWithConfirm(new SerialNumberRequestPacket(), 87);
                SendPacketWithConfirm(new SystemTimePacket(), 17);
                SendPacketWithConfirm(new RequestDetectorSettings(), 81);

                int count = 0;

                while (IsConnected)
                {
                    // Polls every 500 ms. While any calibration or auto-check flag is set the loop
                    // only sleeps, so no data or status request goes out while one of those
                    // commands is pending.
                    Thread.Sleep(500);

                    if (!IsDarkCalibrationStarted && !IsCalibrationStarted && !IsAutoCheckingStarted)
                    {
                        _getDetectorDataPacket.PayLoad = new byte[1];
                        // Asks the device to clear its injection flag while Flag is nonzero; the
                        // Flag setter also sets this when the flag changes to a nonzero value.
                        _getDetectorDataPacket.ResetInjectionFlag = Flag > 0;
                        SendPacketWithConfirm(_getDetectorDataPacket, 88);

                        // On the first pass count is 0, so status is sent and count ends at 1.
                        // Passes at 1 to 4 skip it, and at 5 it is sent and reset. Status
                        // therefore goes out on the first poll and then on every fifth, about
                        // every 2.5 s.
                        if (count % 5 == 0)
                        {
                            SendPacketWithConfirm(new GetStatusPacket(), 91);
                            count = 0;
                        }

                        count++;
                    }
                }
            }, "UVD_Processing");
        }

        protected override void LoadParamInfos(ParamInfos paramInfos)
        {
            // Parameter descriptions are loaded by ParamInfoEngine from this XML resource.
            ParamInfoEngine.LoadParamInfos(paramInfos, "ES_UVD_ParamInfos_Rus.xml");
        }

        protected override IEnumerable<IPacket<byte>> GetPackets()
        {
            return Packets;
        }

        protected override void PacketDeserialized(IPacket<byte> packet)
        {
        }

        public override string PluginId => "Rennodex.Panel.HPLC.EasySep.UVD";

        public override void RunConfig()
        {
        }

        #region InstrumentWrapper

        public override bool IsOnAnalysis(int channel) => false;
        public override string Model { get; }
        public override string SerialNumber { get; }

        /// <summary>
        /// Clearing _isStopping and resetting both processors gives a new run empty sample state.
        /// CalcStage then reports ProcessingNonRealtime before Started is raised. DataType 0 runs
        /// the wavelength program and 1 a spectrum scan; any other value only marks the run
        /// started.
        /// </summary>
        public override void Start()
        {
            _isStopping = false;
            _samplesProcessor.Reset();
            _spectrumSamplesProcessor.Reset();
            IsAnalysis = true;
            CalcStage();
            RaiseStarted();

            switch (DataType)
            {
                case 0:
                    {
                        _waveProgram = GetProgram(Program); // пробуем получить таймпрограмму из метода
                        // A program with several steps is sent to the device. A single step is not
                        // sent and only triggers a zero command when its Zero flag is set; e.g.
                        // Program [0, 254, 1] gives one step with Zero true, so only
                        // ZeroDetectorPacket goes out.
                        if (_waveProgram.Length > 1)
                        {
                            SendProgram();
                        }
                        else if (_waveProgram.FirstOrDefault()?.Zero == true)
                        {
                            SendPacketWithConfirm(new ZeroDetectorPacket(), 16);
                        }

                        // M turns true one second later on a worker thread, while Start returns at
                        // once.
                        PanelThreadHelper.QueueUserWorkItem(() =>
                        {
                            Thread.Sleep(1000);
                            M = true;
                        });
                        break;
                    }
                case 1:
                    {
                        // The scan packet carries the start, stop and resolution that RunMethod
                        // last copied in with ToMember. If RunMethod never reached that copy, the
                        // packet keeps whatever values it had.
                        M = true;
                        SendPacketWithConfirm(_startSpectrumScanPacket, 17);
                        break;
                    }
            }
        }

        #region IsAnalysis
        public const string IsAnalysisPropertyName = "IsAnalysis";
        private bool _isAnalysis;
        public bool IsAnalysis
        {
            get => _isAnalysis;
            set => SetProperty(ref _isAnalysis, value, IsAnalysisPropertyName);
        }
        /// <summary>
        /// Static field rather than const; raised by PacketUpdated when detector settings arrive.
        /// </summary>
        public static string ProgramPropertyName = "Program";

        #endregion

        /// <summary>
        /// Sends each step as time, wavelength and ZeroAfter, where ZeroAfter is 0 when Zero is set
        /// and 1 otherwise. Nothing is sent for an empty program.
        /// </summary>
        private void SendProgram()
        {
            _waveProgram = GetProgram(Program);

            WaveLengthProgramPacket packet = new WaveLengthProgramPacket();
            foreach (ProgramItem item in _waveProgram)
            {
                packet.Program.Add(new WaveLengthProgramPacket.WaveLengthProgram
                {
                    Time = item.Time,
                    WaveLength = item.WaveLength,
                    ZeroAfter = (byte)(item.Zero ? 0 : 1)
                });
            }

            if (packet.Program.Count == 0) return;
            if (packet.Program.Count < 2) // устройство не пишет значение программы если она одна
            {
                // The single step is repeated at _analysisTime with the same wavelength and
                // ZeroAfter, so the device receives two entries.
                var item = packet.Program[0];
                packet.Program.Add(new WaveLengthProgramPacket.WaveLengthProgram
                {
                    Time = _analysisTime,
                    WaveLength = item.WaveLength,
                    ZeroAfter = item.ZeroAfter
                });
            }

            SendPacketWithConfirm(packet, 17);
        }

        /// <summary>
        /// Reads the list as consecutive triples of time, wavelength and zero flag; e.g. [0, 254,
        /// 1, 5, 280, 0] yields (0, 254, true) and (5, 280, false). An item is added at each
        /// triple's first value, so a trailing partial triple still adds one, keeping ProgramItem's
        /// own values for the missing parts. An empty list gives an empty array, and the ushort
        /// cast drops any fraction of the wavelength.
        /// </summary>
        private ProgramItem[] GetProgram(List<double> values)
        {
            var result = new List<ProgramItem>();
            ProgramItem item = null;
            for (int i = 0; i < values.Count; i++)
            {
                switch (i % 3)
                {
                    case 0:
                        item = new ProgramItem();
                        item.Time = values[i];
                        result.Add(item);
                        break;
                    case 1:
                        item.WaveLength = (ushort)values[i];
                        break;
                    case 2:
                        item.Zero = values[i] > 0;
                        break;
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Clears M and IsAnalysis before sending StopPacket. CalcStage is not called here, so the
        /// stage stays ProcessingNonRealtime until the next detector data packet or calibration
        /// flag change recomputes it.
        /// </summary>
        public override void Stop()
        {
            M = false;
            IsAnalysis = false;
            SendPacketWithConfirm(new StopPacket(), 17);
        }
        private bool _methodTransferring;

        /// <summary>
        /// Moves the detector to the first program step's wavelength before a run. While
        /// _methodTransferring is set, CalcStage cannot report Ready, and the finally clears it
        /// even on an early return. The returned event is null on every path.
        /// </summary>
        public override ManualResetEvent RunMethod()
        {
            _methodTransferring = true;
            try
            {
                Thread.Sleep(1000); //чтобы не было наложений метода

                _waveProgram = GetProgram(Program);
                if (_waveProgram.Length < 1) return null;
                ProgramItem item = _waveProgram[0];

                // Copies the current WaveLength, Capacity, OutputDiapason, RiseTime and scan
                // bounds into the outgoing packets. The wavelength is then replaced with the first
                // step's value.
                _mapper[_setDetectorSettingsPacket].ToMember();
                _mapper[_startSpectrumScanPacket].ToMember();

                _setDetectorSettingsPacket.WaveLength = item.WaveLength;

                // No command is sent when the detector already reports that wavelength.
                if (CurrentWaveLength == item.WaveLength) return null;

                SendPacketWithConfirm(_setDetectorSettingsPacket, 17, 3000);
                // Waits for the poll thread to report the new wavelength. count++ < 15 allows 15
                // one-second sleeps, so the wait is at most about 15 s, and the method continues
                // even if the wavelength never matched.
                int count = 0;
                while (CurrentWaveLength != item.WaveLength && count++ < 15) Thread.Sleep(1000);
            }
            finally
            {
                _methodTransferring = false;
            }

            return null;
        }

        #endregion

        #region params

        /// <summary>
        /// The four settings properties are mapped from DetectorSettingsPacket as reported and into
        /// SetDetectorSettingsPacket, which RunMethod sends.
        /// </summary>
        [AssignedParameter(Alias = nameof(WaveLength))]
        public ushort WaveLength
        {
            get => _waveLength;
            set => SetProperty(ref _waveLength, value, WaveLengthPropertyName);
        }
        [AssignedParameter(Alias = nameof(RiseTime))]
        public double RiseTime
        {
            get => _riseTime;
            set => SetProperty(ref _riseTime, value, RiseTimePropertyName);
        }
        [AssignedParameter(Alias = nameof(Capacity))]
        public byte Capacity
        {
            get => _capacity;
            set => SetProperty(ref _capacity, value, CapacityPropertyName);
        }
        [AssignedParameter(Alias = nameof(OutputDiapason))]
        public ushort OutputDiapason
        {
            get => _outputDiapason;
            set => SetProperty(ref _outputDiapason, value, OutputDiapasonPropertyName);
        }
        [MeasuredParameter(Alias = nameof(ErrorCode))]
        public byte ErrorCode
        {
            get => _errorCode;
            set
            {
                // Spreads the code into exclusive warnings: 1 wavelength engine, 2 filter engine,
                // 3 circuit, 4 optical, 5 leak. 0 or any other value clears all five; e.g. 5 sets
                // LeakDetected and clears the other four.
                SetProperty(ref _errorCode, value, ErrorCodePropertyName);
                WaveLengthEngineError = value == 1;
                FilterEngineError = value == 2;
                CircuitSystemFailure = value == 3;
                OpticalSystemFailure = value == 4;
                LeakDetected = value == 5;
            }
        }
        [WarningParameter(Alias = nameof(WaveLengthEngineError))]
        public bool WaveLengthEngineError
        {
            get => _waveLengthEngineError;
            set => SetProperty(ref _waveLengthEngineError, value, WaveLengthEngineErrorPropertyName);
        }
        [WarningParameter(Alias = nameof(FilterEngineError))]
        public bool FilterEngineError
        {
            get => _filterEngineError;
            set => SetProperty(ref _filterEngineError, value, FilterEngineErrorPropertyName);
        }
        [WarningParameter(Alias = nameof(CircuitSystemFailure))]
        public bool CircuitSystemFailure
        {
            get => _circuitSystemFailure;
            set => SetProperty(ref _circuitSystemFailure, value, CircuitSystemFailurePropertyName);
        }
        [WarningParameter(Alias = nameof(OpticalSystemFailure))]
        public bool OpticalSystemFailure
        {
            get => _opticalSystemFailure;
            set => SetProperty(ref _opticalSystemFailure, value, OpticalSystemFailurePropertyName);
        }
        [WarningParameter(Alias = nameof(LeakDetected))]
        public bool LeakDetected
        {
            get => _leakDetected;
            set
            {
                // OnLeakDetected fires only when the value changes to true, so repeated leak
                // reports raise it once until the code moves away from 5.
                if (SetProperty(ref _leakDetected, value, LeakDetectedPropertyName) && LeakDetected)
                    OnLeakDetected?.Invoke(this);
            }
        }
        [MeasuredParameter(Alias = nameof(WaveLengthProgramFlag))]
        public byte WaveLengthProgramFlag
        {
            get => _waveLengthProgramFlag;
            set => SetProperty(ref _waveLengthProgramFlag, value, WaveLengthProgramFlagPropertyName);
        }
        [MeasuredParameter(Alias = nameof(Flag))]
        public byte Flag
        {
            get => _flag;
            set
            {
                // Any change of Flag to a nonzero value marks the run started and makes the next
                // data request ask for the flag to be reset. Writing the same value again does
                // nothing.
                if (SetProperty(ref _flag, value, FlagPropertyName) && value > 0)
                {
                    RaiseStarted();
                    _getDetectorDataPacket.ResetInjectionFlag = true;
                }
            }
        }
        [MeasuredParameter(Alias = nameof(RefreshCode))]
        public byte RefreshCode
        {
            get => _refreshCode;
            set => SetProperty(ref _refreshCode, value, RefreshCodePropertyName);
        }
        /// <summary>
        /// Bound as "Signal" and set only by SamplesReaded from _samplesProcessor output. It raises
        /// a change on every write, even for the same array.
        /// </summary>
        [MeasuredParameter(Alias = "Signal")]
        public float[] Samples
        {
            get => _samples;
            set
            {
                _samples = value;
                RaisePropertyChanged(SamplesPropertyName);
            }
        }
        private float[] _samples = new float[1];
        public const string SamplesPropertyName = "Samples";
        /// <summary>
        /// Raw samples from each detector data packet. Every write is handed to _samplesProcessor,
        /// whose callback later sets Samples.
        /// </summary>
        public float[] InternalSamples
        {
            get => _internalSamples;
            set
            {
                _internalSamples = value;
                RaisePropertyChanged(InternalSamplesPropertyName);
                _samplesProcessor.WriteSamples(value);
            }
        }
        private float[] _internalSamples = new float[1];
        public const string InternalSamplesPropertyName = "InternalSamples";
        [MeasuredParameter(Alias = nameof(CurrentWaveLength))]
        public ushort CurrentWaveLength
        {
            get => _currentWaveLength;
            // Raises a change on every write, together with IsReady, and flags a reported
            // wavelength of 0 as out of norm. RunMethod and CalcStage read this value.
            set
            {
                _currentWaveLength = value;
                RaisePropertyChanged(CurrentWaveLengthPropertyName, IsReadyPropertyName);
                CurrentWaveLengthOutOfNorm = value == 0;
            }
        }
        [WarningParameter(Alias = nameof(CurrentWaveLength))]
        public bool CurrentWaveLengthOutOfNorm
        {
            get => _currentWaveLengthOutOfNorm;
            set
            {
                _currentWaveLengthOutOfNorm = value;
                RaisePropertyChanged(CurrentWaveLengthOutOfNormPropertyName);
            }
        }
        [MeasuredParameter(Alias = nameof(LightEnergy))]
        public double LightEnergy
        {
            get => _lightEnergy;
            set => SetProperty(ref _lightEnergy, value, LightEnergyPropertyName);
        }
        [MeasuredParameter(Alias = nameof(LightEnergyEthalone))]
        public double LightEnergyEthalone
        {
            get => _lightEnergyEthalone;
            set => SetProperty(ref _lightEnergyEthalone, value, LightEnergyEthalonePropertyName);
        }
        [MeasuredParameter(Alias = nameof(DeuteriumLamp))]
        public byte DeuteriumLamp
        {
            get => _deuteriumLamp;
            // _deuteriumLampAssigned is written directly, not through DeuteriumLampAssigned, so a
            // device report does not send a lamp command back. A lamp value of 0 sets the
            // out-of-norm warning.
            set
            {
                _deuteriumLampAssigned = value > 0;
                SetProperty(ref _deuteriumLamp, value, DeuteriumLampPropertyName, DeuteriumLampAssignedPropertyName, IsReadyPropertyName);
                DeuteriumLampOutOfNorm = value == 0;
            }
        }
        [WarningParameter(Alias = nameof(DeuteriumLamp))]
        public bool DeuteriumLampOutOfNorm
        {
            get => _deuteriumLampOutOfNorm;
            set
            {
                _deuteriumLampOutOfNorm = value;
                RaisePropertyChanged(DeuteriumLampOutOfNormPropertyName);
            }
        }
        [MeasuredParameter(Alias = nameof(DeuteriumLampUsageTime))]
        public ushort DeuteriumLampUsageTime
        {
            get => _deuteriumLampUsageTime;
            set => SetProperty(ref _deuteriumLampUsageTime, value, DeuteriumLampUsageTimePropertyName);
        }
        [MeasuredParameter(Alias = nameof(DeuteriumLampTurnOnTime))]
        public ushort DeuteriumLampTurnOnTime
        {
            get => _deuteriumLampTurnOnTime;
            set => SetProperty(ref _deuteriumLampTurnOnTime, value, DeuteriumLampTurnOnTimePropertyName);
        }
        [AssignedParameter(Alias = nameof(DeuteriumLampAssigned))]
        public bool DeuteriumLampAssigned
        {
            get => _deuteriumLampAssigned;
            // Sends a lamp command only when the requested state differs from the device state
            // (DeuteriumLamp > 0); e.g. setting true while DeuteriumLamp is 0 sends IsOn = true.
            set
            {
                SetProperty(ref _deuteriumLampAssigned, value, DeuteriumLampAssignedPropertyName);
                if (DeuteriumLamp > 0 != value)
                {
                    SendPacketWithConfirm(new DeuteriumLampPacket() { IsOn = value }, 17);
                }
            }
        }
        [AssignedParameter(Alias = nameof(StartCalibration))]
        public bool StartCalibration
        {
            get => _startCalibration;
            // Any assignment, true or false, sends the command. The started flag pauses the poll
            // loop and drops the stage to NotReady for as long as SendPacketWithConfirm takes with
            // its five-minute value in milliseconds, and it is cleared after the call returns.
            set
            {
                IsCalibrationStarted = true;
                SendPacketWithConfirm(new StartCalibrationPacket(), 17, (int)TimeSpan.FromMinutes(5).TotalMilliseconds);
                SetProperty(ref _startCalibration, value, StartCalibrationPropertyName);
                IsCalibrationStarted = false;
            }
        }
        [AssignedParameter(Alias = nameof(StartDarkCalibration))]
        public bool StartDarkCalibration
        {
            get => _startDarkCalibration;
            set
            {
                IsDarkCalibrationStarted = true;
                SendPacketWithConfirm(new StartDarkCurrentCalibrationPacket(), 17, (int)TimeSpan.FromMinutes(5).TotalMilliseconds);
                SetProperty(ref _startDarkCalibration, value, StartDarkCalibrationPropertyName);
                IsDarkCalibrationStarted = false;
            }
        }
        [AssignedParameter(Alias = nameof(ResetLamp))]
        public bool ResetLamp
        {
            get => _resetLamp;
            // Any assignment sends the reset, before the value is stored.
            set
            {
                SendPacketWithConfirm(new ResetLampUsagePacket(), 17);
                SetProperty(ref _resetLamp, value, ResetLampPropertyName);
            }
        }
        [AssignedParameter(Alias = nameof(StartAutoChecking))]
        public bool StartAutoChecking
        {
            get => _startAutoChecking;
            // Works like StartCalibration, except that the flag is cleared before the value is
            // stored.
            set
            {
                IsAutoCheckingStarted = true;
                SendPacketWithConfirm(new StartAutoCheckingPacket(), 17, (int)TimeSpan.FromMinutes(5).TotalMilliseconds);
                IsAutoCheckingStarted = false;
                SetProperty(ref _startAutoChecking, value, StartAutoCheckingPropertyName);
            }
        }
        [AssignedParameter(Alias = nameof(StartWaveLength))]
        public int StartWaveLength
        {
            get => _startWaveLength;
            // Also raises the scan aliases derived from it, including SpectrumSignalCountPerScan.
            set => SetProperty(ref _startWaveLength, value, StartWaveLengthPropertyName, "SpectrumSignalStartScan", "SpectrumSignalCountPerScan");
        }
        [AssignedParameter(Alias = nameof(StopWaveLength))]
        public int StopWaveLength
        {
            get => _stopWaveLength;
            set => SetProperty(ref _stopWaveLength, value, StopWaveLengthPropertyName, "SpectrumSignalEndScan", "SpectrumSignalCountPerScan");
        }
        [AssignedParameter(Alias = nameof(ScanResolution))]
        public int ScanResolution
        {
            get => _scanResolution;
            // Clamped to at least 1, which keeps SpectrumSignalCountPerScan from dividing by zero;
            // e.g. 0 or -3 store 1.
            set => SetProperty(ref _scanResolution, Math.Max(value, 1), ScanResolutionPropertyName, "SpectrumSignalCountPerScan");
        }
        private int _scanResolution = 1;
        public const string ScanResolutionPropertyName = "ScanResolution";
        [MeasuredParameter(Alias = "SpectrumSignal")]
        public float[] SpectrumSamples
        {
            get => _spectrumSamples;
            set => SetProperty(ref _spectrumSamples, value, SpectrumSamplesPropertyName);
        }
        private float[] _spectrumSamples = new float[1];
        public const string SpectrumSamplesPropertyName = "SpectrumSamples";
        /// <summary>
        /// Raw data from each spectrum packet, passed on to _spectrumSamplesProcessor, which calls
        /// back SpectrumSamplesReaded.
        /// </summary>
        public float[] SpectrumSamplesInternal
        {
            get => _spectrumSamplesInternal;
            set
            {
                SetProperty(ref _spectrumSamplesInternal, value, SpectrumSamplesInternalPropertyName);
                _spectrumSamplesProcessor.WriteSamples(value);
            }
        }
        private float[] _spectrumSamplesInternal;
        public const string SpectrumSamplesInternalPropertyName = "SpectrumSamplesInternal";
        [MeasuredParameter(Alias = nameof(SampleStartWaveLength))]
        public ushort SampleStartWaveLength
        {
            get => _sampleStartWaveLength;
            set => SetProperty(ref _sampleStartWaveLength, value, SampleStartWaveLengthPropertyName);
        }
        [MeasuredParameter(Alias = nameof(SampleStopWaveLength))]
        public ushort SampleStopWaveLength
        {
            get => _sampleStopWaveLength;
            set => SetProperty(ref _sampleStopWaveLength, value, SampleStopWaveLengthPropertyName);
        }
        [MeasuredParameter(Alias = nameof(SpectrumErrorCode))]
        public byte SpectrumErrorCode
        {
            get => _spectrumErrorCode;
            set => SetProperty(ref _spectrumErrorCode, value, SpectrumErrorCodePropertyName);
        }
        [MeasuredParameter(Alias = nameof(SpectrumRefreshCode))]
        public byte SpectrumRefreshCode
        {
            get => _spectrumRefreshCode;
            set => SetProperty(ref _spectrumRefreshCode, value, SpectrumRefreshCodePropertyName);
        }
        /// <summary>
        /// Each of the three calibration flags recalculates the stage and raises IsReady. While any
        /// of them is set, the poll loop sends nothing.
        /// </summary>
        [WarningParameter(Alias = nameof(IsCalibrationStarted))]
        public bool IsCalibrationStarted
        {
            get => _isCalibrationStarted;
            set
            {
                SetProperty(ref _isCalibrationStarted, value, IsCalibrationStartedPropertyName, "IsCalibrationStartedWrong", IsReadyPropertyName);
                CalcStage();
            }
        }
        [WarningParameter(Alias = nameof(IsDarkCalibrationStarted))]
        public bool IsDarkCalibrationStarted
        {
            get => _isDarkCalibrationStarted;
            set
            {
                SetProperty(ref _isDarkCalibrationStarted, value, IsDarkCalibrationStartedPropertyName, IsReadyPropertyName);
                CalcStage();
            }
        }
        [WarningParameter(Alias = nameof(IsAutoCheckingStarted))]
        public bool IsAutoCheckingStarted
        {
            get => _isAutoCheckingStarted;
            set
            {
                SetProperty(ref _isAutoCheckingStarted, value, IsAutoCheckingStartedPropertyName, IsReadyPropertyName);
                CalcStage();
            }
        }
        [AssignedParameter(Alias = nameof(Frequency))]
        public int Frequency
        {
            get => _frequency;
            // The value is stored first and then used as an index into _frequencies, so only 0 to
            // 5 resolve; e.g. 1 hands 5 to the processor.
            set
            {
                SetProperty(ref _frequency, value, FrequencyPropertyName, "FrequncyPrepared");
                _samplesProcessor.SetFrequency(_frequencies[value]);
            }
        }

        /// <summary>
        /// Rate for the current Frequency index, bound as "Freq".
        /// </summary>
        [AssignedParameter(Alias = "Freq")]
        public int FrequncyPrepared => _frequencies[Frequency];

        [AssignedParameter(Alias = "SpectrumSignalFreq")]
        public double SpectrumFrequency
        {
            // Fixed at 0.25; assignments are ignored.
            get => 1d / 4;
            set { }
        }

        [AssignedParameter(Alias = nameof(Program))]
        public List<double> Program
        {
            // With no stored program, a single step at time 0 on the current WaveLength with no
            // zeroing is built anew on each read, so edits to it are not kept.
            get => _program ?? new List<double> { 0, WaveLength, 0 };
            set
            {
                if (value != null && value.Count > 0) value[0] = 0; //отменяем смещение
                SetProperty(ref _program, value, ProgramPropertyName);
            }
        }

        private int _frequency = 3;
        public const string FrequencyPropertyName = "Frequency";
        private List<double> _program;
        /// <summary>
        /// Last parsed program, refreshed by Start, SendProgram and RunMethod.
        /// </summary>
        private ProgramItem[] _waveProgram;

        [AssignedParameter(Alias = nameof(DataType))]
        public int DataType
        {
            get => _dataType;
            set => SetProperty(ref _dataType, value, DataTypePropertyName);
        }
        private int _dataType;
        public const string DataTypePropertyName = "DataType";

        [AssignedParameter(Alias = nameof(SpectrumSignalCountPerScan))]
        public int SpectrumSignalCountPerScan
        {
            // Integer (end - start) / resolution; e.g. 200 to 400 at resolution 2 gives 100, and
            // 200 to 401 also gives 100. The setter only raises a change and ignores the value.
            get => (SpectrumSignalEndScan - SpectrumSignalStartScan) / ScanResolution;
            set => RaisePropertyChanged("SpectrumSignalCountPerScan");
        }
        [AssignedParameter(Alias = nameof(SpectrumSignalStartScan))]
        public int SpectrumSignalStartScan
        {
            // Alias of StartWaveLength; writes go through it, so its dependent names are raised
            // too.
            get => StartWaveLength;
            set
            {
                StartWaveLength = value;
                RaisePropertyChanged("SpectrumSignalStartScan");
            }
        }
        [AssignedParameter(Alias = nameof(SpectrumSignalEndScan))]
        public int SpectrumSignalEndScan
        {
            // Alias of StopWaveLength; writes go through it, so its dependent names are raised
            // too.
            get => StopWaveLength;
            set
            {
                StopWaveLength = value;
                RaisePropertyChanged("SpectrumSignalEndScan");
            }
        }
        /// <summary>
        /// Set true by Start (after 1 s for DataType 0, at once for 1) and false by Stop.
        /// </summary>
        [MeasuredParameter(Alias = "M")]
        public bool M
        {
            get => _m;
            set => SetProperty(ref _m, value, MPropertyName);
        }
        private bool _m;
        public const string MPropertyName = "M";

        #region Params <<ParamsModel_Host>>

        /// <summary>
        /// Names passed to SetProperty and RaisePropertyChanged, each followed by its backing
        /// field.
        /// </summary>
        public const string WaveLengthPropertyName = "WaveLength";
        private ushort _waveLength;

        public const string RiseTimePropertyName = "RiseTime";
        private double _riseTime;

        public const string CapacityPropertyName = "Capacity";
        private byte _capacity;

        public const string OutputDiapasonPropertyName = "OutputDiapason";
        private ushort _outputDiapason;

        public const string ErrorCodePropertyName = "ErrorCode";
        private byte _errorCode;

        public const string WaveLengthEngineErrorPropertyName = "WaveLengthEngineError";
        private bool _waveLengthEngineError;

        public const string FilterEngineErrorPropertyName = "FilterEngineError";
        private bool _filterEngineError;

        public const string CircuitSystemFailurePropertyName = "CircuitSystemFailure";
        private bool _circuitSystemFailure;

        public const string OpticalSystemFailurePropertyName = "OpticalSystemFailure";
        private bool _opticalSystemFailure;

        public const string LeakDetectedPropertyName = "LeakDetected";
        private bool _leakDetected;

        public const string WaveLengthProgramFlagPropertyName = "WaveLengthProgramFlag";
        private byte _waveLengthProgramFlag;

        public const string FlagPropertyName = "Flag";
        private byte _flag;

        public const string RefreshCodePropertyName = "RefreshCode";
        private byte _refreshCode;

        public const string CurrentWaveLengthPropertyName = "CurrentWaveLength";

        /// <summary>
        /// Raised together with CurrentWaveLength, DeuteriumLamp and the three calibration flags.
        /// </summary>
        public const string IsReadyPropertyName = "IsReady";
        private ushort _currentWaveLength;

        public const string CurrentWaveLengthOutOfNormPropertyName = "CurrentWaveLengthOutOfNorm";
        private bool _currentWaveLengthOutOfNorm;

        public const string LightEnergyPropertyName = "LightEnergy";
        private double _lightEnergy;

        public const string LightEnergyEthalonePropertyName = "LightEnergyEthalone";
        private double _lightEnergyEthalone;

        public const string DeuteriumLampPropertyName = "DeuteriumLamp";
        private byte _deuteriumLamp;

        public const string DeuteriumLampOutOfNormPropertyName = "DeuteriumLampOutOfNorm";
        private bool _deuteriumLampOutOfNorm;

        public const string DeuteriumLampUsageTimePropertyName = "DeuteriumLampUsageTime";
        private ushort _deuteriumLampUsageTime;

        public const string DeuteriumLampTurnOnTimePropertyName = "DeuteriumLampTurnOnTime";
        private ushort _deuteriumLampTurnOnTime;

        public const string DeuteriumLampAssignedPropertyName = "DeuteriumLampAssigned";
        private bool _deuteriumLampAssigned;

        public const string StartCalibrationPropertyName = "StartCalibration";
        private bool _startCalibration;

        public const string StartDarkCalibrationPropertyName = "StartDarkCalibration";
        private bool _startDarkCalibration;

        public const string ResetLampPropertyName = "ResetLamp";
        private bool _resetLamp;

        public const string StartAutoCheckingPropertyName = "StartAutoChecking";
        private bool _startAutoChecking;

        public const string StartWaveLengthPropertyName = "StartWaveLength";
        private int _startWaveLength;

        public const string StopWaveLengthPropertyName = "StopWaveLength";
        private int _stopWaveLength;

        public const string SampleStartWaveLengthPropertyName = "SampleStartWaveLength";
        private ushort _sampleStartWaveLength;

        public const string SampleStopWaveLengthPropertyName = "SampleStopWaveLength";
        private ushort _sampleStopWaveLength;

        public const string SpectrumErrorCodePropertyName = "SpectrumErrorCode";
        private byte _spectrumErrorCode;

        public const string SpectrumRefreshCodePropertyName = "SpectrumRefreshCode";
        private byte _spectrumRefreshCode;

        public const string IsCalibrationStartedPropertyName = "IsCalibrationStarted";
        private bool _isCalibrationStarted;

        public const string IsDarkCalibrationStartedPropertyName = "IsDarkCalibrationStarted";
        private bool _isDarkCalibrationStarted;

        public const string IsAutoCheckingStartedPropertyName = "IsAutoCheckingStarted";
        private bool _isAutoCheckingStarted;

        #endregion


        /// <summary>
        /// A running analysis always wins. Otherwise Ready needs a nonzero wavelength, the lamp on,
        /// no method transfer, a connection and no calibration or auto-check; anything else is
        /// NotReady.
        /// </summary>
        private void CalcStage()
        {
            if (IsAnalysis) InstrumentStage = InstrumentStage.ProcessingNonRealtime;
            else if (CurrentWaveLength > 0 && DeuteriumLamp > 0 && !_methodTransferring && IsConnected && !IsCalibrationStarted && !IsDarkCalibrationStarted && !IsAutoCheckingStarted) InstrumentStage = InstrumentStage.Ready;
            else InstrumentStage = InstrumentStage.NotReady;
        }

        /// <summary>
        /// Callback of _samplesProcessor; publishes its output as Samples.
        /// </summary>
        private void SamplesReaded(float[] samples)
        {
            Samples = samples;
        }

        /// <summary>
        /// Set once a spectrum scan has delivered all its points; cleared by Start.
        /// </summary>
        private bool _isStopping;

        /// <summary>
        /// Output is ignored once the scan is complete. When the processor's Count is 1, 30
        /// zero-filled arrays of scan length are published before the samples. When Count reaches
        /// SpectrumSignalCountPerScan, the scan is marked complete and 30 zero arrays are published
        /// instead of the samples; e.g. 200 to 400 at resolution 2 stops at Count 100.
        /// </summary>
        private void SpectrumSamplesReaded(float[] samples)
        {
            if (_isStopping)
                return;

            if (_spectrumSamplesProcessor.Count == 1)
            {
                for (int i = 0; i < 30; i++)
                    SpectrumSamples = new float[SpectrumSignalCountPerScan];
            }
            if (_spectrumSamplesProcessor.Count >= SpectrumSignalCountPerScan)
            {
                _isStopping = true;

                for (int i = 0; i < 30; i++)
                    SpectrumSamples = new float[SpectrumSignalCountPerScan];
                return;
            }
            SpectrumSamples = samples;
        }

        #endregion
    }
}
