/*
 * Drives a column oven over a TCP packet link. It keeps one instance of each protocol packet,
 * writes the temperature program and commands into them, sends them, and reacts to the packets the
 * device returns in PacketUpdated. The program is a flat float array of four values per step: the
 * first step is the setup packet's InitEvent and the rest come from the EventPackets collection.
 * RunMethod pushes config, setup and every event in that order, then re-arms _firstConnected so
 * the next setup reply triggers a fresh read-back of the stored steps. Status, temperature
 * warnings, leak events and diagnostic results are derived from the state, self-message and
 * diagnostic packets as they update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.VirtualChromatograph.CALNOREN.Properties;

namespace Rennodex.VirtualChromatograph.CALNOREN.Oven9030
{
    internal class Device : BriberexDeviceBase<EventPacket>, ILcDiagnosticSupport, ILcLeakControlDevice, ILcProgrammableDevice
    {
        private readonly InformPacket _informPacket = new InformPacket(nameof(InformPacket));
        private readonly ConfigPacket _configPacket = new ConfigPacket(nameof(ConfigPacket));
        private readonly SetupPacket _setupPacket = new SetupPacket(nameof(SetupPacket));
        private readonly EventPacket _eventPacket = new EventPacket(nameof(EventPacket));
        private readonly StatePacket _statePacket = new StatePacket(nameof(StatePacket));
        private readonly SelfMsgPacket _selfMsgPacket = new SelfMsgPacket(nameof(SelfMsgPacket));
        private readonly DiagDataPacket _diagDataPacket = new DiagDataPacket(nameof(DiagDataPacket));
        /// <summary>
        /// Created on first access by Connection and reused afterwards.
        /// </summary>
        private TcpConnection _connection = null;
        public const string ID = "CALNORENOven";
        /// <summary>
        /// Largest allowed gap between measured and target temperature before TemperatureWrong is
        /// set. The comparison is strict, so a gap of exactly 1.0 still counts as within tolerance.
        /// </summary>
        private const double TemperatureTolerance = 1.0;
        /// <summary>
        /// Set on connect and in RunMethod. The next setup packet from the device clears it and
        /// starts reloading every program step, so the reload happens once per arming.
        /// </summary>
        private bool _firstConnected;
        private const int ParamsCount = 4;

        #region ILcRemoteDevice

        /// <summary>
        /// Returns the six fixed packet instances. The event packet is not listed; steps are
        /// exchanged through EventPackets, each with an index.
        /// </summary>
        internal override IPacket[] GetPackets()
        {
            return new IPacket[]
            {
                _informPacket, _configPacket, _setupPacket, _statePacket, _selfMsgPacket, _diagDataPacket
            };
        }

        public override string Id => ID;

        public override string Serial => "NS";

        public override string Name => Resources.Oven_Device_Name;

        /// <summary>
        /// The endpoint is fixed, and the same connection object is returned on every later access.
        /// </summary>
        public override ILcConnection Connection =>
            _connection ??
            (_connection = new TcpConnection {Ip = new IPAddress(new byte[] {10, 10, 10, 30}), Port = 4242});

        public override void RunMethod()
        {
            // A running oven is stopped and given one second before the new program is written.
            if (_statePacket.State == InstrumentState.Run)
            {
                SendCommand(Oven9030.Command.Stop, true);
                System.Threading.Thread.Sleep(1000);
            }
            SendCommand(Oven9030.Command.None, false);
            SendPacket(new ParametrizedPacket(_configPacket));
            // ProgramCount tells the device how many event steps follow, so it must be set before
            // the setup packet goes out.
            _setupPacket.ProgramCount = (uint) EventPackets.Count;
            SendPacket(new ParametrizedPacket(_setupPacket));
            // Each step is sent with its zero-based position as the last parameter, so three steps
            // go out as indexes 0, 1 and 2.
            SendPacket(new List<ParametrizedPacket>(EventPackets.Select((t, i) => new ParametrizedPacket(t, 0, -1, (uint) i))).ToArray());
            // Arming the flag here makes the setup reply to the following packets cause
            // PacketUpdated to re-read the steps the device stored.
            _firstConnected = true;
            SendCommand(Oven9030.Command.SetOrInitTemp, true);
            SendPacket(new ParametrizedPacket(_setupPacket));

            base.RunMethod();
        }

        /// <summary>
        /// Puts the command into the shared setup packet. With confirm, the setup packet is sent
        /// and the result of waiting for a self-message reply is returned; otherwise true is
        /// returned without waiting.
        /// </summary>
        private bool SendCommand(Command command, bool confirm = true)
        {
            _setupPacket.Command = command;
            if (confirm)
                return SendWithConfirm(new ParametrizedPacket(_setupPacket), _selfMsgPacket);
            SendPacket(new ParametrizedPacket(_selfMsgPacket));
            return true;
        }

        public override void RunConfig()
        {
            SendPacket(new ParametrizedPacket(_configPacket));
            SendPacket(new ParametrizedPacket(_setupPacket));
        }

        public override bool IsReady => _statePacket.State == InstrumentState.Ready && !TemperatureWrong;

        #endregion ILcRemoteDevice

        [IgnoreParameter] public override EventPacket EventPacket => _eventPacket;

        #region Program

        /// <summary>
        /// Flattened program with four floats per step, starting with InitEvent. For example,
        /// InitEvent plus two steps gives 12 values, with times at indexes 0, 4 and 8.
        /// </summary>
        [ModeParameter] public float[] Program
        {
            get
            {
                return Enumerable.Repeat(_setupPacket.InitEvent, 1).Concat(EventPackets).Aggregate(new List<float>(),
                    (acc, e) =>
                    {
                        acc.Add(e.Time);
                        acc.Add(e.Temperature);
                        acc.Add(e.ValveI);
                        acc.Add(e.ValveII);
                        return acc;
                    }).ToArray();
            }
            set
            {
                try
                {
                    // The handler is detached while the collection is rebuilt, so the clear and
                    // the adds do not each trigger change handling. The finally block reattaches
                    // it even if filling throws.
                    EventPackets.CollectionChanged -= EventsCollectionChanged;
                    EventPackets.Clear();
                    var count = value.Length;
                    // The first step always starts at time 0. A non-zero value is overwritten in
                    // the caller's array.
                    if (count > 0 && Math.Abs(value[0] - 0) > float.Epsilon)
                    {
                        value[0] = 0;
                    }
                    var items = new List<EventPacket>();
                    // Adds one event per started group of four values beyond the first group. For
                    // example, 10 values give (10+3)/4 = 3 groups, so 2 new events; 0 to 4 values
                    // give none.
                    while((count + ParamsCount - 1)/ParamsCount > items.Count+1)
                        items.Add(new EventPacket(nameof(EventPacket)));
                    var p = Enumerable.Repeat(_setupPacket.InitEvent, 1).Concat(items).ToArray();
                    // Trailing fields of a partial last group keep their defaults. With 10 values,
                    // the third step gets only time and temperature, from indexes 8 and 9. Valve
                    // values are cast to byte, which drops any fraction.
                    for (var i = 0; i*4 < value.Length; i++)
                    {
                        if(count > i*4)
                            p[i].Time = value[i * 4];
                        if (count > i * 4 + 1)
                            p[i].Temperature = value[i * 4 + 1];
                        if (count > i * 4 + 2)
                            p[i].ValveI = (byte)value[i * 4 + 2];
                        if (count > i * 4 + 3)
                            p[i].ValveII = (byte)value[i * 4 + 3];
                    }
                    // New events are added only after they are filled, while InitEvent is written
                    // in place inside the setup packet.
                    foreach (var item in items)
                        EventPackets.Add(item);
                    RaisePropertyChanged(nameof(Program));
                    RaiseProgramChanged();
                }
                finally
                {
                    EventPackets.CollectionChanged += EventsCollectionChanged;
                }
            }
        }

        #region Temperature

        [MeasuredParameter(Alias = "Temperature")]
        public double MeasuredTemperature => _statePacket.Temperature;

        /// <summary>
        /// There is no target while running. Otherwise the target is the InitEvent temperature,
        /// which is Program[1].
        /// </summary>
        [TargetParameter(Alias = "Temperature")]
        public double ControlledTemperature => _statePacket.State == InstrumentState.Run
            ? double.NaN
            : Program[1];

        /// <summary>
        /// Checked only outside Run. For example, measured 41.5 against a target of 40 gives a gap
        /// of 1.5, which exceeds 1.0 and raises the warning.
        /// </summary>
        [WarningParameter(Alias = "Temperature")]
        public bool TemperatureWrong
            => !(_statePacket.State == InstrumentState.Run) && Math.Abs(MeasuredTemperature - ControlledTemperature) > TemperatureTolerance;

        /// <summary>
        /// Reports 0 instead of Ready while the temperature is off target, so the oven does not
        /// appear ready. Other states pass through as their numeric value.
        /// </summary>
        [MeasuredParameter(Alias = nameof(State))]
        public int State => TemperatureWrong && _statePacket.State == InstrumentState.Ready ? 0 : (int) _statePacket.State;

        #endregion Temperature

        #endregion Program

        /// <summary>
        /// Arms the step reload for the first setup packet received after the connection comes up.
        /// </summary>
        protected override void ConnectedToDevice(object sender, EventArgs e)
        {
            base.ConnectedToDevice(sender, e);
            _firstConnected = true;
        }

        #region Command

        [ModeParameter(Alias = nameof(Command))]
        public int Command
        {
            get { return (int) _setupPacket.Command; }
            // The int is cast to Command without a range check and sent at once, then the setter
            // waits for the self-message reply.
            set
            {
                _setupPacket.Command = (Command) value;
                RaisePropertyChanged(nameof(Command));
                SendWithConfirm(new ParametrizedPacket(_setupPacket), _selfMsgPacket);
            }
        }

        #endregion

        /// <summary>
        /// Handles each packet received from the device. Several branches can fire for a single
        /// packet.
        /// </summary>
        protected override void PacketUpdated(IPacket packet)
        {
            if (packet == _statePacket || packet == _setupPacket)
            {
                RaisePropertyChanged(nameof(MeasuredTemperature), nameof(ControlledTemperature), nameof(TemperatureWrong), nameof(State));
            }
            if (packet == _diagDataPacket)
            {
                // Diagnosis is an index into DiagnosticItemsSetters, so it must lie between 0 and
                // 10, in the order of that list. Any other value makes the list indexer throw.
                DiagnosticItemsSetters[(int) _diagDataPacket.Diagnosis].Invoke(_diagDataPacket.Pass ? DiagResult.Pass : DiagResult.Fail);
            }
            // Any setup or event packet, not only the owned instances, refreshes the program
            // views.
            if (packet is SetupPacket || packet is EventPacket)
            {
                RaisePropertyChanged(nameof(Program));
                RaiseProgramChanged();
            }
            // A leak is raised only when the error code equals the combination of both flags,
            // whether it arrives in the state packet or the self-message packet.
            if (packet == _statePacket && _statePacket.ErrorCode == (ErrorCode.InvalidSetup | ErrorCode.Leak))
            {
                RaiseLeakDetected(this);
            }
            if (packet == _selfMsgPacket && _selfMsgPacket.ErrorCode == (ErrorCode.InvalidSetup | ErrorCode.Leak))
            {
                RaiseLeakDetected(this);
            }
            // Drops the local steps and requests each of the ProgramCount steps by sending an
            // empty event packet with its index. The requests run on a worker thread so the packet
            // handler returns first, and the flag limits this to once per arming.
            if (packet == _setupPacket && _firstConnected)
            {
                _firstConnected = false;
                EventPackets.Clear();
                PanelThreadHelper.QueueUserWorkItem(() =>
                {
                    for (uint i = 0; i < _setupPacket.ProgramCount; i++)
                    {
                        SendPacket(new ParametrizedPacket(new EventPacket(nameof(EventPacket)), 0, 0, i));
                    }
                });
            }
        }

        #region IAnalysis

        public override void StartAnalysis()
        {
            base.StartAnalysis();
            SendCommand(Oven9030.Command.Run);
        }

        /// <summary>
        /// Stop is confirmed before SetOrInitTemp is sent, so the oven goes back to its initial
        /// temperature after the analysis.
        /// </summary>
        public override void StopAnalysis()
        {
            base.StopAnalysis();
            SendCommand(Oven9030.Command.Stop);
            SendCommand(Oven9030.Command.SetOrInitTemp);
        }
        #endregion IAnalysis

        #region ILcDiagnosticSupport

        void ILcDiagnosticSupport.Diagnostic()
        {
            // Clears the current command before starting the diagnosis.
            SendCommand(Oven9030.Command.None);
            SendCommand(Oven9030.Command.DiagnosisStart);
        }

        #endregion ILcDiagnosticSupport

        #region ILcLeakControlDevice

        public event Action<ILcLeakControlDevice> OnLeakDetected;

        protected virtual void RaiseLeakDetected(ILcLeakControlDevice obj)
        {
            OnLeakDetected?.Invoke(obj);
        }

        #endregion ILcLeakControlDevice

        #region ILcProgrammableDevice

        public double AnalysisTime => CalcAnalysisTime(Program);
        public event Action<ILcProgrammableDevice> ProgramChanged;

        /// <summary>
        /// Returns the longest step time, read from every fourth value. For example, {0, 40, 0, 0,
        /// 5, 60, 1, 0} gives 5, and a null or empty program gives 0.
        /// </summary>
        private double CalcAnalysisTime(float[] program)
        {
            return program == null || program.Length == 0
                ? 0
                : program.Where((t, i) => i%4 == 0).Max();
        }

        protected virtual void RaiseProgramChanged()
        {
            ProgramChanged?.Invoke(this);
        }

        #endregion ILcProgrammableDevice

        #region Diagnostic Results

        private DiagResult _vXxxiiiDcheck;
        private DiagResult _diagVddVVcheck;
        private DiagResult _diagVXvDcheck;
        private DiagResult _diagVXxvDcheck;
        private DiagResult _diagVXiiDcheck;
        private DiagResult _diagVVDcheck;
        private DiagResult _diagNVDcheck;
        private DiagResult _diagHeaterTest;
        private DiagResult _diagCoolerTest;
        private DiagResult _diagLeakTest;
        private DiagResult _diagTempSensor;
        /// <summary>
        /// Built on first use by DiagnosticItemsSetters.
        /// </summary>
        private IList<Action<DiagResult>> _itemSetters;

        [MeasuredParameter(Alias = nameof(DiagV_XXXIII_Dcheck))]
        public DiagResult DiagV_XXXIII_Dcheck
        {
            get { return _vXxxiiiDcheck; }
            set { SetProperty(ref _vXxxiiiDcheck, value); }
        }

        [MeasuredParameter(Alias = nameof(DiagVdd_V_Vcheck))]
        public DiagResult DiagVdd_V_Vcheck
        {
            get { return _diagVddVVcheck; }
            set { SetProperty(ref _diagVddVVcheck, value); }
        }

        [MeasuredParameter(Alias = nameof(DiagV_XV_Dcheck))]
        public DiagResult DiagV_XV_Dcheck
        {
            get { return _diagVXvDcheck; }
            set { SetProperty(ref _diagVXvDcheck, value); }
        }

        [MeasuredParameter(Alias = nameof(DiagV_XXV_Dcheck))]
        public DiagResult DiagV_XXV_Dcheck
        {
            get { return _diagVXxvDcheck; }
            set { SetProperty(ref _diagVXxvDcheck, value); }
        }

        [MeasuredParameter(Alias = nameof(DiagV_XII_Dcheck))]
        public DiagResult DiagV_XII_Dcheck
        {
            get { return _diagVXiiDcheck; }
            set { SetProperty(ref _diagVXiiDcheck, value); }
        }

        [MeasuredParameter(Alias = nameof(DiagV_V_Dcheck))]
        public DiagResult DiagV_V_Dcheck
        {
            get { return _diagVVDcheck; }
            set { SetProperty(ref _diagVVDcheck, value); }
        }

        [MeasuredParameter(Alias = nameof(DiagN_V_Dcheck))]
        public DiagResult DiagN_V_Dcheck
        {
            get { return _diagNVDcheck; }
            set { SetProperty(ref _diagNVDcheck, value); }
        }

        [MeasuredParameter(Alias = nameof(DiagHeaterTest))]
        public DiagResult DiagHeaterTest
        {
            get { return _diagHeaterTest; }
            set { SetProperty(ref _diagHeaterTest, value); }
        }

        [MeasuredParameter(Alias = nameof(DiagCoolerTest))]
        public DiagResult DiagCoolerTest
        {
            get { return _diagCoolerTest; }
            set { SetProperty(ref _diagCoolerTest, value); }
        }

        [MeasuredParameter(Alias = nameof(DiagLeakTest))]
        public DiagResult DiagLeakTest
        {
            get { return _diagLeakTest; }
            set { SetProperty(ref _diagLeakTest, value); }
        }

        [MeasuredParameter(Alias = nameof(DiagTempSensor))]
        public DiagResult DiagTempSensor
        {
            get { return _diagTempSensor; }
            set { SetProperty(ref _diagTempSensor, value); }
        }

        /// <summary>
        /// Each entry's position is the diagnosis number carried by the diagnostic packet, so the
        /// entries must not be reordered.
        /// </summary>
        [IgnoreParameter]
        private IList<Action<DiagResult>> DiagnosticItemsSetters => _itemSetters ??
            (_itemSetters = new List<Action<DiagResult>>
            {
                dr => DiagV_XXXIII_Dcheck = dr,
                dr => DiagVdd_V_Vcheck = dr,
                dr => DiagV_XV_Dcheck = dr,
                dr => DiagV_XXV_Dcheck = dr,
                dr => DiagV_XII_Dcheck = dr,
                dr => DiagV_V_Dcheck = dr,
                dr => DiagN_V_Dcheck = dr,
                dr => DiagHeaterTest = dr,
                dr => DiagCoolerTest = dr,
                dr => DiagLeakTest = dr,
                dr => DiagTempSensor = dr
            });

        /// <summary>
        /// Maps each diagnosis flag of the setup packet to a result: 0 stays 0, and any other value
        /// becomes 1.
        /// </summary>
        private void ResetDiagResults()
        {
            DiagCoolerTest = (DiagResult) (_setupPacket.Diagnosis.CoolerTest == 0 ? 0 : 1);
            DiagHeaterTest = (DiagResult) (_setupPacket.Diagnosis.HeaterTest == 0 ? 0 : 1);
            DiagLeakTest = (DiagResult) (_setupPacket.Diagnosis.LeakTest == 0 ? 0 : 1);
            DiagN_V_Dcheck = (DiagResult) (_setupPacket.Diagnosis.N_V_Dcheck == 0 ? 0 : 1);
            DiagTempSensor = (DiagResult) (_setupPacket.Diagnosis.TempSensor == 0 ? 0 : 1);
            DiagV_V_Dcheck = (DiagResult) (_setupPacket.Diagnosis.V_V_Dcheck == 0 ? 0 : 1);
            DiagV_XII_Dcheck = (DiagResult) (_setupPacket.Diagnosis.V_XII_Dcheck == 0 ? 0 : 1);
            DiagV_XV_Dcheck = (DiagResult) (_setupPacket.Diagnosis.V_XV_Dcheck == 0 ? 0 : 1);
            DiagV_XXV_Dcheck = (DiagResult) (_setupPacket.Diagnosis.V_XXV_Dcheck == 0 ? 0 : 1);
            DiagV_XXXIII_Dcheck = (DiagResult) (_setupPacket.Diagnosis.V_XXXIII_Dcheck == 0 ? 0 : 1);
            DiagVdd_V_Vcheck = (DiagResult) (_setupPacket.Diagnosis.Vdd_V_Vcheck == 0 ? 0 : 1);

        }
        #endregion Diagnostic Results
    }
}
