/*
 * Models a four-line solvent pump reached over a TCP connection through a fixed set of reusable
 * packet objects. When the base class reports an updated packet, PacketUpdated turns state, setup,
 * self-message and diagnostic packets into property notifications, Message values, leak events and
 * diagnostic results. The gradient program is stored as SetupPacket.InitEvent followed by the
 * EventPackets collection, and Program exposes it as a flat float array of ten values per row.
 * Commands are sent by writing SetupPacket.Command and then sending SetupPacket, usually waiting
 * for _selfMsgPacket as confirmation. RunMethod uploads config, setup and every event row in that
 * order, and then starts flow. After a connect or a RunMethod, the _firstConnected flag makes the
 * next setup update send one event packet per program slot.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.VirtualChromatograph.CALNOREN.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.VirtualChromatograph.CALNOREN.Properties;

#endregion

// ReSharper disable once CheckNamespace
namespace Rennodex.VirtualChromatograph.CALNOREN.Pumps9010
{
    using global::Rennodex.Panel.Common.Primitives.Helpers;

    /// <summary>
    /// Implements the external start, diagnostic, purge, stand-by, programmable and leak-control
    /// contracts on top of the packet handling in BriberexDeviceBase, using EventPacket as its
    /// program row type.
    /// </summary>
    internal class Device : BriberexDeviceBase<EventPacket>, ILcExtStartDevice, ILcDiagnosticSupport, ILcPurgeSupport, ILcStandBySupport, ILcProgrammableDevice, ILcLeakControlDevice
    {
        #region Constants

        /// <summary>
        /// Returned by the Id override.
        /// </summary>
        public const string ID = "CALNORENPump_Quaternary";

        /// <summary>
        /// Multiplier between the raw pressure units in the state and setup packets and the
        /// displayed pressures. Readings are multiplied by it and setpoints are divided by it, so a
        /// raw 1000 reads as 6.8948.
        /// </summary>
        private const double PressureConst = 0.0068948;

        /// <summary>
        /// Raised on connect and when the correction is set, so that views read the stored value
        /// again for the current connection.
        /// </summary>
        public const string PressureCorrectionPropertyName = "PressureCorrection";

        #endregion

        #region Constructors

        public Device()
        {
        }

        #endregion

        #region Fields

        /// <summary>
        /// Created lazily by the Connection getter. Its Ip is also part of the storage key for
        /// PressureCorrection, so each pump address keeps its own correction.
        /// </summary>
        private TcpConnection _connection;
        /// <summary>
        /// Each of these instances is updated in place and compared by reference in PacketUpdated,
        /// which is why they are readonly and reused rather than replaced.
        /// </summary>
        private readonly InformPacket _informPacket = new InformPacket("InformPacket");
        private readonly ConfigPacket _configPacket = new ConfigPacket("ConfigPacket");
        /// <summary>
        /// Holds the command, the pressure limits, the program count, the diagnosis selection and
        /// the first program row (InitEvent). Every command is sent by changing and resending this
        /// one instance.
        /// </summary>
        protected readonly SetupPacket SetupPacket = new SetupPacket("SetupPacket");
        /// <summary>
        /// Returned by the EventPacket override and not listed in GetPackets.
        /// </summary>
        private readonly EventPacket _eventPacket = new EventPacket("EventPacket");
        private readonly StatePacket _statePacket = new StatePacket("StatePacket");
        private readonly SelfMsgPacket _selfMsgPacket = new SelfMsgPacket("SelfMsgPacket");
        private readonly DiagDataPacket _diagDataPacket = new DiagDataPacket("DiagDataPacket");
        private Message _message;

        /// <summary>
        /// Flow used only by StandBy for the first program row.
        /// </summary>
        private float _standByFlow;

        private string _aName = "A";
        private string _bName = "B";
        private string _cName = "C";
        private string _dName = "D";
        /// <summary>
        /// Set on connect and at the end of RunMethod. The next SetupPacket update clears it and
        /// sends one event packet for each program slot.
        /// </summary>
        private bool _firstConnected;

        /// <summary>
        /// Width of one program row in the flat Program array: time, flow, percent A to D, two
        /// switches, curve and markout.
        /// </summary>
        private const int ParamsCount = 10;

        /// <summary>
        /// Passed to SetProperty by the SemiPreparativeMode setter as the notification name.
        /// </summary>
        public string SemiPreparativeModePropertyName = "SemiPreparativeMode";

        #endregion

        #region Override methods

        /// <summary>
        /// Lists the packets this device handles. Event rows are not in this list; PacketUpdated
        /// matches them by type instead.
        /// </summary>
        internal override IPacket[] GetPackets()
        {
            return new IPacket[]
            {
                _informPacket,
                _configPacket,
                SetupPacket,
                _statePacket,
                _selfMsgPacket,
                _diagDataPacket
            };
        }

        #endregion

        #region Packets

        /// <summary>
        ///     Имя линии A.
        /// </summary>
        [ConfigParameter(Alias = "AName")]
        public string AName
        {
            get
            {
                return _aName;
            }
            // The four line names are config values only; no code here puts them into a packet.
            set
            {
                SetProperty(ref _aName, value);
            }
        }

        /// <summary>
        ///     Имя линии B.
        /// </summary>
        [ConfigParameter(Alias = "BName")]
        public string BName
        {
            get
            {
                return _bName;
            }
            set
            {
                SetProperty(ref _bName, value);
            }
        }

        /// <summary>
        ///     Имя линии C.
        /// </summary>
        [ConfigParameter(Alias = "CName")]
        public string CName
        {
            get
            {
                return _cName;
            }
            set
            {
                SetProperty(ref _cName, value);
            }
        }

        /// <summary>
        ///     Имя линии D.
        /// </summary>
        [ConfigParameter(Alias = "DName")]
        public string DName
        {
            get
            {
                return _dName;
            }
            set
            {
                SetProperty(ref _dName, value);
            }
        }

        #endregion

        #region Diagnostic

        #region Diagnostic items

        /// <summary>
        /// Backing fields for the nine diagnostic results. ResetDiagResults sets them to Empty or
        /// Doing, and PacketUpdated sets them to Done or Error.
        /// </summary>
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

        #endregion Diagnostic items

        #region Items setters

        /// <summary>
        /// The position of each setter is the numeric Diagnosis value of a DiagDataPacket. Index 0
        /// sets DiagBtP_XXIV_VCheck and index 8 sets DiagBtV_XII_VCheck, so reordering this list
        /// changes which result each test fills. The list is built on first use and cached in
        /// _itemSetters.
        /// </summary>
        [IgnoreParameter]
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
                    dr => DiagBtV_XII_VCheck = dr
                });
            }
        }

        #endregion Items setters

        /// <summary>
        /// Cache for DiagnosticItemsSetters.
        /// </summary>
        private IList<Action<DiagResult>> _itemSetters;
        /// <summary>
        /// Picks the flow clamp the Program setter applies: 0 to 50 when true, 0 to 10 when false.
        /// </summary>
        private bool _semiPreparativeMode;

        /// <summary>
        ///     Сброс параметров диагностики.
        /// </summary>
        private void ResetDiagResults()
        {
            // Runs before a diagnostic start. A test with a nonzero flag in SetupPacket.Diagnosis
            // becomes Doing and a test with a zero flag becomes Empty, so results from an earlier
            // run don't stay on screen.
            DiagBtD_V_VCheck = SetupPacket.Diagnosis.BtD_V_VCheck == 0 ? DiagResult.Empty : DiagResult.Doing;
            DiagBtA_V_VCheck = SetupPacket.Diagnosis.BtD_V_VCheck == 0 ? DiagResult.Empty : DiagResult.Doing;
            DiagBtN_XII_VCheck = SetupPacket.Diagnosis.BtN_XII_VCheck == 0 ? DiagResult.Empty : DiagResult.Doing;
            DiagBtP_III_III_VCheck = SetupPacket.Diagnosis.BtP_III_III_VCheck == 0
                ? DiagResult.Empty
                : DiagResult.Doing;
            DiagBtP_II_V_VCheck = SetupPacket.Diagnosis.BtP_II_V_VCheck == 0 ? DiagResult.Empty : DiagResult.Doing;
            DiagBtP_I_V_VCheck = SetupPacket.Diagnosis.BtP_I_V_VCheck == 0 ? DiagResult.Empty : DiagResult.Doing;
            DiagBtP_XII_VCheck = SetupPacket.Diagnosis.BtP_XII_VCheck == 0 ? DiagResult.Empty : DiagResult.Doing;
            DiagBtP_XXIV_VCheck = SetupPacket.Diagnosis.BtP_XXIV_VCheck == 0 ? DiagResult.Empty : DiagResult.Doing;
            DiagBtV_XII_VCheck = SetupPacket.Diagnosis.BtV_XII_VCheck == 0 ? DiagResult.Empty : DiagResult.Doing;
        }

        #endregion Diagnostic

        #region Overriden methods

        /// <summary>
        /// Dispatches on the updated packet. Event rows match any EventPacket and republish
        /// Program; every other branch compares against a held instance by reference.
        /// </summary>
        protected override void PacketUpdated(IPacket sender)
        {
            // The base handling runs first, so notifications raised below see the updated packet
            // values.
            base.PacketUpdated(sender);
            if (sender is EventPacket)
            {
                RaisePropertyChanged("Program");
                RaiseProgramChanged();
            }
            if (sender == _statePacket)
            {
                RaisePropertyChanged("Pressure");

                // Leak is tested as a flag in ErrorCode. OnLeakDetected therefore fires on every
                // state update while the bit stays set, not only when it first appears.
                if (_statePacket.ErrorCode.HasFlag(ErrorCode.Leak))
                {
                    OnLeakDetected?.Invoke(this);
                }
            }
            if (sender == SetupPacket)
            {
                RaisePropertyChanged("MaxPressure");
                RaisePropertyChanged("MinPressure");

                // SetupPacket now carries ProgramCount. A fresh EventPacket parametrized with each
                // index from 0 to ProgramCount−1 is sent on a worker thread, so a count of 3 sends
                // indices 0, 1 and 2. The flag is cleared first so that later setup updates don't
                // repeat this.
                if (_firstConnected)
                {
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
                // Diagnosis is cast to an index into DiagnosticItemsSetters, and a pass gives Done
                // while a failure gives Error. A value outside 0 to 8 makes the list indexer throw
                // ArgumentOutOfRangeException.
                DiagnosticItemsSetters[(int)_diagDataPacket.Diagnosis].Invoke(_diagDataPacket.Pass
                    ? DiagResult.Done
                    : DiagResult.Error);
            }
        }

        /// <summary>
        /// PressureCorrection is raised because its storage key depends on the connection Ip.
        /// _firstConnected is armed so that the next setup packet triggers sending the event rows.
        /// </summary>
        protected override void ConnectedToDevice(object sender, EventArgs e)
        {
            base.ConnectedToDevice(sender, e);
            RaisePropertyChanged(PressureCorrectionPropertyName);
            _firstConnected = true;
        }

        /// <summary>
        /// Maps the kind and NewValue of the last self-message to a Message. A NewValue not listed
        /// under a kind, or a kind not listed here, leaves Message unchanged. Because the
        /// assignment goes through the property, a change to ExtInStart raises OnExternalStart.
        /// </summary>
        private void ConstructMessage()
        {
            switch (_selfMsgPacket.Message)
            {
                case MessageType.State:
                    Message = Message.State;
                    break;
                case MessageType.ExternalIn:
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

                // Error codes 0 to 8 map in order, from ErrorNone through ErrorLeak.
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

        /// <summary>
        /// Flat view of the gradient: InitEvent comes first, then each item of EventPackets, as ten
        /// floats per row. Two stored events give 30 values. The getter builds a new array on every
        /// call, so editing the result changes nothing until it is assigned back.
        /// </summary>
        [ModeParameter]
        public virtual float[] Program
        {
            get
            {
                var source = new List<EventPacket> { SetupPacket.InitEvent }.Concat(EventPackets);

                var list = new List<float>();
                foreach (var eventPacket in source)
                {
                    list.Add(eventPacket.Time);
                    list.Add(eventPacket.Flow);
                    list.Add(eventPacket.PercentA);
                    list.Add(eventPacket.PercentB);
                    list.Add(eventPacket.PercentC);
                    list.Add(eventPacket.PercentD);
                    list.Add((float)eventPacket.SwitchI);
                    list.Add((float)eventPacket.SwitchII);
                    list.Add(eventPacket.Curve);
                    list.Add((float)eventPacket.MarkOut);
                }
                return list.ToArray();
            }
            // Rebuilds EventPackets from a flat array. InitEvent is overwritten in place rather
            // than replaced, because it belongs to SetupPacket.
            set
            {
                try
                {
                    try
                    {
                        // The handler is detached while the collection is cleared and refilled,
                        // and the finally block reattaches it even when an exception occurs.
                        EventPackets.CollectionChanged -= EventsCollectionChanged;
                        EventPackets.Clear();

                        var len = value.Length;
                        // The first row's time is forced to 0. This writes into the caller's
                        // array. A null array throws here after EventPackets is already cleared,
                        // and the catch below logs it.
                        if (len > 0 && Math.Abs(value[0] - 0.0f) > float.Epsilon)
                        {
                            value[0] = 0.0f;
                        }

                        var newResult = new List<EventPacket>();
                        // One EventPacket for every row beyond the first, a trailing partial row
                        // included. For example, 20 values give InitEvent plus one event, and 10
                        // values give only InitEvent.
                        while ((len + ParamsCount - 1) / ParamsCount > newResult.Count + 1)
                        {
                            newResult.Add(new EventPacket("EventPacket"));
                        }

                        // Slot 0 is InitEvent and slot k is newResult[k−1], so row k of the flat
                        // array is written to preResult[k].
                        var preResult = new List<EventPacket> { SetupPacket.InitEvent }.Concat(newResult).ToArray();

                        // Each field is written only if the array reaches it, so a trailing
                        // partial row keeps EventPacket defaults for the missing fields. With 13
                        // values, the second row gets only Time, Flow and PercentA.
                        for (var i = 0; i < value.Length; i += ParamsCount)
                        {
                            var k = i/ParamsCount;
                            if (len > i)
                            {
                                preResult[k].Time = value[i];
                            }
                            if (len > i + 1)
                            {
                                // A flow of 12 becomes 10 in normal mode and stays 12 in
                                // semi-preparative mode. Percentages are stored exactly as given.
                                preResult[k].Flow = SemiPreparativeMode
                                    ? ToRange(value[i + 1], 0f, 50f)
                                    : ToRange(value[i + 1], 0f, 10f);
                            }
                            if (len > i + 2)
                            {
                                preResult[k].PercentA = value[i + 2];
                            }
                            if (len > i + 3)
                            {
                                preResult[k].PercentB = value[i + 3];
                            }
                            if (len > i + 4)
                            {
                                preResult[k].PercentC = value[i + 4];
                            }
                            if (len > i + 5)
                            {
                                preResult[k].PercentD = value[i + 5];
                            }
                            if (len > i + 6)
                            {
                                // The casts through int truncate, so a value of 1.7 gives state 1.
                                preResult[k].SwitchI = (SwitchState)(int)value[i + 6];
                            }
                            if (len > i + 7)
                            {
                                preResult[k].SwitchII = (SwitchState)(int)value[i + 7];
                            }
                            if (len > i + 8)
                            {
                                preResult[k].Curve = (byte)value[i + 8];
                            }
                            if (len > i + 9)
                            {
                                preResult[k].MarkOut = (MarkoutState)(int)value[i + 9];
                            }
                        }
                        // Only the new rows go into the collection, since the first row already
                        // lives in SetupPacket.
                        foreach (var packet in newResult)
                        {
                            EventPackets.Add(packet);
                        }

                        RaisePropertyChanged("Program");
                        RaiseProgramChanged();
                    }
                    finally
                    {
                        EventPackets.CollectionChanged += EventsCollectionChanged;
                    }
                }
                catch (Exception exc)
                {
                    // Errors are logged and not rethrown, so a failed assignment leaves whatever
                    // rows were built before the failure.
                    EventsLogger.Error(this, exc, "{662D20B0-CBDA-4FD0-8787-B06E85BE34C5}");
                }
            }
        }

        /// <summary>
        /// Clamps a value into [min, max]. With 0 and 10 as limits, 12 gives 10 and −1 gives 0.
        /// </summary>
        private static float ToRange(float value, float min, float max)
        {
            return Math.Min(Math.Max(value, min), max);
        }

        #endregion Overriden methods

        #region Public methods

        #region Configuration properties

        /// <summary>
        ///     Режим работы с 10 мм колонками.
        /// </summary>
        [ConfigParameter(Alias = "SemiPreparativeMode")]
        public bool SemiPreparativeMode
        {
            get
            {
                return _semiPreparativeMode;
            }
            set
            {
                // Program is also raised because the flow clamp depends on this mode. Stored flows
                // are not clamped again; the new limit applies only on the next Program
                // assignment.
                SetProperty(ref _semiPreparativeMode, value, SemiPreparativeModePropertyName, "Program");
                RaiseProgramChanged();
            }
        }

        #endregion

        #region Measured parameters

        [MeasuredParameter]
        public float Pressure
        {
            // Raw state pressure times PressureConst, plus the correction. A raw 2000 with a
            // correction of 0.5 gives 13.7896 + 0.5 = 14.2896.
            get { return Convert.ToSingle(_statePacket.Pressure * PressureConst + PressureCorrection); }
        }

        [ConfigParameter]
        public float PressureCorrection
        {
            get
            {
                // Read from process-wide GlobalStorage under a key that ends with the connection
                // Ip, or with nothing when no connection exists yet. A missing, empty or
                // unparsable value reads as 0.
                var val = GlobalStorage.Instance[$"CALNOREN_PUMP_PressureCorrection{_connection?.Ip}"];
                if (string.IsNullOrEmpty(val))
                {
                    return 0f;
                }
                float result;
                return float.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : 0f;
            }
            set
            {
                // Written with the invariant culture so that the getter's invariant parse reads it
                // back.
                GlobalStorage.Instance[$"CALNOREN_PUMP_PressureCorrection{_connection?.Ip}"] = value.ToString(CultureInfo.InvariantCulture);
                RaisePropertyChanged(PressureCorrectionPropertyName, "Pressure");
            }
        }

        [ConfigParameter]
        public float MaxPressure
        {
            // Setting 10 stores about 1450.37 raw. The value reaches the device only with the next
            // send of SetupPacket, which RunConfig, RunMethod and every command do.
            get { return Convert.ToSingle(SetupPacket.MaxPressure * PressureConst); }
            set
            {
                SetupPacket.MaxPressure = Convert.ToSingle(value / PressureConst);
                RaisePropertyChanged("MaxPressure");
            }
        }

        [ConfigParameter]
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

        [ConfigParameter]
        public float MinPressure
        {
            // Converted the same way as MaxPressure and also sent only with SetupPacket.
            get { return Convert.ToSingle(SetupPacket.MinPressure * PressureConst); }
            set
            {
                SetupPacket.MinPressure = Convert.ToSingle(value / PressureConst);
                RaisePropertyChanged("MinPressure");
            }
        }
        #endregion

        /// <summary>
        /// Raised from the Message setter when the value changes to ExtInStart.
        /// </summary>
        public event EventHandler OnExternalStart;

        private void RaiseExternalStart()
        {
            if (OnExternalStart != null)
            {
                OnExternalStart(this, EventArgs.Empty);
            }
        }

        [MeasuredParameter(Alias = "Message")]
        public Message Message
        {
            get { return _message; }
            set
            {
                // RaiseExternalStart runs only when SetProperty returns true and the new value is
                // ExtInStart.
                if (SetProperty(ref _message, value))
                {
                    if (value == Message.ExtInStart)
                    {
                        RaiseExternalStart();
                    }
                }
            }
        }

        [ModeParameter(Alias = "Command")]
        public int Command
        {
            // Exposes the raw integer of SetupPacket.Command. Setting it sends SetupPacket and
            // waits for _selfMsgPacket, the same way SendCommand does, but the confirmation result
            // is discarded.
            get { return (int)SetupPacket.Command; }
            set
            {
                SetupPacket.Command = (Command)value;
                RaisePropertyChanged("Command");
                SendWithConfirm(new ParametrizedPacket(SetupPacket), _selfMsgPacket);
            }
        }

        /// <summary>
        /// Flow is set before purging. If the first confirmation fails, the second command is still
        /// sent.
        /// </summary>
        void ILcPurgeSupport.Purge()
        {
            SendCommand(Pumps9010.Command.SetOrInitFlow);
            SendCommand(Pumps9010.Command.Purge);
        }

        /// <summary>
        /// Stops the purge, then returns the pump to its set flow.
        /// </summary>
        void ILcPurgeSupport.StopPurge()
        {
            SendCommand(Pumps9010.Command.Stop);
            SendCommand(Pumps9010.Command.SetOrInitFlow);
        }

        /// <summary>
        /// Results are reset from the current diagnosis selection before anything is sent. None
        /// then precedes DiagnosisStart, and each incoming DiagDataPacket fills in one result.
        /// </summary>
        void ILcDiagnosticSupport.Diagnostic()
        {
            ResetDiagResults();
            SendCommand(Pumps9010.Command.None); 
            SendCommand(Pumps9010.Command.DiagnosisStart);
        }

        void ILcStandBySupport.StandBy()
        {
            // Keeps the current program and rewrites only the first row to time 0 and StandByFlow.
            // With fewer than two values, a two-value array is used, which the Program setter
            // turns into InitEvent alone. The assignment rebuilds EventPackets, and RunMethod
            // uploads the result.
            var program = Program.Length < 2 ? new[] { 0f, StandByFlow } : Program.ToArray();
            program[0] = 0f;
            program[1] = StandByFlow;
            Program = program;
            RunMethod();
        }

        /// <summary>
        /// A running pump is stopped and given one second before the upload. The order is config,
        /// then None without confirmation, then setup, then the event rows, then SetOrInitFlow.
        /// </summary>
        public override void RunMethod()
        {
            if (_statePacket.State == State.Run)
            {
                SendCommand(Pumps9010.Command.Stop);
                Thread.Sleep(1000);
            }

            SendPacket(new ParametrizedPacket(_configPacket));
            SendCommand(Pumps9010.Command.None, false);
            // InitEvent travels inside SetupPacket, so only the EventPackets rows are counted.
            SetupPacket.ProgramCount = (uint)EventPackets.Count;
            SendPacket(new ParametrizedPacket(SetupPacket));
            var list = new List<ParametrizedPacket>(EventPackets.Select((t, i) => new ParametrizedPacket(t, 0, -1, (uint)i)));
            SendPacket(list.ToArray());
            // Arms the event-row send for the next setup update, as on connect.
            _firstConnected = true;
            SendCommand(Pumps9010.Command.SetOrInitFlow);
            base.RunMethod();
        }

        /// <summary>
        /// Sends config and setup only. SetupPacket.Command keeps whatever value it was last given.
        /// </summary>
        public override void RunConfig()
        {
            SendPacket(new ParametrizedPacket(_configPacket));
            SendPacket(new ParametrizedPacket(SetupPacket));
        }

        /// <summary>
        /// The command stays in SetupPacket for every later send of SetupPacket. With confirm set,
        /// SendWithConfirm's result against _selfMsgPacket is returned. Without it, a parametrized
        /// _selfMsgPacket is sent and true is returned without waiting.
        /// </summary>
        private bool SendCommand(Command command, bool confirm = true)
        {
            SetupPacket.Command = command;
            if (confirm)
            {
                return SendWithConfirm(new ParametrizedPacket(SetupPacket), _selfMsgPacket);
            }
            SendPacket(new ParametrizedPacket(_selfMsgPacket));
            return true;
        }

        public override bool IsReady
        {
            // Ready only when the last state packet reports State.Ready.
            get { return _statePacket.State == State.Ready; }
        }

        [IgnoreParameter]
        public override string Id
        {
            get { return ID; }
        }

        [IgnoreParameter]
        public override string Serial
        {
            get { return "NS"; }
        }

        [IgnoreParameter]
        public override string Name
        {
            get
            {
                return Resources.QuaternaryPump_Device_Name;
            }
        }

        [IgnoreParameter]
        public override ILcConnection Connection
        {
            get
            {
                // Created with a fixed default address and port on first access. Until then,
                // PressureCorrection keys carry no Ip part.
                return _connection ?? (_connection = new TcpConnection { Ip = new IPAddress(new byte[] { 10, 10, 10, 10 }), Port = 4242 });
            }
        }

        [IgnoreParameter]
        public override EventPacket EventPacket
        {
            get { return _eventPacket; }
        }

        public override void StartAnalysis()
        {
            base.StartAnalysis();
            // Base handling runs before the gradient start is sent.
            SendCommand(Pumps9010.Command.GradientStart);
        }

        public override void StopAnalysis()
        {
            base.StopAnalysis();
            // Leaves the pump at its set flow, unlike Stop, which halts pumping.
            SendCommand(Pumps9010.Command.Stop);
            SendCommand(Pumps9010.Command.SetOrInitFlow);
        }

        public void Stop()
        {
            SendCommand(Pumps9010.Command.Stop);
            SendCommand(Pumps9010.Command.HaltPumping);
        }

        /// <summary>
        /// The largest row time in the program. Rows at 0, 5 and 20 give 20.
        /// </summary>
        public double AnalysisTime
        {
            get { return CalcAnalysisTime(Program); }
        }

        public event Action<ILcProgrammableDevice> ProgramChanged;

        protected virtual void RaiseProgramChanged()
        {
            ProgramChanged?.Invoke(this);
        }

        private double CalcAnalysisTime(float[] program)
        {
            // Every tenth value, starting at index 0, is a row Time. Null or empty input gives 0.
            return program == null || program.Length == 0
                ? 0
                : program.Where((t, i) => i % ParamsCount == 0).Max();
        }


        /// <summary>
        /// Raised from PacketUpdated on each state update that carries the Leak flag.
        /// </summary>
        public event Action<ILcLeakControlDevice> OnLeakDetected;
        #endregion
    }
}
