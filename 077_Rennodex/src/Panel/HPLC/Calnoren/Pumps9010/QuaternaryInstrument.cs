/*
 * Drives a quaternary HPLC pump by exchanging packet objects with the device through
 * BriberexInstrumentBase. Commands go out by writing one value into the shared SetupPacket and
 * sending it with confirmation. Replies come back through PacketUpdated, which turns state,
 * message and diagnostic packets into properties and events. The gradient program is kept as
 * SetupPacket.InitEvent plus the base's EventPackets collection, and Program flattens or parses it
 * at 10 floats per step. RunMethod uploads setup and events and then arms _firstConnected, so the
 * device's next setup reply makes the pump request each event back.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Converter.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010
{
  /// <summary>
  /// Each device operation ends in SetupPacket sends, and each reply is dispatched by which packet
  /// instance PacketUpdated receives.
  /// </summary>
  public class QuaternaryInstrument :
  BriberexInstrumentBase<EventPacket>,
  IHPLCPurgeSupport,
  IDiagnosticLogSupport,
  IHPLCDiagnosticSupport,
  IHPLCSleepModeSupport,
  IHPLCProgrammableDevice,
  IHPLCLeakControlDevice,
  IDisposable,
  ISingleStartSource,
  ISingleStartInstrument
  {
    public QuaternaryInstrument()
    {
    }

    /// <summary>
    /// Packets are created once and reused for every exchange, and PacketUpdated compares incoming
    /// senders against these exact instances. GetPackets hands every one of them except
    /// _eventPacket to the base.
    /// </summary>
    private readonly InformPacket _informPacket = new InformPacket(nameof(InformPacket));
    private readonly ConfigPacket _configPacket = new ConfigPacket(nameof(ConfigPacket));
    /// <summary>
    /// Command is overwritten before each send, so this one packet carries whichever command was
    /// written last, together with the pressure limits, ProgramCount and InitEvent.
    /// </summary>
    protected readonly SetupPacket SetupPacket = new SetupPacket(nameof(SetupPacket));
    private readonly EventPacket _eventPacket = new EventPacket(nameof(EventPacket));
    private readonly StatePacket _statePacket = new StatePacket(nameof(StatePacket));
    private readonly SelfMsgPacket _selfMsgPacket = new SelfMsgPacket(nameof(SelfMsgPacket));
    private readonly DiagDataPacket _diagDataPacket = new DiagDataPacket(nameof(DiagDataPacket));

    #region DIAGNOSTICS

    private DiagResult _diagBtVXiiVCheck;
    private DiagResult _diagBtPivvCheck;
    private DiagResult _diagBtPiiVvCheck;
    private DiagResult _diagBtDvvCheck;
    private DiagResult _diagBtPIiiIiiVCheck;
    private DiagResult _diagBtNXiiVCheck;
    private DiagResult _diagBtPXiiVCheck;
    private DiagResult _diagBtPXxivVCheck;
    private DiagResult _diagBtAvvCheck;

    [MeasuredParameter(Alias = "DiagBtP_XXIV_VCheck")]
    public DiagResult DiagBtP_XXIV_VCheck
    {
      get { return _diagBtPXxivVCheck; }
      set { SetProperty(ref _diagBtPXxivVCheck, value); }
    }

    [MeasuredParameter(Alias = "DiagBtP_XII_VCheck")]
    public DiagResult DiagBtP_XII_VCheck
    {
      get { return _diagBtPXiiVCheck; }
      set { SetProperty(ref _diagBtPXiiVCheck, value); }
    }

    [MeasuredParameter(Alias = "DiagBtN_XII_VCheck")]
    public DiagResult DiagBtN_XII_VCheck
    {
      get { return _diagBtNXiiVCheck; }
      set { SetProperty(ref _diagBtNXiiVCheck, value); }
    }

    [MeasuredParameter(Alias = "DiagBtP_III_III_VCheck")]
    public DiagResult DiagBtP_III_III_VCheck
    {
      get { return _diagBtPIiiIiiVCheck; }
      set { SetProperty(ref _diagBtPIiiIiiVCheck, value); }
    }

    [MeasuredParameter(Alias = "DiagBtD_V_VCheck")]
    public DiagResult DiagBtD_V_VCheck
    {
      get { return _diagBtDvvCheck; }
      set { SetProperty(ref _diagBtDvvCheck, value); }
    }

    [MeasuredParameter(Alias = "DiagBtA_V_VCheck")]
    public DiagResult DiagBtA_V_VCheck
    {
      get { return _diagBtAvvCheck; }
      set { SetProperty(ref _diagBtAvvCheck, value); }
    }

    [MeasuredParameter(Alias = "DiagBtP_II_V_VCheck")]
    public DiagResult DiagBtP_II_V_VCheck
    {
      get { return _diagBtPiiVvCheck; }
      set { SetProperty(ref _diagBtPiiVvCheck, value); }
    }

    [MeasuredParameter(Alias = "DiagBtP_I_V_VCheck")]
    public DiagResult DiagBtP_I_V_VCheck
    {
      get { return _diagBtPivvCheck; }
      set { SetProperty(ref _diagBtPivvCheck, value); }
    }

    [MeasuredParameter(Alias = "DiagBtV_XII_VCheck")]
    public DiagResult DiagBtV_XII_VCheck
    {
      get { return _diagBtVXiiVCheck; }
      set { SetProperty(ref _diagBtVXiiVCheck, value); }
    }

    /// <summary>
    /// The list position must match the number the device sends in _diagDataPacket.Diagnosis. Index
    /// 0 sets DiagBtP_XXIV_VCheck and index 8 sets DiagBtV_XII_VCheck. Any number outside 0–8 makes
    /// the list indexer throw ArgumentOutOfRangeException inside PacketUpdated.
    /// </summary>
    [IgnoreParameter()]
    private IList<Action<DiagResult>> DiagnosticItemsSetters
    {
      get
      {
        return _itemSetters ?? (_itemSetters = new List<Action<DiagResult>>
          {
            dr => DiagBtP_XXIV_VCheck = dr,
            dr => DiagBtP_XII_VCheck = dr,
            dr => DiagBtN_XII_VCheck = dr,
            dr => DiagBtP_III_III_VCheck = dr,
            dr => DiagBtD_V_VCheck = dr,
            dr => DiagBtA_V_VCheck = dr,

            dr => DiagBtP_II_V_VCheck = dr,
            dr => DiagBtP_I_V_VCheck = dr,
            dr => DiagBtV_XII_VCheck = dr,
          });
      }
    }

    private IList<Action<DiagResult>> _itemSetters;
    #endregion

    public const string ID = "CALNORENPump_Quaternary";
    /// <summary>
    /// Each result is read from the current setup flags: a flag of zero gives DiagResult value 0,
    /// and any other value gives DiagResult value 1.
    /// </summary>
    private void ResetDiagResults()
    {
      DiagBtD_V_VCheck = (DiagResult)(SetupPacket.Diagnosis.BtD_V_VCheck == 0 ? 0 : 1);
      DiagBtA_V_VCheck = (DiagResult)(SetupPacket.Diagnosis.BtD_V_VCheck == 0 ? 0 : 1);
      DiagBtN_XII_VCheck = (DiagResult)(SetupPacket.Diagnosis.BtN_XII_VCheck == 0 ? 0 : 1);
      DiagBtP_III_III_VCheck = (DiagResult)(SetupPacket.Diagnosis.BtP_III_III_VCheck == 0 ? 0 : 1);
      DiagBtP_II_V_VCheck = (DiagResult)(SetupPacket.Diagnosis.BtP_II_V_VCheck == 0 ? 0 : 1);
      DiagBtP_I_V_VCheck = (DiagResult)(SetupPacket.Diagnosis.BtP_I_V_VCheck == 0 ? 0 : 1);
      DiagBtP_XII_VCheck = (DiagResult)(SetupPacket.Diagnosis.BtP_XII_VCheck == 0 ? 0 : 1);
      DiagBtP_XXIV_VCheck = (DiagResult)(SetupPacket.Diagnosis.BtP_XXIV_VCheck == 0 ? 0 : 1);
      DiagBtV_XII_VCheck = (DiagResult)(SetupPacket.Diagnosis.BtV_XII_VCheck == 0 ? 0 : 1);
    }

    protected override void LoadParamInfos(ParamInfos paramInfos)
    {
      ParamInfoEngine.LoadParamInfos(paramInfos, "CALNORENPump_ParamInfos_Rus.xml");
    }

    #region IInstrument
    public override string PluginId => "Rennodex.Panel.HPLC.Calnoren.CALNORENPump_Quaternary";
    #endregion

    #region IConfigChangedUploadDevice
    public override void RunConfig()
    {
      SendPacket(new ParametrizedPacket(_configPacket));
    }

    /// <summary>
    /// The channel argument is ignored, because the pump reports a single run state.
    /// </summary>
    public override bool IsOnAnalysis(int channel)
    {
      return _statePacket.State == State.Run;
    }

    public override string SerialNumber { get; set; }

    /// <summary>
    /// Returns an empty sequence, so callers get no unit versions.
    /// </summary>
    public override IEnumerable<UnitVersion> GetVersions()
    {
      yield break;
    }
    #endregion

    #region IBaseInstrument
    public override InstrumentStage InstrumentStage
    {
      get { return _instrumentStage; }
      set
      {
        var oldValue = _instrumentStage;
        // SetProperty returns true only when the stage really changes, so StageChanged fires once
        // per transition. The old value it carries was captured before the assignment.
        if (SetProperty(ref _instrumentStage, value, InstrumentStagePropertyName))
        {
          RaiseStageChanged(new StageChangedEventArgs(1, oldValue, value));
        }
      }
    }
    public override void Start()
    {
      SendCommand(Command.GradientStart);
    }

    /// <summary>
    /// Each step waits for the device's confirmation on _selfMsgPacket before the next command is
    /// written into SetupPacket.
    /// </summary>
    public override void Stop()
    {
      SendCommand(Command.Stop);
      SendCommand(Command.SetOrInitFlow);
    }

    /// <summary>
    /// The command stays in SetupPacket after the send. Any later plain send of SetupPacket would
    /// repeat it unless Command is reset first, as RunMethod does.
    /// </summary>
    private void SendCommand(Command command)
    {
      SetupPacket.Command = command;
      SendWithConfirm(new ParametrizedPacket(SetupPacket), _selfMsgPacket);      
    }
    #endregion

    #region IProgrammableDevice

    /// <summary>
    /// Order matters here. First the setup goes out with the new event count and no command, then
    /// the indexed events, then SetOrInitFlow so the pump applies the program. Returns null, so
    /// callers get no wait handle.
    /// </summary>
    public override ManualResetEvent RunMethod()
    {
      SetupPacket.ProgramCount = (uint)EventPackets.Count;
      SetupPacket.Command = Command.None;
      SendPacket(new ParametrizedPacket(SetupPacket));

      var packets = new List<ParametrizedPacket>
        (EventPackets.Select((t, i) => new ParametrizedPacket(t, 0, -1, (uint)i)));
      SendPacket(packets.ToArray());
      // Arms the read-back, so the device's next SetupPacket reply makes PacketUpdated request
      // each event again.
      _firstConnected = true;      

      SetupPacket.Command = Command.SetOrInitFlow;
      SendPacket(new ParametrizedPacket(SetupPacket));

      return null;
    }

    #region Parameters

    [AssignedParameter(Alias = nameof(AName))]
    public string AName
    {
      get { return _aName; }
      set { SetProperty(ref _aName, value); }
    }
    private string _aName = "A";

    [AssignedParameter(Alias = nameof(BName))]
    public string BName
    {
      get { return _bName; }
      set { SetProperty(ref _bName, value); }
    }
    private string _bName = "B";

    [AssignedParameter(Alias = nameof(CName))]
    public string CName
    {
      get { return _cName; }
      set { SetProperty(ref _cName, value); }
    }
    private string _cName = "C";

    [AssignedParameter(Alias = nameof(DName))]
    public string DName
    {
      get { return _dName; }
      set { SetProperty(ref _dName, value); }
    }
    private string _dName = "D";
    #endregion
    #endregion

    #region BriberexInstrumentBase
    internal override IPacket[] GetPackets()
    {
      return new IPacket[] { _informPacket, _configPacket, SetupPacket, _statePacket, _selfMsgPacket, _diagDataPacket };
    }

    protected override void PacketUpdated(IPacket sender)
    {
      base.PacketUpdated(sender);

      // Any EventPacket instance matches here, including the fresh ones created for the read-back.
      // The later checks compare exact instances instead.
      if (sender is EventPacket)
      {
        RaisePropertyChanged(nameof(Program));
        RaiseProgramChanged();
      }
      if (sender == _statePacket)
      {
        RaisePropertyChanged(nameof(Pressure));
        InstrumentStage = CalcStage(_statePacket.State);
        // Leak is tested as a flag, so OnLeakDetected fires on every state update that carries it,
        // even alongside other error bits.
        if (_statePacket.ErrorCode.HasFlag(ErrorCode.Leak))
        {
          OnLeakDetected?.Invoke(this);
        }
      }
      if (sender == SetupPacket)
      {
        RaisePropertyChanged(nameof(MaxPressure));
        RaisePropertyChanged(nameof(MinPressure));
        if (_firstConnected)
        {
          // The flag is cleared before the work is queued, so later setup updates do not repeat
          // the read-back. The loop reads ProgramCount when the worker runs, not when the work is
          // queued.
          _firstConnected = false;
          PanelThreadHelper.QueueUserWorkItem(() =>
          {
            for (uint i = 0; i < SetupPacket.ProgramCount; i++)
            {
              SendPacket(new ParametrizedPacket(new EventPacket("EventPacket"), 0, 0, i));
            }
          });
        }
      }
      if (sender == _selfMsgPacket)
      {
        ConstructMessage();
      }
      if (sender == _diagDataPacket)
      {
        // A passing item becomes Complete and a failing one becomes Error. Other items keep the
        // values set by ResetDiagResults.
        DiagnosticItemsSetters[(int)_diagDataPacket.Diagnosis](_diagDataPacket.Pass ? DiagResult.Complete : DiagResult.Error);
      }
    }

    /// <summary>
    /// Ready, Pressure and Purging raise IsPurgingChanged so listeners re-read IsPurging. Any state
    /// not listed falls back to Initialization.
    /// </summary>
    private InstrumentStage CalcStage(State state)
    {
      switch (state)
      {
        case State.Initializing:
          return InstrumentStage.Initialization;
        case State.Ready:
          IsPurgingChanged?.Invoke(this);
          return InstrumentStage.Ready;
        case State.Run:
          return InstrumentStage.Analyz;
        case State.Pressure:
          IsPurgingChanged?.Invoke(this);
          return InstrumentStage.PreAnalyz;
        case State.Diagnosis:
          return InstrumentStage.PreAnalyz;
        case State.Halt:
          return InstrumentStage.Initialization;
        case State.Fault:
          return InstrumentStage.Error;
        case State.Purging:
          IsPurgingChanged?.Invoke(this);
          return InstrumentStage.PreAnalyz;
      }

      return InstrumentStage.Initialization;
    }

    protected override void ClientConnected(object sender, EventArgs e)
    {
      base.ClientConnected(sender, e);
      // A new connection re-arms the event read-back for the first setup reply.
      _firstConnected = true;
    }

    /// <summary>
    /// A NewValue outside the listed codes leaves Message unchanged. Because Message raises events
    /// only on change, a repeated code is reported once.
    /// </summary>
    private void ConstructMessage()
    {
      switch (_selfMsgPacket.Message)
      {
        case MessageType.State:
          Message = Message.State;
          break;
        case MessageType.ExternalIn:
          {
            switch (_selfMsgPacket.NewValue)
            {
              case 0:
                Message = Message.ExtInStart;
                break;
              case 1:
                Message = Message.ExtInReady;
                break;
              case 2:
                Message = Message.ExtInNotReady;
                break;
            }
            break;
          }
        case MessageType.ExternalOut:
          switch (_selfMsgPacket.NewValue)
          {
            case 0:
              Message = Message.ExtOutMarkoutOff;
              break;
            case 1:
              Message = Message.ExtOutMarkoutOn;
              break;
            case 2:
              Message = Message.ExtOutMarkoutPulse;
              break;
            case 3:
              Message = Message.ExtInReady;
              break;
            case 4:
              Message = Message.ExtInNotReady;
              break;
          }
          break;
        case MessageType.Error:
          switch (_selfMsgPacket.NewValue)
          {
            case 0:
              Message = Message.ErrorNone;
              break;
            case 1:
              Message = Message.ErrorInvalidConfig;
              break;
            case 2:
              Message = Message.ErrorInvalidSetup;
              break;
            case 3:
              Message = Message.ErrorInvalidService;
              break;
            case 4:
              Message = Message.ErrorHighPressure;
              break;
            case 5:
              Message = Message.ErrorLowPressure;
              break;
            case 6:
              Message = Message.ErrorHighFlow;
              break;
            case 7:
              Message = Message.ErrorLowFlow;
              break;
            case 8:
              Message = Message.ErrorLeak;
              break;
          }
          break;
      }
    }

    #endregion
    #region IProgrammableDevice
    [AssignedParameter]
    public virtual List<float> Program
    {
      get
      {
        // InitEvent always comes first, so the list holds at least 10 floats. For example,
        // InitEvent plus 2 events gives 30 values, with the step times at indices 0, 10 and 20.
        IEnumerable<EventPacket> packets =
          Enumerable.Repeat(SetupPacket.InitEvent, 1).Concat(EventPackets);
        var program = new List<float>();
        foreach (var packet in packets)
        {
          program.Add(packet.Time);
          program.Add(packet.Flow);
          program.Add(packet.PercentA);
          program.Add(packet.PercentB);
          program.Add(packet.PercentC);
          program.Add(packet.PercentD);
          program.Add((float)packet.SwitchI);
          program.Add((float)packet.SwitchII);
          program.Add(packet.Curve);
          program.Add((float)packet.MarkOut);
        }
        return program;
      }

      set
      {
        try
        {
          // The handler is detached so that clearing and refilling do not fire
          // EventsCollectionChanged for each item. The finally block reattaches it even when
          // parsing throws, and the exception is logged, not rethrown.
          EventPackets.CollectionChanged -= this.EventsCollectionChanged;
          EventPackets.Clear();
          var count = value.Count;
          // The first step must start at time zero. This writes into the caller's list, so a first
          // value of 2.5 becomes 0 there too.
          if (count > 0 && Math.Abs(value[0]) > float.Epsilon)
          {
            value[0] = 0;
          }
          var newPackets = new List<EventPacket>();
          // Builds one new event per block of ParamsCount values beyond the first block, which
          // goes into SetupPacket.InitEvent; a trailing partial block counts too. For example, 30
          // values give 2 new events, and so do 25.
          while ((count + ParamsCount - 1) / ParamsCount > newPackets.Count + 1)
          {
            newPackets.Add(new EventPacket("EventPacket"));
          }
          // InitEvent is updated in place and is not added to EventPackets. Only newPackets join
          // the collection afterwards.
          var allPackets = Enumerable.Repeat(SetupPacket.InitEvent, 1).Concat(newPackets).ToArray();
          for (int i = 0; i < value.Count; i += ParamsCount)
          {
            var eventPacket = allPackets[i / ParamsCount];
            // Each field is written only if the list reaches it, so a trailing partial block
            // leaves the missing fields at their defaults. For example, 25 values fill InitEvent,
            // one full event, and only Time through PercentD of the last event.
            if (count > i)
            {
              eventPacket.Time = value[i];
            }
            if (count > i + 1)
            {
              // Flow is clamped to 0–50 in semi-preparative mode and to 0–10 otherwise. For
              // example, 12 is stored as 10 normally and as 12 in semi-preparative mode.
              eventPacket.Flow = SemiPreparativeMode ? 
                ToRange(value[i + 1], 0, 50) : 
                ToRange(value[i + 1], 0, 10);
            }
            if (count > i + 2)
            {
              eventPacket.PercentA = value[i + 2];
            }
            if (count > i + 3)
            {
              eventPacket.PercentB = value[i + 3];
            }
            if (count > i + 4)
            {
              eventPacket.PercentC = value[i + 4];
            }
            if (count > i + 5)
            {
              eventPacket.PercentD = value[i + 5];
            }
            if (count > i + 6)
            {
              // Float-to-enum and float-to-byte casts drop the fraction, so 1.7 becomes 1.
              eventPacket.SwitchI = (SwitchState)value[i + 6];
            }
            if (count > i + 7)
            {
              eventPacket.SwitchII = (SwitchState)value[i + 7];
            }
            if (count > i + 8)
            {
              eventPacket.Curve = (byte)value[i + 8];
            }
            if (count > i + 9)
            {
              eventPacket.MarkOut = (MarkoutState)value[i + 9];
            }
          }
          // Events are added only after all fields are filled, so collection listeners never see a
          // half-built event.
          foreach (var eventPacket in newPackets)
          {
            EventPackets.Add(eventPacket);
          }
          RaisePropertyChanged(nameof(Program));
          RaiseProgramChanged();
        }
        catch (Exception e)
        {
          EventsLogger.Error(this, e, "{662D20B0-CBDA-4FD0-8787-B06E85BE34C5}");
        }
        finally
        {
          EventPackets.CollectionChanged += this.EventsCollectionChanged;
        }
      }
    }

    /// <summary>
    /// Clamps value into the range min to max. For example, -3 with a range of 0 to 10 gives 0.
    /// </summary>
    private static float ToRange(float value, float min, float max)
    {
      return Math.Min(Math.Max(value, min), max);
    }

    [AssignedParameter(Alias = nameof(SemiPreparativeMode))]
    public bool SemiPreparativeMode
    {
      get { return _semiPreparativeMode; }
      set 
      { 
        // Listeners of Program are notified too. Flows already stored are not re-clamped, and the
        // new range applies only the next time Program is set.
        SetProperty(ref _semiPreparativeMode, value, SemiPreparativeModePropertyName, nameof(Program)); 
        RaiseProgramChanged();
      }
    }
    
    /// <summary>
    /// Public name passed to SetProperty for change notification.
    /// </summary>
    public string SemiPreparativeModePropertyName = nameof(SemiPreparativeMode);
    private bool _semiPreparativeMode;

    private const double PressureConst = 0.0068948;
    [MeasuredParameter(Alias = "Device_Pressure")]
    public float Pressure
    {
      // The raw device pressure is scaled by PressureConst. For example, a raw value of 1000 reads
      // as 6.8948. The setter discards writes, because the value is measured.
      get { return Convert.ToSingle(_statePacket.Pressure * PressureConst); }
      // ReSharper disable once ValueParameterNotUsed
      set { }
    }

    [AssignedParameter]
    public float MaxPressure
    {
      get
      {
        return Convert.ToSingle(SetupPacket.MaxPressure * PressureConst);
      }
      set
      {
        // Divides by the same constant the getter multiplies by. For example, 40 is stored as
        // about 5801.47. Only the local SetupPacket changes, and the value reaches the device with
        // the next SetupPacket send.
        SetupPacket.MaxPressure = Convert.ToSingle((value) / PressureConst);
        RaisePropertyChanged(nameof(MaxPressure));
      }
    }
    /// <summary>
    /// Used by Sleep as the flow of the first program step.
    /// </summary>
    [AssignedParameter]
    public float StandByFlow
    {
      get
      {
        return _standByFlow;
      }
      set
      {
        SetProperty(ref _standByFlow, value);
      }
    }

    [AssignedParameter]
    public float MinPressure
    {
      get
      {
        return Convert.ToSingle(SetupPacket.MinPressure * PressureConst);
      }
      set
      {
        SetupPacket.MinPressure = Convert.ToSingle(value / PressureConst);
        RaisePropertyChanged(nameof(MinPressure));
      }
    }

    [MeasuredParameter(Alias = nameof(Message))]
    public Message Message
    {
      get
      {
        return _message;
      }
      set
      {
        // Started is raised only when Message changes to ExtInStart, not when it is set to
        // ExtInStart again.
        if (SetProperty(ref _message, value))
        {
          if (value == Message.ExtInStart)
          {
            RaiseExternalStart();
          }
        }
      }
    }
    [IgnoreParameter]
    public EventPacket EventPacket
    {
      get
      {
        return _eventPacket;
      }
    }

    private void RaiseExternalStart()
    {
      Started?.Invoke(this);
    }
    #endregion

    private Message _message;
    private float _standByFlow;
    private bool _firstConnected;
    private InstrumentStage _instrumentStage;
    private const int ParamsCount = 10;

    #region IPurgeTransfiguredDevice
    /// <summary>
    /// Flow is set or initialized before the purge command, and each command waits for
    /// confirmation.
    /// </summary>
    void IHPLCPurgeSupport.Purge()
    {
      SendCommand(Command.SetOrInitFlow);
      SendCommand(Command.Purge);
    }

    void IHPLCPurgeSupport.StopPurge()
    {
      SendCommand(Command.Stop);
      SendCommand(Command.SetOrInitFlow);
    }

    public bool IsPurging
    {
      get
      {
        // Read live from the last state packet. IsPurgingChanged only tells listeners to query it
        // again.
        return _statePacket.State == State.Purging;
      }
    }
    public event Action<IHPLCPurgeSupport> IsPurgingChanged;
    #endregion
    #region ISleepTransfiguredDevice
    void IHPLCSleepModeSupport.Sleep()
    {
      // The getter builds a fresh list, so editing it changes nothing until it is assigned back.
      // Only the first step's time and flow are replaced, and later steps are kept. The setter
      // then clamps StandByFlow to the current flow range.
      var program = Program.Count >= 2 ? Program : new List<float> { 0, StandByFlow };
      program[0] = 0;
      program[1] = StandByFlow;
      Program = program;
      // Waits one second between rebuilding the program and uploading it with RunMethod.
      Thread.Sleep(1000);
      RunMethod();
    }

    public void Halt()
    {
      // Stops first, then halts pumping, each command confirmed in turn.
      SendCommand(Command.Stop);
      SendCommand(Command.HaltPumping);
    }
    #endregion
    #region IProgrammableDevice

    public double AnalysisTime
    {
      get
      {
        return CalcAnalysisTime(Program);
      }
    }
    public event Action<IHPLCProgrammableDevice> ProgramChanged;
    protected virtual void RaiseProgramChanged()
    {
      ProgramChanged?.Invoke(this);
    }

    /// <summary>
    /// Takes the largest step time, that is, every tenth value. For example, times 0, 5 and 12 give
    /// 12. A null or empty list gives 0.
    /// </summary>
    private double CalcAnalysisTime(List<float> program)
    {
      return program == null || program.Count == 0 ? 0 : program.Where((t, i) => i % ParamsCount == 0).Max();
    }
    #endregion
    #region IDiagnosticTransfiguredDevice
    public void Diagnostic()
    {
      // Results are reset from the setup flags before the run, then Command goes to None and then
      // to DiagnosisStart. Per-item results arrive later through _diagDataPacket in PacketUpdated.
      ResetDiagResults();     
      SendCommand(Command.None);
      SendCommand(Command.DiagnosisStart);
    }
    public event Action<IHPLCLeakControlDevice> OnLeakDetected;

    public event Action<IInstrument> Started;
    #endregion
    /// <summary>
    /// Static property name used by the InstrumentStage setter when it raises change notification.
    /// </summary>
    public static string InstrumentStagePropertyName = nameof(InstrumentStage);
  }
}
