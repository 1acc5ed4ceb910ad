/*
 * Drives a two-cell conductometric detector and keeps one long-lived instance per packet type.
 * Data received into those instances is what the bound properties read. On connection it sends the
 * inform packet; GetInitPacket and GetPackets hand the packet set to the base class.
 * PacketDeserialized reacts to state packets: it refreshes the temperature properties, scales raw
 * readings into SignalI and SignalII, and recomputes InstrumentStage from EnableCells. Start,
 * Stop, RunConfig and RunMethod send commands or the stored settings back to the device.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.HPLC.Rennodex.Common;
using Rennodex.Panel.HPLC.Rennodex.ConductometricDetector;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.TwinConductometricDetector
{
    public class Instrument : RennodexInstrumentBase
    {
        private readonly InitPacket _initPacket = new InitPacket();
        private readonly InformPacket _informPacket = new InformPacket();

        private readonly ConfigPacket1 _configPacket1 = new ConfigPacket1();
        private readonly ConfigPacket2 _configPacket2 = new ConfigPacket2();
        private readonly ModePacket1 _modePacket1 = new ModePacket1();
        private readonly ModePacket2 _modePacket2 = new ModePacket2();
        private readonly StatePacket1 _statePacket1 = new StatePacket1();
        private readonly StatePacket2 _statePacket2 = new StatePacket2();
        private readonly StartDiagnosticsPacket _startDiagnosticsPacket = new StartDiagnosticsPacket();
        private readonly DiagnosticsPacket _diagnosticsPacket = new DiagnosticsPacket();
        private readonly GeneralConfPacket _generalConfigPacket = new GeneralConfPacket();

        /// <summary>
        /// Filled by GetPackets with the same instances held in the fields above.
        /// </summary>
        private IUpdatablePacket[] _packets;

        /// <summary>
        /// Largest gap allowed between measured and target temperature before a Wrong flag turns
        /// true.
        /// </summary>
        private const double TemperatureTolerance = 0.5;

        /// <summary>
        /// Latest scaled signals of cells 1 and 2, written by the SignalI and SignalII setters.
        /// </summary>
        private double _signalI;
        public static string SignalIPropertyName = "SignalI";

        public double _signalIi;
        public static string SignalIiPropertyName = "SignalII";

        protected override string GetDeviceId()
        {
            return "TwinConductometricDetector";
        }

        protected override void LoadParamInfos(ParamInfos paramInfos)
        {
            ParamInfoEngine.LoadParamInfos(paramInfos, "RennodexConductometricDetector_ParamInfos.Rus.xml");
        }

        public override string PluginId
        {
            get => "Rennodex.Panel.HPLC.Rennodex.TwinConductometricDetector";
        }

        /// <summary>
        /// Sends the general configuration before the per-cell ones. RunMethod repeats this
        /// sequence and then adds the mode packets.
        /// </summary>
        public override void RunConfig()
        {
            SendPacket(_generalConfigPacket);
            SendPacket(_configPacket1);
            SendPacket(_configPacket2);
        }

        public override void ResendData()
        {
            
        }

        /// <summary>
        /// True when either cell's last state packet reports Analysis.
        /// </summary>
        public override bool IsOnAnalysis(int channel)
        {
            return _statePacket1.State == InstrumentState.Analysis ||
                   _statePacket2.State == InstrumentState.Analysis;
        }

        public override string Model { get; set; }
        public override string SerialNumber { get; }
        /// <summary>
        /// Command 0 starts and command 1 stops; either is sent to each cell enabled in the general
        /// config.
        /// </summary>
        public override void Start()
        {
            SendCommand(0);
        }

        public override void Stop()
        {
            SendCommand(1);
        }

        /// <summary>
        /// Treats EnableCells as a bit mask: 1 addresses cell 1, 2 addresses cell 2, and 3 sends
        /// two packets, one per cell. A value of 0, or any other value, sends nothing. Each command
        /// packet is built fresh with AnalysisTime 0xFFFF.
        /// </summary>
        private void SendCommand(byte command)
        {
            if (_generalConfigPacket.EnableCells == 1 || _generalConfigPacket.EnableCells == 3)
            {
                SendPacket(new CommandPacket { NumCell = 1, Command = command, AnalysisTime = 0xFFFF });
            }
            if (_generalConfigPacket.EnableCells == 2 || _generalConfigPacket.EnableCells == 3)
            {
                SendPacket(new CommandPacket { NumCell = 2, Command = command, AnalysisTime = 0xFFFF });
            }
        }

        /// <summary>
        /// Sends the full stored setup in order: general config, both cell configs, then both mode
        /// packets. Returns null instead of a wait handle.
        /// </summary>
        public override ManualResetEvent RunMethod()
        {
            SendPacket(_generalConfigPacket);
            SendPacket(_configPacket1);
            SendPacket(_configPacket2);
            SendPacket(_modePacket1);
            SendPacket(_modePacket2);

            return null;
        }

        /// <summary>
        /// Rebuilds _packets on each call and returns it. The init packet is not in this list;
        /// GetInitPacket supplies it separately.
        /// </summary>
        protected override IEnumerable<IPacket> GetPackets()
        {
            return _packets =
                new IUpdatablePacket[]
                {
                    _informPacket,
                    _configPacket1,
                    _configPacket2,
                    _modePacket1,
                    _modePacket2,
                    _statePacket1,
                    _statePacket2,
                    _diagnosticsPacket,
                    _generalConfigPacket,
                };
        }

        protected override IPacket GetInitPacket()
        {
            return _initPacket;
        }

        #region Temperature

        /// <summary>
        /// These properties have empty setters. Measured values come from the state packets and
        /// targets from the mode packets, and PacketDeserialized raises their change notifications.
        /// </summary>
        [MeasuredParameter(Alias = "Temperature1")]
        public double Temperature1Measured
        {
            get => _statePacket1.Temperature;
            set { }
        }

        [ControlledParameter(Alias = "Temperature1")]
        public double Temperature1Target
        {
            get => _modePacket1.Temperature;
            set { }
        }

        /// <summary>
        /// Flags a deviation strictly above 0.5: measured 35.6 against target 35.0 is flagged,
        /// while 35.5 against 35.0 is not.
        /// </summary>
        [WarningParameter(Alias = "Temperature1")]
        public bool Temperature1Wrong
        {
            get => System.Math.Abs(Temperature1Measured - Temperature1Target) > TemperatureTolerance;
            set { }
        }
        [MeasuredParameter(Alias = "Temperature2")]
        public double Temperature2Measured
        {
            get => _statePacket2.Temperature;
            set { }
        }

        [ControlledParameter(Alias = "Temperature2")]
        public double Temperature2Target
        {
            get => _modePacket2.Temperature;
            set { }
        }

        [WarningParameter(Alias = "Temperature2")]
        public bool Temperature2Wrong
        {
            get => System.Math.Abs(Temperature2Measured - Temperature2Target) > TemperatureTolerance;
            set { }
        }
        #endregion


        /// <summary>
        /// Runs the base handling first, then reacts only to state packets; any other packet leaves
        /// the signals and the stage untouched.
        /// </summary>
        protected override void PacketDeserialized(IPacket packet)
        {
            base.PacketDeserialized(packet);

            var readData = false;

            // StatePacket2 derives from StatePacket1, so a cell-2 packet also enters this branch.
            // It then recomputes cell 1's values from the stored _statePacket1.
            if (packet is StatePacket1)
            {
                RaisePropertyChanged(nameof(Temperature1Measured), nameof(Temperature1Target), nameof(Temperature1Wrong));

                // Uses the Range of the same cell's mode packet, so a range change takes effect at
                // the next state packet.
                SignalI = SignalCalculator.Calc(_modePacket1.Range, _statePacket1.Signal);

                readData = true;
            }

            if (packet is StatePacket2)
            {
                RaisePropertyChanged(nameof(Temperature2Measured), nameof(Temperature2Target), nameof(Temperature2Wrong));

                SignalII = SignalCalculator.Calc(_modePacket2.Range, _statePacket2.Signal);

                readData = true;
            }

            if (readData)
            {
                SetInstrumentStage();
            }
        }

        /// <summary>
        /// While IsLocked is true, SignalI and SignalII ignore new values, keeping the last one and
        /// raising no notification.
        /// </summary>
        [MeasuredParameter(Alias = "SignalI")]
        public double SignalI
        {
            get => _signalI;
            set
            {
                if (IsLocked)
                {
                    return;
                }
                _signalI = value;
                RaisePropertyChanged(SignalIPropertyName);
            }
        }

        [MeasuredParameter(Alias = "SignalII")]
        public double SignalII
        {
            get => _signalIi;
            set
            {
                if (IsLocked)
                {
                    return;
                }
                _signalIi = value;
                RaisePropertyChanged(SignalIiPropertyName);
            }
        }

        /// <summary>
        /// Chooses which cell states count, based on EnableCells: 1 or 2 uses that cell alone, and
        /// 3 merges both. Values above 3 leave InstrumentStage unchanged.
        /// </summary>
        private void SetInstrumentStage()
        {
            switch (_generalConfigPacket.EnableCells)
            {
                case 0: // Cell1 off, Cell2 off
                    InstrumentStage = InstrumentStage.Off;
                    break;
                case 1:
                    InstrumentStage = ConvertStage(_statePacket1.State);
                    break;
                case 2:
                    InstrumentStage = ConvertStage(_statePacket2.State);
                    break;
                case 3: // Cell1 on, Cell2 on
                    InstrumentStage = MergeStages(ConvertStage(_statePacket1.State), ConvertStage(_statePacket2.State));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Priority: Off only when every stage is Off, then any Preparation, then Analysis, then
        /// Error, otherwise Ready. For example, Off with Analysis gives Analysis, and Error with
        /// Preparation gives Preparation.
        /// </summary>
        private InstrumentStage MergeStages(params InstrumentStage[] stages)
        {
            var all = stages.All(s => s == InstrumentStage.Off);
            if (all)
                return InstrumentStage.Off;
            var any = stages.Any(s => s == InstrumentStage.Preparation);
            if (any)
                return InstrumentStage.Preparation;
            any = stages.Any(s => s == InstrumentStage.Analysis);
            if (any)
                return InstrumentStage.Analysis;
            any = stages.Any(s => s == InstrumentStage.Error);
            if (any)
                return InstrumentStage.Error;

            return InstrumentStage.Ready;
        }

        /// <summary>
        /// A device state of Ready maps to Off, and any state not listed maps to Ready.
        /// </summary>
        private InstrumentStage ConvertStage(InstrumentState stage)
        {
            switch (stage)
            {
                case InstrumentState.Analysis:
                    return InstrumentStage.Analysis;
                case InstrumentState.Ready:
                    return InstrumentStage.Off;
                case InstrumentState.Preparing:
                    return InstrumentStage.Preparation;
                case InstrumentState.Error:
                    return InstrumentStage.Error;
            }
            return InstrumentStage.Ready;
        }

        /// <summary>
        /// Sends the inform packet before the base connection handling runs.
        /// </summary>
        protected override void ClientConnected(object sender, System.EventArgs e)
        {
            SendPacket(_informPacket);
            base.ClientConnected(sender, e);
        }
    }
}
