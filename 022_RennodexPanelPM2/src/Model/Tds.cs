/*
 * Models one thermal desorber channel as a bindable object whose properties mirror three packets:
 * a method packet of setpoints, a state packet of measured readings, and a config packet, supplied
 * by the caller, that holds start settings indexed by channel. A PropertyMapper keeps a set of
 * getter and setter pairs for each packet. When a packet raises Updated, its map copies packet
 * fields into the properties (ToOwner). TransferMode copies the setpoint properties back into the
 * method packet (ToMember) before handing it out. Controlled properties such as BT_C are computed
 * from setpoints and Stage, so those setters also raise change notices for them, and Dispose
 * detaches the four handlers the constructor attaches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.PM2.Helpers;

namespace Rennodex.Panel.PM2.Model
{
    /// <summary>
    /// Exposes byte-based packets and is identified to callers by the constant Id together with
    /// Number.
    /// </summary>
    class Tds : NotifyPropertyChanged, INamedDevice<byte>, IModeDevice<byte>
    {
        private readonly IInstrument                   _instrument;
        private readonly ConfigPacket                  _configPacket;
        /// <summary>
        /// Indexed by packet object: _mapper[packet] returns the map of property pairs registered
        /// for that packet in the constructor.
        /// </summary>
        private          PropertyMapper                _mapper         = new PropertyMapper ();
        /// <summary>
        /// Receives each alarm parameter that ProcessAlarms marks as wrong.
        /// </summary>
        private          AlarmParamsWatcher            _alarmWatcher   = new AlarmParamsWatcher ();
        private          ThermoDesorberMethodPacket    _modePacket;
        private          ThermoDesorberStatePacket     _statePacket;
        private          int                           _start;
        private          int                           _methodNumber;
        private          int                           _injectionsCount;
        private          double                        _tapTemp;
        private          double                        _transLineTemp;
        private          TdsGasType                    _gasType;
        private          TdsGasType                    _blowingGas;
        private          bool                          _waitingDesorbtion;
        private          bool                          _waitingReady;
        private          double                        _leakless;
        private          bool                          _buzzer;
        private          bool                          _configSaving;
        private          double                        _tubeTempPreparing;
        private          double                        _trapTempLow;
        private          double                        _pressureGn;
        private          int                           _stabTime;
        private          double                        _tubeTempDesorbtion;
        private          double                        _flowDesorbtion;
        private          int                           _desorbtionTime;
        private          double                        _trapTempHigh;
        private          int                           _heatingSpeed;
        private          int                           _heatingTime;
        private          double                        _tubeTempCleaning;
        private          double                        _cleaningFlow;
        private          int                           _cleaningTime;
        private          int                           _tdsWaitingTime;
        /// <summary>
        /// Serves both as the INamedDevice Id and as the device key when alarm parameters are added
        /// to the instrument.
        /// </summary>
        private          const string                  Id            = "TDS";
        private          double                        _tt;
        /// <summary>
        /// These constants are passed to SetProperty as extra names to notify, so each must equal
        /// the name of a controlled property exactly; that is why this one is "TtC", matching the
        /// TtC property, and not "TT_C".
        /// </summary>
        public const     string                        TT_CPropertyName = "TtC";
        private          double                        _bt;
        public const     string                        BT_CPropertyName = "BT_C";
        private          double                        _rt;
        public const     string                        RT_CPropertyName = "RT_C";
        private          double                        _lt;
        public const     string                        LT_CPropertyName = "LT_C";
        private          double                        _ft;
        public const     string                        FT_CPropertyName = "FT_C";
        private          double                        _pt;
        public const     string                        PTPropertyName = "PT_C";
        private          int                           _stage;
        private          TdsAlarm                      _alarm;

        /// <summary>
        /// The channel argument is captured by the config map's lambdas and selects which element
        /// of _configPacket.Starts this device reads and writes.
        /// </summary>
        public Tds(IInstrument instrument, int number, ConfigPacket configPacket, int channel)
        {
            EventsLogger.Info(this, "!!!!!!!!!!!!!!!!! Create New TDS !!!!!!!!!!!!!!!!!!!!!!!!");
            _instrument = instrument;
            _configPacket = configPacket;
            Number = number;

            _modePacket = new ThermoDesorberMethodPacket ();
            _statePacket = new ThermoDesorberStatePacket ();

            // The same handler serves all three packets, because PacketUpdated uses the sender to
            // pick the matching map.
            _modePacket.Updated += PacketUpdated;
            _statePacket.Updated += PacketUpdated;
            _configPacket.Updated += PacketUpdated;
            // StartChannelUpdated refreshes only the Start map, so a start-channel change does not
            // re-read method or state fields.
            _configPacket.StartChannelUpdated += StartChannelUpdated;

            // Each AddMap takes, in order: a setter for this object, a getter for it, a setter for
            // the packet field and a getter for that field. Here the int Start property is cast to
            // and from the Start type stored at Starts[channel].
            _mapper[_configPacket].AddMap (
                                           (Start d) => Start = (int) d, () => (Start) Start, d => _configPacket.Starts[channel] = d, () => _configPacket.Starts[channel]);

            var pm = _mapper[_modePacket];
            // Byte casts such as (byte) i wrap in the default unchecked context, so a MethodNumber
            // of 300 would reach the packet as 44.
            pm.AddMap (d => MethodNumber = d, () => MethodNumber, i => _modePacket.MethodNumber = (byte) i, () => _modePacket.MethodNumber);
            pm.AddMap (d => InjectionsCount = d, () => InjectionsCount, i => _modePacket.InjectionsCount = (byte) i, () => _modePacket.InjectionsCount);
            pm.AddMap (d => TapTemp = d, () => TapTemp, d => _modePacket.TapTemperature = d, () => _modePacket.TapTemperature);
            pm.AddMap (d => TransLineTemp = d, () => TransLineTemp, d => _modePacket.TransferLineTemperature = d, () => _modePacket.TransferLineTemperature);
            pm.AddMap (d => GasType = d, () => GasType, type => _modePacket.GasType = type, () => _modePacket.GasType);
            pm.AddMap (d => BlowingGas = d, () => BlowingGas, type => _modePacket.BlowingGasType = type, () => _modePacket.BlowingGasType);
            pm.AddMap (d => WaitingDesorbtion = d, () => WaitingDesorbtion, b => _modePacket.WaitDesorbtion = b, () => _modePacket.WaitDesorbtion);
            pm.AddMap (d => WaitingReady = d, () => WaitingReady, b => _modePacket.WaitForReady = b, () => _modePacket.WaitForReady);
            pm.AddMap (d => Leakless = d, () => Leakless, d => _modePacket.Impermeability = d, () => _modePacket.Impermeability);
            pm.AddMap (d => Buzzer = d, () => Buzzer, b => _modePacket.Zummer = b, () => _modePacket.Zummer);
            pm.AddMap (d => ConfigSaving = d, () => ConfigSaving, b => _modePacket.SaveConfig = b, () =>_modePacket.SaveConfig);
            pm.AddMap (d => TubeTempPreparing = d, () => TubeTempPreparing, d => _modePacket.TubeTempPreparing = d, () => _modePacket.TubeTempPreparing);
            pm.AddMap (d => TrapTempLow = d, () => TrapTempLow, d => _modePacket.TrapTempLow = d, () => _modePacket.TrapTempLow);
            pm.AddMap (d => PressureGN = d, () => PressureGN, d => _modePacket.GasPressure = d, () => _modePacket.GasPressure);
            pm.AddMap (d => StabTime = d, () => StabTime, i => _modePacket.StabTime = i, () => _modePacket.StabTime);
            pm.AddMap (d => TubeTempDesorbtion = d, () => TubeTempDesorbtion, d => _modePacket.TubeTempDesorbtion = d, () => _modePacket.TubeTempDesorbtion);
            pm.AddMap (d => FlowDesorbtion = d, () => FlowDesorbtion, d => _modePacket.DesorbtionFlow = d, () => _modePacket.DesorbtionFlow);
            pm.AddMap (d => DesorbtionTime = d, () => DesorbtionTime, i => _modePacket.DesorbtionTime = i, () => _modePacket.DesorbtionTime);
            pm.AddMap (d => TrapTempHigh = d, () => TrapTempHigh, d => _modePacket.TrapTempHigh = d, () => _modePacket.TrapTempHigh);
            pm.AddMap (d => HeatingSpeed = d, () => HeatingSpeed, i => _modePacket.HeatingSpeed = (byte) i, () => _modePacket.HeatingSpeed);
            pm.AddMap (d => HeatingTime = d, () => HeatingTime, i => _modePacket.HeatingTime= i, () => _modePacket.HeatingTime);
            pm.AddMap (d => TubeTempCleaning = d, () => TubeTempCleaning, d => _modePacket.TubeTempCleaning = d, () => _modePacket.TubeTempCleaning);
            pm.AddMap (d => CleaningFlow = d, () => CleaningFlow, d => _modePacket.CleaningFlow = d, () => _modePacket.CleaningFlow);
            pm.AddMap (d => CleaningTime = d, () => CleaningTime, i => _modePacket.Cleaningtime = i, () => _modePacket.Cleaningtime);
            pm.AddMap (d => TDSWaitingTime = d, () => TDSWaitingTime, i => _modePacket.WaitingTime = i, () => _modePacket.WaitingTime);

            // The state map carries live readings into the measured properties. Stage is widened
            // from the packet's byte on the way in.
            var psm = _mapper[_statePacket];
            psm.AddMap (d => TT = d, () => TT, d => _statePacket.TapTemperature = d, () => _statePacket.TapTemperature);
            psm.AddMap (d => BT = d, () => BT, d => _statePacket.TubeTemperature = d, () => _statePacket.TubeTemperature);
            psm.AddMap (d => RT = d, () => RT, d => _statePacket.TrapTemperature = d, () => _statePacket.TrapTemperature);
            psm.AddMap (d => LT = d, () => LT, d => _statePacket.TransferLineTemperature = d, () => _statePacket.TransferLineTemperature);
            psm.AddMap (d => FT = d, () => FT, d => _statePacket.BlowingFlow = d, () => _statePacket.BlowingFlow);
            psm.AddMap (d => PT = d, () => PT, d => _statePacket.GasPressure = d, () => _statePacket.GasPressure);
            psm.AddMap (d => Stage = d, () => Stage, i => _statePacket.Stage = (byte) i, () => _statePacket.Stage);
            // The packet-side setter does nothing, so ToMember never writes Alarm into the state
            // packet and the alarm value only travels from packet to property.
            psm.AddMap (d => Alarm = d, () => Alarm, i => { }, () => _statePacket.Alarm);

            // Built last, after every map has been registered.
            FlatParams = new FlatParams<byte> (this, _instrument);
        }

        /// <summary>
        /// Copies Starts[channel] into Start through its setter. If the value has changed, that
        /// setter writes it back and calls KickUpdated.
        /// </summary>
        private void StartChannelUpdated(object sender, EventArgs e) { _mapper[_configPacket].ToOwner (); }

        [AssignedParameter]
        public           int Start
        {
            get => _start;
            set
            {
                // SetProperty returns false when the value is unchanged. The early return then
                // stops a packet-to-property copy of an equal value from writing the packet again.
                if (!SetProperty (ref _start, value))
                    return;
                // Pushes the new Start into Starts[channel] first, so the config packet already
                // holds it when KickUpdated runs.
                _mapper[_configPacket].ToMember ();
                _configPacket.KickUpdated ();
            }
        }

        [AssignedParameter]
        public int MethodNumber
        {
            get => _methodNumber;
            set => SetProperty (ref _methodNumber, value);
        }

        [AssignedParameter]
        public int InjectionsCount
        {
            get => _injectionsCount;
            set => SetProperty (ref _injectionsCount, value);
        }

        [AssignedParameter]
        public double TapTemp
        {
            get => _tapTemp;
            // Also names TtC, whose getter returns TapTemp, so bindings on the controlled value
            // refresh with the setpoint.
            set => SetProperty (ref _tapTemp, value, nameof (TapTemp), TT_CPropertyName);
        }

        [AssignedParameter]
        public double TransLineTemp
        {
            get => _transLineTemp;
            set => SetProperty (ref _transLineTemp, value, nameof (TransLineTemp), LT_CPropertyName);
        }

        [AssignedParameter]
        public TdsGasType GasType
        {
            get => _gasType;
            set => SetProperty (ref _gasType, value);
        }

        [AssignedParameter]
        public TdsGasType BlowingGas
        {
            get => _blowingGas;
            set => SetProperty (ref _blowingGas, value);
        }

        [AssignedParameter]
        public bool WaitingDesorbtion
        {
            get => _waitingDesorbtion;
            set => SetProperty (ref _waitingDesorbtion, value);
        }

        [AssignedParameter]
        public bool WaitingReady
        {
            get => _waitingReady;
            set => SetProperty (ref _waitingReady, value);
        }

        [AssignedParameter]
        public double Leakless
        {
            get => _leakless;
            set => SetProperty (ref _leakless, value);
        }

        [AssignedParameter]
        public bool Buzzer
        {
            get => _buzzer;
            set => SetProperty (ref _buzzer, value);
        }

        [AssignedParameter]
        public bool ConfigSaving
        {
            get => _configSaving;
            set => SetProperty (ref _configSaving, value);
        }

        [AssignedParameter]
        public double TubeTempPreparing
        {
            get => _tubeTempPreparing;
            // Any of the three tube setpoints can be the value BT_C returns, depending on Stage.
            // For that reason the preparing, desorption and cleaning setters all notify BT_C.
            set => SetProperty (ref _tubeTempPreparing, value, nameof (TubeTempPreparing), BT_CPropertyName);
        }

        [AssignedParameter]
        public double TrapTempLow
        {
            get => _trapTempLow;
            // RT_C returns TrapTempLow, so this setter notifies it. TrapTempHigh is not read by
            // any controlled property and notifies only itself.
            set => SetProperty (ref _trapTempLow, value, nameof (TrapTempLow), RT_CPropertyName);
        }

        [AssignedParameter]
        public double PressureGN
        {
            get => _pressureGn;
            set => SetProperty (ref _pressureGn, value, nameof(PressureGN), PTPropertyName);
        }

        [AssignedParameter]
        public int StabTime
        {
            get => _stabTime;
            set => SetProperty (ref _stabTime, value);
        }

        [AssignedParameter]
        public double TubeTempDesorbtion
        {
            get => _tubeTempDesorbtion;
            set => SetProperty (ref _tubeTempDesorbtion, value, nameof (TubeTempDesorbtion), BT_CPropertyName);
        }

        [AssignedParameter]
        public double FlowDesorbtion
        {
            get => _flowDesorbtion;
            // FT_C returns FlowDesorbtion. CleaningFlow is not read by FT_C and raises no extra
            // notice.
            set => SetProperty (ref _flowDesorbtion, value, nameof(FlowDesorbtion), FT_CPropertyName);
        }

        [AssignedParameter]
        public int DesorbtionTime
        {
            get => _desorbtionTime;
            set => SetProperty (ref _desorbtionTime, value);
        }

        [AssignedParameter]
        public double TrapTempHigh
        {
            get => _trapTempHigh;
            set => SetProperty (ref _trapTempHigh, value);
        }

        [AssignedParameter]
        public int HeatingSpeed
        {
            get => _heatingSpeed;
            set => SetProperty (ref _heatingSpeed, value);
        }
            
        [AssignedParameter]
        public int HeatingTime
        {
            get => _heatingTime;
            set => SetProperty (ref _heatingTime, value);
        }

        [AssignedParameter]
        public double TubeTempCleaning
        {
            get => _tubeTempCleaning;
            set => SetProperty (ref _tubeTempCleaning, value, nameof (TubeTempCleaning), BT_CPropertyName);
        }

        [AssignedParameter]
        public double CleaningFlow
        {
            get => _cleaningFlow;
            set => SetProperty (ref _cleaningFlow, value);
        }

        [AssignedParameter]
        public int CleaningTime
        {
            get => _cleaningTime;
            set => SetProperty (ref _cleaningTime, value);
        }

        [AssignedParameter]
        public int TDSWaitingTime
        {
            get => _tdsWaitingTime;
            set => SetProperty (ref _tdsWaitingTime, value);
        }

        /// <summary>
        /// Unlike the setpoints, measured properties assign and raise PropertyChanged on every
        /// write, even when the value is unchanged. As a result, each state packet update notifies
        /// listeners.
        /// </summary>
        [MeasuredParameter]
        public double TT
        {
            get => _tt;
            set
            {
                _tt = value;
                RaisePropertyChanged (nameof (TT));
            }
        }

        /// <summary>
        /// Alias ties this controlled value to the measured TT. Writes are discarded because the
        /// value is always read from TapTemp.
        /// </summary>
        [ControlledParameter (Alias = nameof(TT))]
        public double TtC
        {
            get => TapTemp;
            set { }
        }

        [MeasuredParameter]
        public double BT
        {
            get => _bt;
            set
            {
                _bt = value;
                RaisePropertyChanged (nameof (BT));
            }
        }

        [ControlledParameter (Alias = nameof (BT))]
        public double BT_C
        {
            get
            {
                // Picks the tube setpoint for the current stage. For example, Stage 4 returns
                // TubeTempDesorbtion, Stage 6 returns TubeTempCleaning, and any other stage, such
                // as 0 or 5, returns TubeTempPreparing.
                return Stage switch
                {
                    4 => TubeTempDesorbtion,
                    6 => TubeTempCleaning,
                    _ => TubeTempPreparing
                };
            }
        }

        [MeasuredParameter]
        public double RT
        {
            get => _rt;
            set
            {
                _rt = value;
                RaisePropertyChanged (nameof (RT));
            }
        }

        [ControlledParameter (Alias = nameof (RT))]
        public double RT_C => TrapTempLow;

        [MeasuredParameter]
        public double LT
        {
            get => _lt;
            set
            {
                _lt = value;
                RaisePropertyChanged (nameof (LT));
            }
        }

        [ControlledParameter (Alias = nameof (LT))]
        public double LT_C => TransLineTemp;

        [MeasuredParameter]
        public double FT
        {
            get => _ft;
            set
            {
                _ft = value;
                RaisePropertyChanged (nameof (FT));
            }
        }

        [ControlledParameter (Alias = nameof (FT))]
        public double FT_C => FlowDesorbtion;

        [MeasuredParameter]
        public double PT
        {
            get => _pt;
            set
            {
                _pt = value;
                RaisePropertyChanged (nameof (PT));
            }
        }

        [ControlledParameter (Alias = nameof (PT))]
        public double PT_C => PressureGN;

        [MeasuredParameter]
        public int Stage
        {
            get => _stage;
            set
            {
                _stage = value;
                RaisePropertyChanged (nameof (Stage));
                // BT_C depends on Stage, so a stage change must also notify BT_C, even when no
                // tube setpoint has changed.
                RaisePropertyChanged (BT_CPropertyName);
            }
        }

        [MeasuredParameter]
        public TdsAlarm Alarm
        {
            get => _alarm;
            // Uses SetProperty, so listeners hear about the alarm only when the flag set actually
            // changes.
            set => SetProperty (ref _alarm, value);
        }

        /// <summary>
        /// Marks one instrument parameter as wrong for each flag set in alarms and passes it to the
        /// alarm watcher. Flags that are not set are skipped without further action.
        /// </summary>
        private void ProcessAlarms (TdsAlarm alarms)
        {
            // The zero value is filtered out because Enum.HasFlag with zero returns true for any
            // input, which would otherwise report a zero flag on every call. For example, alarms
            // holding two set flags yields exactly two parameters.
            foreach (var flag in Enum.GetValues (typeof (TdsAlarm)).OfType<TdsAlarm> ().Where (a => a != 0))
            {
                if (!alarms.HasFlag (flag))
                    continue;
                // The parameter is keyed by Id, Number and the flag's name. The factory lambda
                // builds a ParamPropertyWrapper bound to this device and instrument when AddParam
                // needs a new one.
                var param = _instrument.AddParam (Id, Number, flag.ToString (), (s, i, arg3, arg4) => new ParamPropertyWrapper<byte> (s, i, arg3, arg4, _instrument, this));
                param.Wrong = true;
                _alarmWatcher.UpdateParam (param);
            }
        }

        /// <summary>
        /// The sender selects the map, so the sender must be one of the three packets mapped in the
        /// constructor.
        /// </summary>
        private void PacketUpdated(object sender, EventArgs e) => _mapper[sender].ToOwner ();

        /// <summary>
        /// An iterator over the method and state packets only. The caller-supplied config packet is
        /// not yielded.
        /// </summary>
        public IEnumerable<IPacket<byte>> Packets
        {
            get
            {
                yield return _modePacket;
                yield return _statePacket;
            }
        }

        /// <summary>
        /// Assigned once, at the end of the constructor.
        /// </summary>
        public FlatParams<byte> FlatParams { get; private set; }

        string INamedDevice<byte>.Id => Id;

        /// <summary>
        /// Set once, in the constructor.
        /// </summary>
        public int Number { get; private set; }

        /// <summary>
        /// As an iterator, its body runs only when the result is enumerated. Calling TransferMode
        /// without enumerating the result leaves the method packet without the latest property
        /// values.
        /// </summary>
        public IEnumerable<IPacket<byte>> TransferMode ()
        {
            _mapper[_modePacket].ToMember();
            yield return _modePacket;
        }

        /// <summary>
        /// The packets' event lists keep this object referenced until these handlers are removed.
        /// After Dispose, packet updates no longer change its properties.
        /// </summary>
        public void Dispose ()
        {
            _modePacket.Updated -= PacketUpdated;
            _statePacket.Updated -= PacketUpdated;
            _configPacket.Updated -= PacketUpdated;
            _configPacket.StartChannelUpdated -= StartChannelUpdated;
        }
    }
}
