/*
 * Drives the pump through a set of long-lived packet instances that act as its shared state.
 * Incoming packets arrive in PacketDeserialized, where the state packet's code is mapped to an
 * InstrumentStage and its error bits are turned into leak and over-pressure events. Outgoing work
 * is done by sending packets: RunConfig pushes the two configuration packets, RunMethod adds the
 * mode packets from the program manager, and commands go out as fresh CommandPacket instances. The
 * constructor binds the program manager to the three shared mode packet instances, and RunMethod
 * later asks it for them.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.HPLC.Rennodex.Common;
using Rennodex.Panel.HPLC.Rennodex.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Rennodex.Panel.HPLC.Rennodex.Pump
{
    public class Instrument : RennodexInstrumentBase, IHPLCPurgeSupport, IHPLCInstrument, IDiagnosticLogSupport, IHPLCSleepModeSupport, IHPLCLeakControlDevice, IHPLCOverPressuarableDevice, ISingleStartSource
    {
        internal readonly InfoPacket _infoPacket = new InfoPacket();
        internal readonly ConfigPacket _configPacket = new ConfigPacket();
        internal readonly ModeIPacket _modeIPacket = new ModeIPacket();
        internal readonly ModeIIPacket _modeIIPacket = new ModeIIPacket();
        internal readonly ModeIIIPacket _modeIIIPacket = new ModeIIIPacket();
        /// <summary>
        /// Kept out of GetPackets and handed out separately through GetInitPacket.
        /// </summary>
        internal readonly InitPacket _initPacket = new InitPacket();
        /// <summary>
        /// PacketDeserialized identifies the state packet by reference to this instance, so a
        /// separate StatePacket object would neither update the stage nor raise the error events.
        /// </summary>
        internal readonly StatePacket _statePacket = new StatePacket();
        internal readonly DiagnosticConfigPacket _diagnosticConfigPacket = new DiagnosticConfigPacket();
        internal readonly DiagnosticResultPacket _diagnosticResultPacket = new DiagnosticResultPacket();
        internal readonly CommandPacket _commandPacket = new CommandPacket();
        internal readonly CommandCalibrationPacket _commandCalibrationPacket = new CommandCalibrationPacket();
        internal readonly CompressibilityCompensationPacket _compressibilityCompensationPacket = new CompressibilityCompensationPacket();

        internal readonly ProgramManager _programManager = new ProgramManager();

        public Instrument()
        {
            _programManager.Init(_modeIPacket, _modeIIPacket, _modeIIIPacket);
        }

        protected override string GetDeviceId()
        {
            return "RennodexPump";
        }

        protected override void LoadParamInfos(ParamInfos paramInfos)
        {
            ParamInfoEngine.LoadParamInfos(paramInfos, "RennodexPump_ParamInfos_Rus.xml");
        }

        public override string PluginId
        {
            get { return Plugin.Id; }
        }

        public override void RunConfig()
        {
            SendPacket(_configPacket);
            SendPacket(_diagnosticConfigPacket);
        }

        public override void ResendData()
        {
        }

        /// <summary>
        /// True when the last reported state code is 0, the same code SetStage maps to Ready; the
        /// channel argument is not consulted, so every channel gives the same answer.
        /// </summary>
        public override bool IsOnAnalysis(int channel)
        {
            return _statePacket.State == 0;
        }

        public override string Model { get; set; }

        public override string SerialNumber
        {
            // Built from the info packet on each read, so it reflects whatever the latest info
            // packet holds.
            get { return _infoPacket.Serial.ToString(); }
        }

        public override void Start()
        {
            SendCommand(Command.CommandStartAnalysis);
        }

        public override void Stop()
        {
            SendCommand(Command.CommandStopAnalysis);
        }

        /// <summary>
        /// Sends the configuration packet, then the diagnostic configuration, then passes
        /// SendPacket to ProcessAll over the program manager's mode packets, in that order; it
        /// returns null, so callers get no wait handle to block on.
        /// </summary>
        public override System.Threading.ManualResetEvent RunMethod()
        {
            SendPacket(_configPacket);
            SendPacket(_diagnosticConfigPacket);

            _programManager.GetModePackets().ProcessAll(SendPacket);

            return null;
        }

        protected override IEnumerable<IPacket> GetPackets()
        {
            // Lists eleven packet instances; the init packet is not among them.
            return new IPacket[]
                {
                    _infoPacket,
                    _configPacket,
                    _modeIPacket,
                    _modeIIPacket,
                    _modeIIIPacket,
                    _statePacket,
                    _diagnosticConfigPacket,
                    _diagnosticResultPacket,
                    _commandPacket,
                    _commandCalibrationPacket,
                    _compressibilityCompensationPacket
                };
        }

        protected override void PacketDeserialized(IPacket packet)
        {
            // Base handling runs first, before the stage and the events are derived from the
            // packet.
            base.PacketDeserialized(packet);

            if (packet == _statePacket)
            {
                SetStage(_statePacket.State);

                // Always true here, because packet has just matched the StatePacket field; the
                // cast is only used to read ErrorCode.
                if (packet is StatePacket)
                {
                    // Bit 16 or bit 8 of ErrorCode counts as a leak. For example, ErrorCode 24 or
                    // 8 raises OnLeakDetected once, while 2 does not.
                    if (((((StatePacket)packet).ErrorCode & 16) == 16) || ((((StatePacket) packet).ErrorCode & 8) == 8))
                    {
                        var e = OnLeakDetected;
                        if (e != null)
                        {
                            e(this);
                        }
                    }
                }

                // Bit 2 is tested separately, so ErrorCode 10 (8 + 2) raises the leak event and
                // then the over-pressure event for the same packet.
                if (packet is StatePacket && (((StatePacket) packet).ErrorCode & 2) == 2)
                {
                    var handler = OnOverPressure;
                    if (handler != null)
                    {
                        handler(this);
                    }
                }
            }

            // Any deserialized CommandPacket is examined, not only the shared _commandPacket
            // field; only the start-analysis command raises Started.
            if (packet is CommandPacket)
            {
                if (((CommandPacket)packet).Command == Command.CommandStartAnalysis)
                {
                    var handler = Started;
                    if (handler != null)
                    {
                        handler(this);
                    }
                }
            }
        }

        /// <summary>
        /// Maps device state codes 0 to 7 to stages. Codes 2, 4, 5 and 6 all become Delay, and any
        /// value outside 0 to 7 becomes None. Codes 1, 2 and 5 also raise IsPurgingChanged, even
        /// though IsPurging is true only for 5.
        /// </summary>
        private void SetStage(int state)
        {
            switch (state)
            {
                case 0:
                    InstrumentStage = InstrumentStage.Ready;
                    break;
                case 1:
                    InstrumentStage = InstrumentStage.Waiting;
                    var e1 = IsPurgingChanged;
                    if (e1 != null)
                    {
                        e1(this);
                    }
                    break;
                case 2:
                    // In this case the event fires before InstrumentStage is updated, so a handler
                    // reading the stage still sees the previous value; in cases 1 and 5 it sees
                    // the new one.
                    var e2 = IsPurgingChanged;
                    if (e2 != null)
                    {
                        e2(this);
                    }
                    InstrumentStage = InstrumentStage.Delay;
                    break;
                case 3:
                    InstrumentStage = InstrumentStage.Start;
                    break;
                case 4:
                    InstrumentStage = InstrumentStage.Delay;
                    break;
                case 5:
                    InstrumentStage = InstrumentStage.Delay;

                    var e = IsPurgingChanged;
                    if (e != null)
                    {
                        e(this);
                    }
                    break;
                case 6:
                    InstrumentStage = InstrumentStage.Delay;
                    break;
                case 7:
                    InstrumentStage = InstrumentStage.PostRun;
                    break;
                default:
                    InstrumentStage = InstrumentStage.None;
                    break;
            }
        }

        protected override IPacket GetInitPacket()
        {
            return _initPacket;
        }

        private void SendCommand(Command command)
        {
            // Each command gets a new packet, which leaves the shared _commandPacket untouched for
            // GetPackets and parameter binding.
            SendPacket(new CommandPacket() { Command = command});
        }

        protected override IEnumerable<INotifyPropertyChanged> GetParamSources()
        {
            // Only packets implementing INotifyPropertyChanged are kept; the instrument itself and
            // the program manager are then appended as further sources.
            return GetPackets().OfType<INotifyPropertyChanged>().Concat(
                new INotifyPropertyChanged[]
                    {
                        this,
                        _programManager
                    });
        }

        protected override void ClientConnected(object sender, EventArgs e)
        {
            base.ClientConnected(sender, e);

            RaiseAllParamsLoaded();
            SendPacket(_infoPacket);
        }

        #region Properties

        [AssignedParameter(Alias = "AName")]
        public string AName
        {
            get { return _aName; }
            set { SetProperty(ref _aName, value); }
        }

        [AssignedParameter(Alias = "BName")]
        public string BName
        {
            get { return _bName; }
            set { SetProperty(ref _bName, value); }
        }

        [AssignedParameter(Alias = "CName")]
        public string CName
        {
            get { return _cName; }
            set { SetProperty(ref _cName, value); }
        }

        [AssignedParameter(Alias = "DName")]
        public string DName
        {
            get { return _dName; }
            set { SetProperty(ref _dName, value); }
        }

        #region Fields

        public const string FactoryCalibrationPropertyName = "FactoryCalibration";

        private bool _factoryCalibration;

        #endregion

        [AssignedParameter(Alias = "FactoryCalibration")]
        public bool FactoryCalibration
        {
            get { return _factoryCalibration; }
            set
            {
                // The command is sent on every assignment, whether or not SetProperty saw a
                // change, so assigning the same value again sends it again.
                SetProperty(ref _factoryCalibration, value, FactoryCalibrationPropertyName);
                SendCommand(value ? Command.FactoryCalibrationOn : Command.FactoryCalibrationOff);
            }
        }

        /// <summary>
        /// Default display names for the A to D channels until they are assigned.
        /// </summary>
        private string _aName = "A";
        private string _bName = "B";
        private string _cName = "C";
        private string _dName = "D";
        #endregion

        #region IPurgeSupport Members

        public void Purge()
        {
            SendCommand(Command.CommandStartPrime);
        }

        public void StopPurge()
        {
            SendCommand(Command.CommandStopPrime);
        }

        public bool IsPurging
        {
            get { return _statePacket.State == 5; }
        }

        public event Action<IHPLCPurgeSupport> IsPurgingChanged;

        #endregion

        #region ISleepModeSupport Members

        public void Sleep()
        {
        }

        public void StandBy()
        {
        }

        #endregion

        /// <summary>
        /// Builds a one-step mode program (step 0 of 1) with zero flow and zero time. It copies the
        /// A to D values from the current ModeIPacket, so only flow and time differ, and the shared
        /// _modeIPacket itself is not modified.
        /// </summary>
        public void Halt()
        {
            var packet = new ModeIPacket
                {
                    StepCount = 1,
                    StepNumber = 0,
                    A = _modeIPacket.A,
                    B = _modeIPacket.B,
                    C = _modeIPacket.C,
                    D = _modeIPacket.D,
                    Flow = 0,
                    Time = 0
                };

            SendPacket(packet);
        }

        public event Action<IHPLCLeakControlDevice> OnLeakDetected;

        public event Action<IHPLCOverPressuarableDevice> OnOverPressure;
        
        public event Action<IInstrument> Started;
    }
}
