/*
 * Adapts the conductometric detector to the shared instrument base by supplying its device id,
 * parameter descriptions, init packet and the set of packets it can receive. Control calls go out
 * through SendPacket: RunConfig sends the config packet, RunMethod sends config then mode, and
 * Start and Stop reuse one command packet with codes 0 and 1. Received data lands in the same
 * packet instances, and PacketDeserialized turns each state packet into an InstrumentStage.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Rennodex.Common;
using Rennodex.Panel.HPLC.Rennodex.Helpers;
using PanelCommon = Rennodex.Panel.Common;

namespace Rennodex.Panel.HPLC.Rennodex.ConductometricDetector
{
    public class Instrument : RennodexInstrumentBase
    {
        /// <summary>
        /// Packet objects live as long as the instrument, so values received into them and values
        /// set before sending share the same instances.
        /// </summary>
        private readonly InitPacket _initPacket = new InitPacket();
        private readonly InformPacket _informPacket = new InformPacket();
        private readonly ConfigPacket _configPacket = new ConfigPacket();
        private readonly ModePacket _modePacket = new ModePacket();
        private StatePacket _statePacket;
        private readonly StartDiagnosticsPacket _startDiagnosticsPacket = new StartDiagnosticsPacket();
        private readonly DiagnosticsPacket _diagnosticsPacket = new DiagnosticsPacket();
        private readonly CommandPacket _commandPacket = new CommandPacket();
        private IPacket[] _packets;
        private readonly ConcurrentQueue<IPacket> _packetQueue = new ConcurrentQueue<IPacket>();

        protected override string GetDeviceId()
        {
            return "ConductometricDetector";
        }

        protected override void LoadParamInfos(ParamInfos paramInfos)
        {
            // Parameter descriptions come from the named XML file through ParamInfoEngine.
            ParamInfoEngine.LoadParamInfos(paramInfos, "RennodexConductometricDetector_ParamInfos.Rus.xml");
        }

        #region IInstrument Members

        public override string PluginId => Plugin.Id;

        public override void ResendData()
        {
            
        }

        /// <summary>
        /// The channel argument is not consulted; the answer depends only on the last State held by
        /// the state packet.
        /// </summary>
        public override bool IsOnAnalysis(int channel)
        {
            return _statePacket.State == InstrumentState.Analysis;
        }

        public override string Model { get; set; }

        public override void RunConfig()
        {
            SendPacket(_configPacket);
        }

        /// <summary>
        /// Config goes first, then mode; returning null gives the caller no event to wait on.
        /// </summary>
        public override ManualResetEvent RunMethod()
        {
            SendPacket(_configPacket);
            SendPacket(_modePacket);

            return null;
        }

        /// <summary>
        /// Read from the inform packet, so it shows 0 until an id 1 frame has been received.
        /// </summary>
        public override string SerialNumber => _informPacket.Serial.ToString();

        public override void Start()
        {
            // The same command packet object is shared by Start and Stop, so the code must be set
            // before each SendPacket.
            _commandPacket.Command = 0;
            SendPacket(_commandPacket);
            EventsLogger.Info(this, "Start");
        }

        public override void Stop()
        {
            _commandPacket.Command = 1;
            SendPacket(_commandPacket);
            EventsLogger.Info(this, "Stop");
        }

        #endregion

        protected override IEnumerable<IPacket> GetPackets()
        {
            // The init and start-diagnostics packets are not registered, so frames with their ids
            // are returned as null on receipt.
            // The base constructor asks for the packets before this class's fields are set. Signal
            // updates are dropped while the instrument reports IsLocked.
            _statePacket ??= new StatePacket(() => IsLocked);
            // Registered ids are 1, 2, 3, 4, 6 and 7, all distinct; the array is also kept in
            // _packets.
            return _packets = new IPacket[] { _informPacket, _configPacket, _modePacket, _statePacket, _diagnosticsPacket, _commandPacket };
        }

        protected override IPacket GetInitPacket()
        {
            return _initPacket;
        }

        protected override void PacketDeserialized(IPacket packet)
        {
            base.PacketDeserialized(packet);
            // Only state packets change the stage; other packets get just the base handling.
            if(packet is StatePacket) 
            {
                // Mapping: Analysis to Run, Ready to WaitAnalysis, Preparing to Idle, Error to
                // Error, and any other value to Undefined.
                switch (_statePacket.State)
                {
                    case InstrumentState.Analysis:
                        InstrumentStage = PanelCommon.Primitives.InstrumentStage.Run;
                        break;
                    case InstrumentState.Ready:
                        InstrumentStage = PanelCommon.Primitives.InstrumentStage.WaitAnalysis;
                        break;
                    case InstrumentState.Preparing:
                        InstrumentStage = PanelCommon.Primitives.InstrumentStage.Idle;
                        break;
                    case InstrumentState.Error:
                        InstrumentStage = PanelCommon.Primitives.InstrumentStage.Error;
                        break;
                    default:
                        InstrumentStage = PanelCommon.Primitives.InstrumentStage.Undefined;
                        break;
                }
            }
        }
    }
}
