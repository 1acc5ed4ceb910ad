/*
 * Drives an oven over packets. GetPackets hands six packet fields to the base class, and commands
 * travel inside the shared setup packet, paired with the self-message packet as confirmation.
 * PacketUpdated turns incoming packets into property notifications, diagnostic results and leak
 * events. Program is a flat list of floats, four per step: the first step maps to the setup
 * packet's InitEvent and the rest to EventPackets. RunMethod uploads that program and arms a flag,
 * so the next setup update clears EventPackets and sends one event packet per step index.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Properties;
using Rennodex.VirtualChromatograph.CALNOREN.Oven9030;

namespace Rennodex.Panel.HPLC.Calnoren.Oven9030
{
    public class Instrument : BriberexInstrumentBase<EventPacket>, IHPLCLeakControlDevice
    {
        private bool _firstConnected;

        public Instrument()
        {
        }

        private const double TemperatureTolerance = 1;

        protected override void LoadParamInfos(ParamInfos paramInfos)
        {
            ParamInfoEngine.LoadParamInfos(paramInfos, "CALNORENOven_ParamInfos_Rus.xml");
        }

        private readonly InformPacket _informPacket = new InformPacket("InformPacket");
        private readonly ConfigPacket _configPacket = new ConfigPacket("ConfigPacket");
        private readonly SetupPacket _setupPacket = new SetupPacket("SetupPacket");
        private readonly EventPacket _eventPacket = new EventPacket("EventPacket");
        private readonly StatePacket _statePacket = new StatePacket("StatePacket");
        private readonly SelfMsgPacket _selfMsgPacket = new SelfMsgPacket("SelfMsgPacket");
        private readonly DiagDataPacket _diagDataPacket = new DiagDataPacket("DiagDataPacket");

        internal override IPacket[] GetPackets() =>
            new IPacket[] { _informPacket, _configPacket, _setupPacket, _statePacket, _selfMsgPacket, _diagDataPacket };

        /// <summary>
        /// Values per program step, in Program order: time, temperature, ValveI, ValveII.
        /// </summary>
        private const int ParamsCount = 4;

        public override string PluginId => "Rennodex.Panel.HPLC.Calnoren.Oven9030";

        /// <summary>
        /// The setup sent here carries whatever Command was last stored in it; Start, Stop and
        /// RunMethod set it back to None for that reason.
        /// </summary>
        public override void RunConfig()
        {
            SendPacket(new ParametrizedPacket(_configPacket));
            SendPacket(new ParametrizedPacket(_setupPacket));
        }

        /// <summary>
        /// The channel is ignored, so any channel reports on analysis whenever the latest state
        /// packet says Run.
        /// </summary>
        public override bool IsOnAnalysis(int channel) => _statePacket.State == InstrumentState.Run;

        public override string SerialNumber { get; set; }

        public override IEnumerable<UnitVersion> GetVersions()
        {
            yield break;
        }

        public override InstrumentStage InstrumentStage { get; set; }

        public override void Start()
        {
            SendCommand(Oven9030.Command.Run);
            // Stores None back into the shared setup packet after Run, so later setup sends such
            // as RunConfig do not carry Run again.
            SendCommand(Oven9030.Command.None);
        }

        public override void Stop()
        {
            SendCommand(Oven9030.Command.Stop);
            // Same reset to None as in Start.
            SendCommand(Oven9030.Command.None);
        }

        /// <summary>
        /// Sends None, then the setup packet with the new ProgramCount, then every event packet
        /// with its 0-based index as the last argument, then SetOrInitTemp followed by None.
        /// Returns null, so callers get no handle to wait on.
        /// </summary>
        public override ManualResetEvent RunMethod()
        {
            // The step count excludes the initial event; with 5 EventPackets, ProgramCount is 5.
            _setupPacket.ProgramCount = (uint)EventPackets.Count;
            SendCommand(Oven9030.Command.None);
            var packets = new List<ParametrizedPacket>(EventPackets.Select((t, i) => new ParametrizedPacket(t, 0, -1, (uint)i)));
            SendPacket(new ParametrizedPacket(_setupPacket));
            SendPacket(packets.ToArray());
            // Set only after the upload, so the next setup packet update seen in PacketUpdated
            // clears EventPackets and sends one event packet per step.
            _firstConnected = true;
            SendCommand(Oven9030.Command.SetOrInitTemp);
            SendCommand(Oven9030.Command.None);
            return null;
        }

        /// <summary>
        /// The command stays in the shared setup packet for any later setup send. Every caller here
        /// ignores the returned bool.
        /// </summary>
        private bool SendCommand(Command command)
        {
            _setupPacket.Command = command;
            return SendWithConfirm(new ParametrizedPacket(_setupPacket), _selfMsgPacket);
        }

        [AssignedParameter(Alias = nameof(Program))]
        public List<float> Program
        {
            get
            {
                // The initial step always comes first. ValveI and ValveII are widened to float, so
                // InitEvent plus two steps yields 12 values.
                var initEvent = _setupPacket.InitEvent;
                var eventPackets = new[] { initEvent }.Concat(EventPackets);
                var result = new List<float>();
                foreach (var eventPacket in eventPackets)
                {
                    result.Add(eventPacket.Time);
                    result.Add(eventPacket.Temperature);
                    result.Add(eventPacket.ValveI);
                    result.Add(eventPacket.ValveII);
                }

                return result;
            }
            set
            {
                
                try
                {
                    // The handler is detached while EventPackets is rebuilt, so Clear and the Adds
                    // raise no EventsCollectionChanged calls. The finally reattaches it even when
                    // value is null and Count throws.
                    EventPackets.CollectionChanged -= EventsCollectionChanged;
                    EventPackets.Clear();

                    var count = value.Count;
                    // The initial step's time is forced to 0 in the caller's own list, so {5, 40,
                    // 1, 0} is handled as {0, 40, 1, 0}.
                    if (count > 0 && Math.Abs(value[0] - 0) > float.Epsilon)
                    {
                        value[0] = 0;
                    }

                    var eventPackets = new List<EventPacket>();
                    // Builds one packet per group of four after the initial event, a trailing
                    // partial group included; 10 values give 3 groups, so two extra steps, the
                    // last holding only time and temperature.
                    while ((count + ParamsCount - 1) / ParamsCount > eventPackets.Count + 1)
                    {
                        eventPackets.Add(new EventPacket("EventPacket"));
                    }

                    var initEvent = _setupPacket.InitEvent;
                    // Index 0 is the setup packet's InitEvent, so value[0..3] land there and group
                    // n lands in eventPackets[n - 1].
                    var result = new[] { initEvent }.Concat(eventPackets).ToArray();
                    // Each field is written only if the list reaches it, so in a trailing partial
                    // group the missing fields keep whatever the target packet already holds.
                    for (int i = 0; i < value.Count; i += ParamsCount)
                    {
                        var ind = i / ParamsCount;
                        if (count > i)
                        {
                            result[ind].Time = value[i];
                        }

                        if (count > i + 1)
                        {
                            result[ind].Temperature = value[i + 1];
                        }

                        if (count > i + 2)
                        {
                            // The byte cast drops the fraction, so 1.7 becomes valve 1.
                            result[ind].ValveI = (Byte)value[i + 2];
                        }

                        if (count > i + 3)
                        {
                            result[ind].ValveII = (Byte)value[i + 3];
                        }
                    }

                    // Added only after every value is written, while the handler is still
                    // detached.
                    foreach (var eventPacket in eventPackets)
                    {
                        EventPackets.Add(eventPacket);
                    }

                    RaisePropertyChanged(nameof(Program));
                }
                finally
                {
                    EventPackets.CollectionChanged += EventsCollectionChanged;
                }
            }
        }

        [AssignedParameter(Alias = CommandPropertyName)]
        public int Command
        {
            get => (int)_setupPacket.Command;
            set
            {
                // The int is cast to Command without a range check. Unlike Start and Stop, no None
                // follows, so this command stays in the setup packet for later sends.
                _setupPacket.Command = (Command)value;
                SendCommand(_setupPacket.Command);
                RaisePropertyChanged(CommandPropertyName);
            }
        }

        public const string CommandPropertyName = nameof(Command);

        protected override void PacketUpdated(IPacket packet)
        {
            // State and setup packets both feed these four properties, so either one raises all
            // four names.
            if (packet == _statePacket || packet == _setupPacket)
            {
                RaisePropertyChanged("MeasuredTemperature", "ControlledTemperature", "TemperatureWrong", "State");
            }

            if (packet == _diagDataPacket)
            {
                // Diagnosis indexes DiagnosticItemsSetters: 0 sets DiagV_XXXIII_Dcheck and 7 sets
                // DiagHeaterTest, while values outside 0 to 10 are ignored.
                var diagIndex = (int)_diagDataPacket.Diagnosis;
                if (diagIndex >= 0 && diagIndex < DiagnosticItemsSetters.Count)
                {
                    DiagnosticItemsSetters[diagIndex].Invoke(_diagDataPacket.Pass ? DiagResult.WorkingCorrectly : DiagResult.Failed);
                }
            }

            // These are type checks, so any SetupPacket or EventPacket instance refreshes Program,
            // not only the fields held here.
            if (packet is SetupPacket || packet is EventPacket)
            {
                RaisePropertyChanged(nameof(Program));
            }

            // Matches only when ErrorCode equals both flags together; Leak alone, or Leak with any
            // other set of flags, does not raise the event.
            if (packet == _statePacket && _statePacket.ErrorCode == (ErrorCode.InvalidSetup | ErrorCode.Leak))
            {
                RaiseLeakDetected(this);
            }

            // Same exact match, checked on the self-message packet that also confirms commands.
            if (packet == _selfMsgPacket && _selfMsgPacket.ErrorCode == (ErrorCode.InvalidSetup | ErrorCode.Leak))
            {
                RaiseLeakDetected(this);
            }

            // Runs once after RunMethod: the flag is cleared first so later setup updates skip
            // this block, then the sends are handed to PanelThreadHelper.QueueUserWorkItem.
            if (packet == _setupPacket && _firstConnected)
            {
                _firstConnected = false;
                EventPackets.Clear();
                PanelThreadHelper.QueueUserWorkItem(() =>
                    {
                        // ProgramCount is read when the work item runs. Each send carries a fresh
                        // EventPacket with step index i, and 0 where RunMethod passes -1.
                        for (uint i = 0; i < _setupPacket.ProgramCount; i++)
                        {
                            SendPacket(
                                new ParametrizedPacket(new EventPacket("EventPacket"), 0, 0, i));
                        }
                    }
                );

            }
        }

        public event Action<IHPLCLeakControlDevice> OnLeakDetected;

        /// <summary>
        /// The delegate is copied before the null check, so a handler removed between check and
        /// call cannot lead to invoking null.
        /// </summary>
        protected virtual void RaiseLeakDetected(IHPLCLeakControlDevice obj)
        {
            var handler = OnLeakDetected;
            handler?.Invoke(obj);
        }

        private DiagResult _vXxxiiiDcheck;

        [MeasuredParameter(Alias = nameof(DiagV_XXXIII_Dcheck))]
        public DiagResult DiagV_XXXIII_Dcheck
        {
            get => _vXxxiiiDcheck;
            set => SetProperty(ref _vXxxiiiDcheck, value);
        }

        private DiagResult _diagVddVVcheck;

        [MeasuredParameter(Alias = nameof(DiagVdd_V_Vcheck))]
        public DiagResult DiagVdd_V_Vcheck
        {
            get => _diagVddVVcheck;
            set => SetProperty(ref _diagVddVVcheck, value);
        }

        private DiagResult _diagVXvDcheck;

        [MeasuredParameter(Alias = nameof(DiagV_XV_Dcheck))]
        public DiagResult DiagV_XV_Dcheck
        {
            get => _diagVXvDcheck;
            set => SetProperty(ref _diagVXvDcheck, value);
        }

        private DiagResult _diagVXxvDcheck;

        [MeasuredParameter(Alias = nameof(DiagV_XXV_Dcheck))]
        public DiagResult DiagV_XXV_Dcheck
        {
            get => _diagVXxvDcheck;
            set => SetProperty(ref _diagVXxvDcheck, value);
        }

        private DiagResult _diagVXiiDcheck;

        [MeasuredParameter(Alias = nameof(DiagV_XII_Dcheck))]
        public DiagResult DiagV_XII_Dcheck
        {
            get => _diagVXiiDcheck;
            set => SetProperty(ref _diagVXiiDcheck, value);
        }

        private DiagResult _diagVVDcheck;

        [MeasuredParameter(Alias = nameof(DiagV_V_Dcheck))]
        public DiagResult DiagV_V_Dcheck
        {
            get => _diagVVDcheck;
            set => SetProperty(ref _diagVVDcheck, value);
        }

        private DiagResult _diagNVDcheck;

        [MeasuredParameter(Alias = nameof(DiagN_V_Dcheck))]
        public DiagResult DiagN_V_Dcheck
        {
            get => _diagNVDcheck;
            set => SetProperty(ref _diagNVDcheck, value);
        }

        private DiagResult _diagHeaterTest;

        [MeasuredParameter(Alias = nameof(DiagHeaterTest))]
        public DiagResult DiagHeaterTest
        {
            get => _diagHeaterTest;
            set => SetProperty(ref _diagHeaterTest, value);
        }

        private DiagResult _diagCoolerTest;

        [MeasuredParameter(Alias = nameof(DiagCoolerTest))]
        public DiagResult DiagCoolerTest
        {
            get => _diagCoolerTest;
            set => SetProperty(ref _diagCoolerTest, value);
        }

        private DiagResult _diagLeakTest;

        [MeasuredParameter(Alias = nameof(DiagLeakTest))]
        public DiagResult DiagLeakTest
        {
            get => _diagLeakTest;
            set => SetProperty(ref _diagLeakTest, value);
        }

        private DiagResult _diagTempSensor;

        [MeasuredParameter(Alias = nameof(DiagTempSensor))]
        public DiagResult DiagTempSensor
        {
            get => _diagTempSensor;
            set => SetProperty(ref _diagTempSensor, value);
        }

        private IList<Action<DiagResult>> _itemSetters;

        /// <summary>
        /// Built on first use. The order of the entries defines what each DiagDataPacket.Diagnosis
        /// value means, so reordering them reroutes results.
        /// </summary>
        [IgnoreParameter]
        private IList<Action<DiagResult>> DiagnosticItemsSetters => _itemSetters ?? (_itemSetters =
            new List<Action<DiagResult>>
            {
                s => DiagV_XXXIII_Dcheck = s,
                s => DiagVdd_V_Vcheck = s,
                s => DiagV_XV_Dcheck = s,
                s => DiagV_XXV_Dcheck = s,
                s => DiagV_XII_Dcheck = s,
                s => DiagV_V_Dcheck = s,
                s => DiagN_V_Dcheck = s,
                s => DiagHeaterTest = s,
                s => DiagCoolerTest = s,
                s => DiagLeakTest = s,
                s => DiagTempSensor = s,
            });

        /// <summary>
        /// Each result becomes NotChecking when its flag in the setup packet's Diagnosis is 0, and
        /// Checking for any other value.
        /// </summary>
        private void ResetDiagResults()
        {
            DiagCoolerTest = _setupPacket.Diagnosis.CoolerTest == 0 ? DiagResult.NotChecking : DiagResult.Checking;
            DiagHeaterTest = _setupPacket.Diagnosis.HeaterTest == 0 ? DiagResult.NotChecking : DiagResult.Checking;
            DiagLeakTest = _setupPacket.Diagnosis.LeakTest == 0 ? DiagResult.NotChecking : DiagResult.Checking;
            DiagN_V_Dcheck = _setupPacket.Diagnosis.N_V_Dcheck == 0 ? DiagResult.NotChecking : DiagResult.Checking;
            DiagTempSensor = _setupPacket.Diagnosis.TempSensor == 0 ? DiagResult.NotChecking : DiagResult.Checking;
            DiagV_V_Dcheck = _setupPacket.Diagnosis.V_V_Dcheck == 0 ? DiagResult.NotChecking : DiagResult.Checking;
            DiagV_XII_Dcheck = _setupPacket.Diagnosis.V_XII_Dcheck == 0 ? DiagResult.NotChecking : DiagResult.Checking;
            DiagV_XV_Dcheck = _setupPacket.Diagnosis.V_XV_Dcheck == 0 ? DiagResult.NotChecking : DiagResult.Checking;
            DiagV_XXV_Dcheck = _setupPacket.Diagnosis.V_XXV_Dcheck == 0 ? DiagResult.NotChecking : DiagResult.Checking;
            DiagV_XXXIII_Dcheck = _setupPacket.Diagnosis.V_XXXIII_Dcheck == 0 ? DiagResult.NotChecking : DiagResult.Checking;
            DiagVdd_V_Vcheck = _setupPacket.Diagnosis.Vdd_V_Vcheck == 0 ? DiagResult.NotChecking : DiagResult.Checking;
        }
    }
}

namespace Rennodex.Panel.HPLC.Calnoren.Helpers
{
    internal static class BinarySerializableExtension
    {
        /// <summary>
        /// Serializes the packet into a scratch MemoryStream through a WriterWrapper with start 0
        /// and count -1, so the window is open and no field falls outside it. The number of bytes
        /// written is the length.
        /// </summary>
        public static long Length(this IBinarySerializable packet)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                packet.Serialize(new WriterWrapper(new System.IO.BinaryWriter(stream), 0, -1));
                return stream.Length;
            }
        }
    }
}
