/*
 * Drives an oven with two radiators and two valves over the packet protocol of
 * RennodexInstrumentBase. Outgoing commands, configuration and step programs are written into
 * reusable packet instances and sent. Incoming packets reach PacketDeserialized, which updates the
 * serial number, stage, leak event and temperature warnings, and merges single program steps into
 * the four program lists. Each program is a flat list of time/value pairs, so step n sits at
 * indexes 2n and 2n+1. RunMethod sends command 2, then the configuration, then every program step
 * by step with confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.HPLC.Rennodex.Common;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.Oven;

public class Instrument : RennodexInstrumentBase, IHPLCLeakControlDevice, ISingleStartInstrument {
    public Instrument() {
        
    }

    #region OVERRIDES

    /// <summary>
    /// The inform packet is sent once the base class has handled the connection.
    /// </summary>
    protected override void ClientConnected(object sender, EventArgs e) {
        base.ClientConnected(sender, e);
        SendPacket(_informPacket);
    }

    protected override string GetDeviceId() {
        return "RennodexOven";
    }

    protected override void LoadParamInfos(ParamInfos paramInfos) {
        global::Rennodex.Panel.Common.Helpers.ParamInfoEngine.LoadParamInfos(paramInfos, "RennodexOven_ParamInfos_Rus.xml");
    }

    public override string PluginId => "Rennodex.Panel.HPLC.Rennodex.Oven";

    public override void RunConfig() {
        SendPacket(_configPacket);
    }

    public override void ResendData() { }

    /// <summary>
    /// Analysis is judged from the state last read into _statePacket, the same for every channel.
    /// </summary>
    public override bool IsOnAnalysis(int channel) {
        return _statePacket.State == InstrumentState.Analysis;
    }

    public override string Model { get; set; }
    /// <summary>
    /// Formats the two bytes of Serial in machine byte order as hex pairs: on a little-endian
    /// machine 0x1234 gives bytes 34 and 12, so the result is "3412".
    /// </summary>
    public override string SerialNumber => string.Join("", BitConverter.GetBytes(_informPacket.Serial).Select(b => b.ToString("X2")));

    /// <summary>
    /// Start, Stop and RunMethod send command codes 0, 1 and 2 through the shared command packet.
    /// </summary>
    public override void Start() {
        SendCommand(0);
    }
    
    public override void Stop() {
        SendCommand(1);
    }

    #endregion


    #region

    /// <summary>
    /// The configuration goes out before the programs, and each program step passes through
    /// SendPacketWithConfirm in turn.
    /// </summary>
    public override ManualResetEvent RunMethod() {
        SendCommand(2);
        SendPacket(_configPacket);
        SendRadiatorProgram(_radiatorIModePacket, RadiatorIProgram);
        SendRadiatorProgram(_radiatorIIModePacket, RadiatorIIProgram);
        SendValveProgram(_valveIModePacket, ValveIProgram);
        SendValveProgram(_valveIIModePacket, ValveIIProgram);
        
        return null;
    }
    #endregion

    /// <summary>
    /// Builds the packet set the base class works with and keeps it in _packets; the init packet is
    /// supplied separately by GetInitPacket.
    /// </summary>
    protected override IEnumerable<IPacket> GetPackets() {
        return _packets = new IPacket[] {
                _informPacket,
                _configPacket,
                _radiatorIModePacket,
                _radiatorIIModePacket,
                _valveIModePacket,
                _valveIIModePacket,
                _statePacket,
                _diagnosticsPacket,
                _commandPacket
        };
    }

    protected override IPacket GetInitPacket() {
        return _initPacket;
    }
    
    /// <summary>
    /// The one command packet is reused, so its Command field holds the last code sent.
    /// </summary>
    private void SendCommand(byte command) {
        _commandPacket.Command = command;
        SendPacket(_commandPacket);
    }

    /// <summary>
    /// Inform and state packets are matched by reference to the owned instances, the others by
    /// type. For a state packet the leak flag is checked first, then the stage is set and the
    /// temperature warnings are recomputed.
    /// </summary>
    protected override void PacketDeserialized(IPacket packet) {
        base.PacketDeserialized(packet);

        if (ReferenceEquals(packet, _informPacket)) {
            RaisePropertyChanged(nameof(SerialNumber));
        } else if (ReferenceEquals(packet, _statePacket)) {
            if (_statePacket.ErrorCode.HasFlag(ErrorCode.ERR_LEAKAGE)) {
                RaiseLeakDetected(this);
            }
            SetStage(_statePacket.State);
            CheckTemperatureWarnings(_statePacket);
        } else if (packet is CommandPacket commandPacket) {
            // Command 0 arriving from the device is reported as an external start through Started.
            if (commandPacket.Command == 0) {
                RaiseOnExternalStart();
            }
        } else if (packet is RadiatorIModePacket radIModePacket) {
            // Index 1 is the temperature of step 0: for program [10, 40, 20, 60] the controlled
            // temperature is 40; with fewer than two values it is NaN.
            SetRadiatorProgram(radIModePacket, () => RadiatorIProgram, floats => _radiatorIProgram = floats, () => RaisePropertyChanged(nameof(RadiatorIProgram)));
            RadiatorIControlledTemperature = RadiatorIProgram.Count > 1 ? RadiatorIProgram[1] : float.NaN;
        } else if (packet is RadiatorIIModePacket radIIModePacket) {
            SetRadiatorProgram(radIIModePacket, () => RadiatorIIProgram, floats => _radiatorIIProgram = floats, () => RaisePropertyChanged(nameof(RadiatorIIProgram)));
            RadiatorIIControlledTemperature = RadiatorIIProgram.Count > 1 ? RadiatorIIProgram[1] : float.NaN;
        } else if (packet is ValveIModePacket valveIModePacket) {
            SetValveProgram(valveIModePacket, () => ValveIProgram, floats => _valveIProgram = floats, () => RaisePropertyChanged(nameof(ValveIProgram)));
        } else if (packet is ValveIIModePacket valveIIModePacket) {
            SetValveProgram(valveIIModePacket, () => ValveIIProgram, floats => _valveIIProgram = floats, () => RaisePropertyChanged(nameof(ValveIIProgram)));
        }
    }

    /// <summary>
    /// A warning is set when the reading differs from the controlled value by more than 1: 41.5
    /// against 40 gives 1.5 and true. A NaN controlled value makes the difference NaN and the
    /// comparison false, so no warning is raised.
    /// </summary>
    private void CheckTemperatureWarnings(StatePacket statePacket) {
        RadiatorIWrongTemperature = Math.Abs(statePacket.TemperatureRadiatorI - RadiatorIControlledTemperature) > 1;
        RadiatorIIWrongTemperature = Math.Abs(statePacket.TemperatureRadiatorII - RadiatorIIControlledTemperature) > 1;
    }

    /// <summary>
    /// Any state outside the four listed maps to NotReady.
    /// </summary>
    private void SetStage(InstrumentState state) {
        InstrumentStage = state switch {
                InstrumentState.Analysis  => InstrumentStage.Analysis,
                InstrumentState.Ready     => InstrumentStage.Ready,
                InstrumentState.Preparing => InstrumentStage.Preparing,
                InstrumentState.Error     => InstrumentStage.Error,
                _                         => InstrumentStage.NotReady
        };
    }


    /// <inheritdoc />
    public event Action<IHPLCLeakControlDevice> OnLeakDetected;

    /// <summary>
    /// Generates <see cref="OnLeakDetected"/>
    /// event.
    /// </summary>
    /// <param name="obj">Parameter passed to event.</param>
    protected virtual void RaiseLeakDetected(IHPLCLeakControlDevice obj) {
        OnLeakDetected?.Invoke(obj);
    }
    
    [ParamsModelPresenter.AssignedParameter(Alias = nameof(RadiatorIProgram))]
    public List<float> RadiatorIProgram {
        get => _radiatorIProgram;
        // A list with equal content is ignored, and value must not be null because SequenceEqual
        // throws on null. When SeparateTherm is off and SetProperty reports a change, the same
        // list is also assigned to RadiatorIIProgram, so both properties then hold one list
        // instance.
        set {
            if (_radiatorIProgram.SequenceEqual(value)) {
                return;
            }

            if (SetProperty(ref _radiatorIProgram, value) && !_configPacket.SeparateTherm) {
                RadiatorIIProgram = value;
            }
        }
    }

    [ParamsModelPresenter.AssignedParameter(Alias = nameof(ValveIProgram))]
    public List<float> ValveIProgram {
        get => _valveIProgram;
        set {
            if (_valveIProgram.SequenceEqual(value)) {
                return;
            }

            SetProperty(ref _valveIProgram, value);
        }
    }
    
    [ParamsModelPresenter.AssignedParameter(Alias = nameof(RadiatorIIProgram))]
    public List<float> RadiatorIIProgram {
        get => _radiatorIIProgram;
        set {
            if (_radiatorIIProgram.SequenceEqual(value)) {
                return;
            }

            SetProperty(ref _radiatorIIProgram, value);
        }
    }

    [ParamsModelPresenter.AssignedParameter(Alias = nameof(ValveIIProgram))]
    public List<float> ValveIIProgram {
        get => _valveIIProgram;
        set {
            if (_valveIIProgram.SequenceEqual(value)) {
                return;
            }

            SetProperty(ref _valveIIProgram, value);
        }
    }

    [ParamsModelPresenter.ControlledParameter(Alias = $"{nameof(StatePacket)}_{nameof(StatePacket.TemperatureRadiatorI)}")]
    public float RadiatorIControlledTemperature { 
        get => _radiatorIControlledTemperature;
        set => SetProperty(ref _radiatorIControlledTemperature, value);
    }

    [ParamsModelPresenter.WarningParameter(Alias = $"{nameof(StatePacket)}_{nameof(StatePacket.TemperatureRadiatorI)}")]
    public bool RadiatorIWrongTemperature {
        get => _radiatorIWrongTemperature;
        set => SetProperty(ref _radiatorIWrongTemperature, value);
    }


    [ParamsModelPresenter.ControlledParameter(Alias = $"{nameof(StatePacket)}_{nameof(StatePacket.TemperatureRadiatorII)}")]
    public float RadiatorIIControlledTemperature {
        get => _radiatorIiControlledTemperature;
        set => SetProperty(ref _radiatorIiControlledTemperature, value);
    }

    [ParamsModelPresenter.WarningParameter(Alias = $"{nameof(StatePacket)}_{nameof(StatePacket.TemperatureRadiatorII)}")]
    public bool RadiatorIIWrongTemperature {
        get => _RadiatorIIWrongTemperature;
        set => SetProperty(ref _RadiatorIIWrongTemperature, value);
    }
    
    /// <summary>
    /// Packet instances are kept for the instrument's lifetime: outgoing values are written into
    /// them before each send, and PacketDeserialized recognizes incoming data by these same
    /// objects.
    /// </summary>
    private readonly InitPacket _initPacket = new();
    private readonly InformPacket _informPacket = new();
    private readonly ConfigPacket _configPacket = new();
    private readonly RadiatorIModePacket _radiatorIModePacket = new();
    private readonly RadiatorIIModePacket _radiatorIIModePacket = new();
    private readonly ValveIModePacket _valveIModePacket = new();
    private readonly ValveIIModePacket _valveIIModePacket = new();
    private readonly StatePacket _statePacket = new();
    private readonly StartDiagnosticsPacket _startDiagnosticsPacket = new();
    private readonly DiagnosticsPacket _diagnosticsPacket = new();
    private readonly CommandPacket _commandPacket = new();


    /// <summary>
    /// Programs start as empty lists, giving the setters' SequenceEqual a list to compare against.
    /// </summary>
    private List<float> _radiatorIProgram = new();
    private List<float> _valveIIProgram = new();
    private List<float> _valveIProgram = new();
    private List<float> _radiatorIIProgram = new();
    private IPacket[] _packets;
    private float _radiatorIControlledTemperature;
    private bool _radiatorIWrongTemperature;
    private float _radiatorIiControlledTemperature;
    private bool _RadiatorIIWrongTemperature;

    /// <summary>
    /// Trims from the end or pads with default values until the list has count items, changing
    /// source in place and returning it: 3 items padded to 4 gain a 0, and 5 items trimmed to 4
    /// lose the last one.
    /// </summary>
    private IList<T> AdjustListCount<T>(IList<T> source, int count) {
        while (source.Count > count) {
            source.RemoveAt(source.Count - 1);
        }

        while(source.Count < count) {
            source.Add(default);
        }

        return source;
    }
    
    /// <summary>
    /// Merges one received step into a copy of the current program: the copy is resized to
    /// StepCount pairs, and the step is written at StepNumber. With StepCount 3 and StepNumber 1
    /// the list has 6 items, and indexes 2 and 3 get Time and Temperature. StepCount 0 leaves the
    /// stored program untouched. The setter writes the field directly, so the property's equality
    /// check and radiator II copying are skipped, and postSetAction raises the change.
    /// </summary>
    private void SetRadiatorProgram(RadiatorModePacket packet, Func<List<float>> getter, Action<List<float>> setter, Action postSetAction) {
        if (packet is null) {
            return;
        }

        var program = AdjustListCount(getter().ToList(), packet.StepCount * 2);

        if (program.Count == 0) {
            return;
        }
        
        program[packet.StepNumber * 2]     = packet.Time;
        program[packet.StepNumber * 2 + 1] = packet.Temperature;

        setter(program.ToList());
        postSetAction();
    }

    /// <summary>
    /// Same merge as SetRadiatorProgram, with ValvePosition as the second value of each pair.
    /// </summary>
    private void SetValveProgram(ValveModePacket packet, Func<List<float>> getter, Action<List<float>> setter, Action postSetAction) {
        if (packet is null) {
            return;
        }

        var program = AdjustListCount(getter().ToList(), packet.StepCount * 2);
        
        if (program.Count == 0) {
            return;
        }

        program[packet.StepNumber * 2]     = packet.Time;
        program[packet.StepNumber * 2 + 1] = packet.ValvePosition;

        setter(program.ToList());
        postSetAction();
    }

    /// <summary>
    /// The same packet object is refilled for every step: program [10, 40, 20, 60] goes out as step
    /// 0 of 2 with 10 and 40, then step 1 of 2 with 20 and 60.
    /// </summary>
    private void SendRadiatorProgram(RadiatorModePacket packet, IList<float> program) {
        // An odd trailing element is never sent; the loop stops before it.
        var stepCount = program.Count / 2;
        for (byte i = 0; i + 1 < program.Count; i += 2) {
            packet.StepNumber = (byte)(i / 2);
            packet.StepCount = (byte)stepCount;
            packet.Time = program[i];
            packet.Temperature = program[i + 1];
            
            SendPacketWithConfirm(packet, packet, 3000);
        }
    }

    private void SendValveProgram(ValveModePacket packet, IList<float> program) {

        var stepCount = program.Count / 2;
        for (byte i = 0; i + 1 < program.Count; i += 2) {
            packet.StepNumber = (byte)(i / 2);
            packet.StepCount = (byte)stepCount;
            packet.Time = program[i];
            // The float position is cast to byte, which drops the fraction: 2.7 is sent as 2.
            packet.ValvePosition = (byte)program[i + 1];
            
            SendPacketWithConfirm(packet, packet, 3000);
        }
    }

    /// <summary>
    /// Generates <see cref="Started"/>.
    /// </summary>
    protected virtual void RaiseOnExternalStart() {
        Started?.Invoke(this);
    }

    /// <summary>
    /// Raised from RaiseOnExternalStart when a command packet with code 0 is deserialized.
    /// </summary>
    public event Action<IInstrument> Started;
    
    
    #region

    /// <summary>
    /// Property names exposed for code that looks these properties up by name.
    /// </summary>
    public static string RadiatorIControlledTemperaturePropertyName = nameof(RadiatorIControlledTemperature);
    public static string RadiatorIWrongTemperaturePropertyName = nameof(RadiatorIWrongTemperature);

    public static string RadiatorIIControlledTemperaturePropertyName = nameof(RadiatorIIControlledTemperature);
    public static string RadiatorIIWrongTemperaturePropertyName = nameof(RadiatorIIWrongTemperature); 
    

    #endregion
}
