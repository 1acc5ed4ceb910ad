/*
 * Keeps a chromatograph's settings and readings as change-notifying properties and keeps them in
 * step with a set of device packets through one PropertyMapper. The constructor registers maps for
 * each packet. Each map pairs a property setter and getter with a packet setter and getter, and
 * some maps pack several properties into one flag word or integer. When a packet raises Updated,
 * PacketUpdated applies ToOwner to that packet's maps, while TransferConfig and a changed pressure
 * sensor offset apply ToMember to move property values into packets. The displayed pressure sensor
 * offset combines the config packet's stored offset with the temperature module's environment
 * pressure, so changes on either side recompute it.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Panel.PM2.Model
{
    internal class Chromatograph : NotifyPropertyChanged, INamedDevice<byte>, IConfigDevice
    {
        /// <summary>
        /// Used to send the config packet when the offset changes, and to read the device type that
        /// decides how ConfigSign3 is encoded and decoded.
        /// </summary>
        private readonly Instrument _instrument;
        private readonly ConfigPacket _configPacket;
        private readonly BlockingPacket _blockingPacket;
        private readonly IgnitionPacket _ignitionPacket;
        private readonly ProtectionPacket _protectionPacket;
        private readonly ErrorPacket _errorPacket;
        private readonly StatePacket _statePacket;
        private readonly MsdPacket _msdPacket;
        private readonly VoltageDiagnosticsPacket _voltageDiagnosticsPacket;
        /// <summary>
        /// Supplies EnvironmentPressure, which turns the config packet's relative offset into the
        /// displayed absolute offset and back; its Updated event recomputes the displayed value.
        /// </summary>
        private readonly TemperatureModule _temperatureModule;
        /// <summary>
        /// Holds one group of maps per packet, keyed by the packet object; PacketUpdated looks a
        /// group up by the event sender, so the key must be the same instance that raises Updated.
        /// </summary>
        private readonly PropertyMapper _mapper = new();
        private readonly List<IPacket<byte>> _packets = new();

        public IEnumerable<IPacket<byte>> Packets { get => _packets; }
        public FlatParams<byte> FlatParams { get; private set; }
        /// <summary>
        /// Explicit interface implementation that exposes the constant Id through INamedDevice, so
        /// the interface and the class report the same value.
        /// </summary>
        string INamedDevice<byte>.Id { get => Id; }
        #region Properties
        #region Assigned
        [AssignedParameter]
        public bool IsInlet2Present
        {
            get => _isInlet2Present;
            set => SetProperty(ref _isInlet2Present, value);
        }

        [AssignedParameter]
        public bool IsDetector2Present
        {
            get => _isDetector2Present;
            set => SetProperty(ref _isDetector2Present, value);
        }

        [AssignedParameter]
        public bool IsReserveMemoryPresent
        {
            get => _isReserveMemoryPresent;
            set => SetProperty(ref _isReserveMemoryPresent, value);
        }

        [AssignedParameter]
        public bool IsMsdPresent
        {
            get => _isMsdPresent;
            set => SetProperty(ref _isMsdPresent, value);
        }

        [AssignedParameter]
        public bool KeySound
        {
            get => _keySound;
            set => SetProperty(ref _keySound, value);
        }

        [AssignedParameter]
        public bool ReadySound
        {
            get => _readySound;
            set => SetProperty(ref _readySound, value);
        }

        [AssignedParameter]
        public int Valve1
        {
            get => _valve1;
            set => SetProperty(ref _valve1, value);
        }

        [AssignedParameter]
        public int Valve2
        {
            get => _valve2;
            set => SetProperty(ref _valve2, value);
        }

        [AssignedParameter]
        public int Valve3
        {
            get => _valve3;
            set => SetProperty(ref _valve3, value);
        }

        [AssignedParameter]
        public int Valve4
        {
            get => _valve4;
            set => SetProperty(ref _valve4, value);
        }

        /// <summary>
        /// Passed to SetProperty, so change notifications for PressureSensorType carry this string;
        /// it has to stay equal to the property name for bindings listening by name to match.
        /// </summary>
        public const string PressureSensorTypePropertyName = "PressureSensorType";
        [AssignedParameter]
        public int PressureSensorType
        {
            get => _pressureSensorType;
            set => SetProperty(ref _pressureSensorType, value, PressureSensorTypePropertyName);
        }

        [AssignedParameter]
        public double PressureSensorOffset
        {
            get => _pressureSensorOffset;
            set
            {
                // Continues only when SetProperty reports a change. Every map registered under the
                // config packet then refills it, covering Sign, Sign2, Sign3, the offset and start
                // slot 7. The packet is sent afterward, so pending edits to any of those
                // properties go out together with the new offset.
                if (SetProperty(ref _pressureSensorOffset, value))
                {
                    _mapper[_configPacket].ToMember();
                    _instrument.SendPacket(_configPacket);
                }
            }
        }

        public string ResetPeressureSensorOffsetPropertyName = "ResetPeressureSensorOffset";
        [AssignedParameter]
        public bool ResetPeressureSensorOffset
        {
            get => _resetPeressureSensorOffset;
            set => SetProperty(ref _resetPeressureSensorOffset, value, ResetPeressureSensorOffsetPropertyName);
        }

        [AssignedParameter]
        public bool TestMode
        {
            get => _testMode;
            set => SetProperty(ref _testMode, value);
        }

        [AssignedParameter]
        public bool OvenTd1Control
        {
            get => _ovenTd1Control;
            set => SetProperty(ref _ovenTd1Control, value);
        }

        [AssignedParameter]
        public bool OvenTd2Control
        {
            get => _ovenTd2Control;
            set => SetProperty(ref _ovenTd2Control, value);
        }

        [AssignedParameter]
        public bool RunLastMethod
        {
            get => _runLastMethod;
            set => SetProperty(ref _runLastMethod, value);
        }

        [AssignedParameter]
        public IgnitionMethod IgnitionMethod
        {
            get => _ignitionMethod;
            set => SetProperty(ref _ignitionMethod, value);
        }

        [AssignedParameter]
        public double IgnitionHydrogenIncrement
        {
            get => _ignitionHydrogenIncrement;
            set => SetProperty(ref _ignitionHydrogenIncrement, value);
        }

        [MeasuredParameter]
        public string CurrentDate
        {
            get => _currentDate;
            set => SetProperty(ref _currentDate, value);
        }

        [MeasuredParameter]
        public string EndDateOfTrialPeriod
        {
            get => _endDateOfTrialPeriod;
            set => SetProperty(ref _endDateOfTrialPeriod, value);
        }

        [MeasuredParameter]
        public int DaysBeforeTrialPeriodEnd
        {
            get => _daysBeforeTrialPeriodEnd;
            set => SetProperty(ref _daysBeforeTrialPeriodEnd, value);
        }

        [MeasuredParameter]
        public bool IsTrialPeriodActive
        {
            get => _isTrialPeriodActive;
            set => SetProperty(ref _isTrialPeriodActive, value);
        }

        [AssignedParameter]
        public double CrashWaitingTime
        {
            get => _crashWaitingTime;
            set => SetProperty(ref _crashWaitingTime, value);
        }

        [AssignedParameter]
        public double WaitingTime
        {
            get => _waitingTime;
            set => SetProperty(ref _waitingTime, value);
        }

        [MeasuredParameter]
        public ushort Error
        {
            get => _error;
            set => SetProperty(ref _error, value);
        }

        [MeasuredParameter]
        public int Flag1
        {
            get => _flag1;
            set => SetProperty(ref _flag1, value);
        }

        [MeasuredParameter]
        public int Flag2
        {
            get => _flag2;
            set => SetProperty(ref _flag2, value);
        }

        [MeasuredParameter]
        public int Flag3
        {
            get => _flag3;
            set => SetProperty(ref _flag3, value);
        }

        [AssignedParameter]
        public int MsdStartChannel
        {
            get => _msdStartChannel;
            set => SetProperty(ref _msdStartChannel, value);
        }

        [AssignedParameter]
        public int ThirdPartyStartChannel
        {
            get => _thirdPartyStartChannel;
            set => SetProperty(ref _thirdPartyStartChannel, value);
        }
        #endregion Assigned

        #region Measured
        /// <summary>
        /// As with PressureSensorType, this string is the name SetProperty reports in the change
        /// notification, so renaming the property without updating it breaks name-based listeners.
        /// </summary>
        public string Pressure1PropertyName = "Pressure1";
        [MeasuredParameter]
        public double Pressure1
        {
            get => _pressure1;
            set => SetProperty(ref _pressure1, value, Pressure1PropertyName);
        }

        public string Pressure2PropertyName = "Pressure2";
        [MeasuredParameter]
        public double Pressure2
        {
            get => _pressure2;
            set => SetProperty(ref _pressure2, value, Pressure2PropertyName);
        }

        public string V24PropertyName = "V24";
        [MeasuredParameter]
        public double V24
        {
            get => _v24;
            set => SetProperty(ref _v24, value, V24PropertyName);
        }

        public string V12PropertyName = "V12";
        [MeasuredParameter]
        public double V12
        {
            get => _v12;
            set => SetProperty(ref _v12, value, V12PropertyName);
        }

        public string V5PropertyName = "V5";
        [MeasuredParameter]
        public double V5
        {
            get => _v5;
            set => SetProperty(ref _v5, value, V5PropertyName);
        }

        public string V3PropertyName = "V3";
        [MeasuredParameter]
        public double V3
        {
            get => _v3;
            set => SetProperty(ref _v3, value, V3PropertyName);
        }

        public string OperatingTimePropertyName = "OperatingTime";
        [MeasuredParameter]
        public double OperatingTime
        {
            get => _operatingTime;
            set => SetProperty(ref _operatingTime, value, OperatingTimePropertyName);
        }
        #endregion Measured
        #endregion Properties
        public const string Id = "C";

        #region Fields

        #region Assigned
        private bool _isInlet2Present;
        private bool _isDetector2Present;
        private bool _isReserveMemoryPresent;
        private bool _isMsdPresent;
        private bool _keySound;
        private bool _readySound;
        private int _valve1;
        private int _valve2;
        private int _valve3;
        private int _valve4;
        private int _pressureSensorType;
        private double _pressureSensorOffset;
        private bool _resetPeressureSensorOffset;
        private bool _testMode;
        private bool _ovenTd1Control;
        private bool _ovenTd2Control;
        private bool _runLastMethod;
        private IgnitionMethod _ignitionMethod;
        private double _ignitionHydrogenIncrement;
        private string _currentDate;
        private string _endDateOfTrialPeriod;
        private int _daysBeforeTrialPeriodEnd;
        private bool _isTrialPeriodActive;
        private double _crashWaitingTime;
        private double _waitingTime;
        #endregion Assigned

        #region Measured
        private ushort _error;
        private int _flag1;
        private int _flag2;
        private int _flag3;
        private int _msdStartChannel;
        private int _thirdPartyStartChannel;
        private double _pressure1;
        private double _pressure2;
        private double _v24;
        private double _v12;
        private double _v5;
        private double _v3;
        private double _operatingTime;
        #endregion Measured

        #endregion Fields

        public Chromatograph(Instrument instrument, ConfigPacket configPacket, BlockingPacket blockingPacket, IgnitionPacket ignitionPacket, ProtectionPacket protectionPacket, ErrorPacket errorPacket, StatePacket statePacket, MsdPacket msdPacket, VoltageDiagnosticsPacket voltageDiagnosticsPacket, TemperatureModule temperatureModule)
        {
            _instrument = instrument;
            _configPacket = configPacket;
            _blockingPacket = blockingPacket;
            _ignitionPacket = ignitionPacket;
            _protectionPacket = protectionPacket;
            _errorPacket = errorPacket;
            _statePacket = statePacket;
            _msdPacket = msdPacket;
            _voltageDiagnosticsPacket = voltageDiagnosticsPacket;
            _temperatureModule = temperatureModule;

            // All packets share one handler, and the sender tells PacketUpdated which map group to
            // apply; the temperature module has its own handler because it only affects the
            // displayed offset.
            _configPacket.Updated += PacketUpdated;
            _blockingPacket.Updated += PacketUpdated;
            _ignitionPacket.Updated += PacketUpdated;
            _protectionPacket.Updated += PacketUpdated;
            _errorPacket.Updated += PacketUpdated;
            _statePacket.Updated += PacketUpdated;
            _msdPacket.Updated += PacketUpdated;
            _voltageDiagnosticsPacket.Updated += PacketUpdated;
            _temperatureModule.Updated += TemperatureModuleUpdated;

            // Each Map call fills the map group of one packet; the groups for the error, MSD and
            // voltage diagnostics packets, plus start slot 7 of the config packet, are registered
            // inline below.
            MapConfig();
            MapBlocking();
            MapIgnition();
            MapProtection();
            MapState();
            // Error is filled only from the packet: the property-side getter returns 0 and the
            // packet-side setter does nothing. The packet value puts ErrorCode in the high byte
            // and DeviceCode in the low byte, so ErrorCode 3 with DeviceCode 5 gives 3 << 8 | 5 =
            // 773.
            _mapper[_errorPacket]
                .AddMap<ushort>(
                    err => Error = err,
                    () => 0,
                    err => { },
                    () => (ushort)(_errorPacket.ErrorCode << 8 | (byte)_errorPacket.DeviceCode));

            // MsdStartChannel is cast to byte on its way into the packet, so only values that fit
            // in a byte reach the device unchanged.
            _mapper[_msdPacket]
                .AddMap(
                    i => MsdStartChannel = i,
                    () => MsdStartChannel,
                    i => _msdPacket.StartChannel = (byte)i,
                    () => _msdPacket.StartChannel);
            // IsMsdPresent is also filled by ConfigSignSetter from the config packet, so whichever
            // of the two packets updates last decides it. Any nonzero MSD Sign counts as present,
            // and the property is written back as exactly 1 or 0.
            _mapper[_msdPacket]
                .AddMap(
                    i => IsMsdPresent = i > 0,
                    () => IsMsdPresent ? 1 : 0,
                    i => _msdPacket.Sign = (byte)i,
                    () => _msdPacket.Sign);
            // The third-party start channel is kept in slot 7 of the config packet's Starts array.
            // Going to the packet, the value is ThirdPartyStartChannel + 1, so channel 2 is
            // written as 3. Coming from the packet, 1 is subtracted from the raw byte.
            _mapper[_configPacket]
                .AddMap<byte>(
                    i => ThirdPartyStartChannel = i - 1,
                    () => (byte)(ThirdPartyStartChannel + 1),
                    i => _configPacket.Starts[7] = (Start)i,
                    () => (byte)_configPacket.Starts[7]);
            // The voltage diagnostics maps copy each value straight through in both directions;
            // V12, V5, V3 and both pressures below follow the same pattern.
            _mapper[_voltageDiagnosticsPacket]
                .AddMap(
                    d => V24 = d,
                    () => V24,
                    d => _voltageDiagnosticsPacket.V24 = d,
                    () => _voltageDiagnosticsPacket.V24);
            _mapper[_voltageDiagnosticsPacket]
                .AddMap(
                    d => V12 = d,
                    () => V12,
                    d => _voltageDiagnosticsPacket.V12 = d,
                    () => _voltageDiagnosticsPacket.V12);
            _mapper[_voltageDiagnosticsPacket]
                .AddMap(
                    d => V5 = d,
                    () => V5,
                    d => _voltageDiagnosticsPacket.V5 = d,
                    () => _voltageDiagnosticsPacket.V5);
            _mapper[_voltageDiagnosticsPacket]
                .AddMap(
                    d => V3 = d,
                    () => V3,
                    d => _voltageDiagnosticsPacket.V3 = d,
                    () => _voltageDiagnosticsPacket.V3);
            _mapper[_voltageDiagnosticsPacket]
                .AddMap(
                    d => Pressure1 = d,
                    () => Pressure1,
                    d => _voltageDiagnosticsPacket.Pressure1 = d,
                    () => _voltageDiagnosticsPacket.Pressure1);
            _mapper[_voltageDiagnosticsPacket]
                .AddMap(
                    d => Pressure2 = d,
                    () => Pressure2,
                    d => _voltageDiagnosticsPacket.Pressure2 = d,
                    () => _voltageDiagnosticsPacket.Pressure2);

            // Created only after every map above exists, receiving this device and the instrument.
            FlatParams = new FlatParams<byte>(this, instrument, null);
        }

        /// <summary>
        /// This device always reports number 1.
        /// </summary>
        public int Number { get => 1; }
        /// <summary>
        /// Removes exactly the handlers added in the constructor. Without this step, the packets
        /// and the temperature module would keep a reference to this object and keep calling it
        /// after disposal.
        /// </summary>
        public void Dispose()
        {
            _configPacket.Updated -= PacketUpdated;
            _blockingPacket.Updated -= PacketUpdated;
            _ignitionPacket.Updated -= PacketUpdated;
            _protectionPacket.Updated -= PacketUpdated;
            _errorPacket.Updated -= PacketUpdated;
            _statePacket.Updated -= PacketUpdated;
            _msdPacket.Updated -= PacketUpdated;
            _voltageDiagnosticsPacket.Updated -= PacketUpdated;
            _temperatureModule.Updated -= TemperatureModuleUpdated;
        }

        /// <summary>
        /// Recomputes the displayed offset when the environment pressure changes, using the offset
        /// last stored in the config packet; for example, EnvironmentPressure 100 and packet offset
        /// 2 display 102. The field is written directly and the notification is raised by hand
        /// because the property setter would refill and send the config packet on every temperature
        /// module update.
        /// </summary>
        private void TemperatureModuleUpdated(TemperatureModule obj)
        {
            _pressureSensorOffset = _temperatureModule.EnvironmentPressure + _configPacket.PressureSensorOffset;
            RaisePropertyChanged(nameof(PressureSensorOffset));
        }

        private void MapState()
        {
            // Flag1 packs four state values, each cast to a byte, with Flame as the most
            // significant byte. For example, Flame 1, GasTolerance 0, TemperatureBlocking 2 and
            // TemperatureTolerance 3 give 1 << 24 | 2 << 8 | 3 = 16777731. A Flame byte of 128 or
            // more sets the int's sign bit, so Flag1 becomes negative.
            ObjectMap map = _mapper[_statePacket];
            map.AddMap(
                flag => Flag1 = flag,
                () => 0,
                flag => { },
                () => (byte)_statePacket.Flame << 24 |
                (byte)_statePacket.GasTolerance << 16 |
                (byte)_statePacket.TemperatureBlocking << 8 |
                (byte)_statePacket.TemperatureTolerance);
            // Flag2 uses the same byte layout, with Leaks in the top byte and Periphery in the
            // lowest byte.
            map.AddMap(
                flag => Flag2 = flag,
                () => 0,
                flag => { },
                () => (byte)_statePacket.Leaks << 24 |
                (byte)_statePacket.Periphery3 << 16 |
                (byte)_statePacket.Periphery2 << 8 |
                (byte)_statePacket.Periphery);
            // OperatingTime only flows in from the state packet, because the packet-side setter
            // ignores its value.
            map.AddMap(
                d => OperatingTime = d,
                () => OperatingTime,
                d => { },
                () => _statePacket.OperatingTime);
        }

        private void MapProtection()
        {
            ObjectMap map = _mapper[_protectionPacket];
            // Packet years are counted from 2000, and the result is formatted with the "D" long
            // date pattern of the current culture. The packet's month and day must form a valid
            // calendar date, otherwise the DateTime constructor throws.
            map.AddMap(
                s => CurrentDate = s,
                () => CurrentDate,
                s => { },
                () => new DateTime(_protectionPacket.RealYear + 2000,
                    _protectionPacket.RealMonth,
                    _protectionPacket.RealDay).ToString("D"));
            map.AddMap(
                s => EndDateOfTrialPeriod = s,
                () => EndDateOfTrialPeriod,
                s => { },
                () => new DateTime(_protectionPacket.Year + 2000,
                    _protectionPacket.Month,
                    _protectionPacket.Day).ToString("D"));
            // Days left is the end date minus the real date, kept at no less than 0 by Math.Max
            // and then truncated to int. An end date ten days after the real date gives 10, and an
            // end date already passed gives 0.
            map.AddMap(
                i => DaysBeforeTrialPeriodEnd = i,
                () => DaysBeforeTrialPeriodEnd,
                i => { },
                () => (int)Math.Max((new DateTime(_protectionPacket.Year + 2000,
                    _protectionPacket.Month,
                    _protectionPacket.Day) -
                new DateTime(_protectionPacket.RealYear + 2000,
                    _protectionPacket.RealMonth,
                    _protectionPacket.RealDay)).TotalDays, 0));
            // The trial flag is copied from the packet's IsActive and never written back.
            map.AddMap(
                b => IsTrialPeriodActive = b,
                () => IsTrialPeriodActive,
                b => { },
                () => _protectionPacket.IsActive);
        }

        private void MapIgnition()
        {
            ObjectMap map = _mapper[_ignitionPacket];
            // Both ignition settings copy straight through in both directions, with no conversion.
            map.AddMap(
                d => IgnitionMethod = d,
                () => IgnitionMethod,
                d => _ignitionPacket.IgnitionMethod = d,
                () => _ignitionPacket.IgnitionMethod);
            map.AddMap(
                d => IgnitionHydrogenIncrement = d,
                () => IgnitionHydrogenIncrement,
                d => _ignitionPacket.HydrogenIncrement = d,
                () => _ignitionPacket.HydrogenIncrement);
        }

        private void MapConfig()
        {
            _mapper[_configPacket]
                .AddMap<ConfigSign>(
                    ConfigSignSetter,
                    ConfigSignGetter,
                    d => _configPacket.Sign = d,
                    () => _configPacket.Sign);
            _mapper[_configPacket]
                .AddMap<ConfigSign2>(
                    ConfigSign2Setter,
                    ConfigSign2Getter,
                    d => _configPacket.Sign2 = d,
                    () => _configPacket.Sign2);
            _mapper[_configPacket]
                .AddMap<ConfigSign3>(
                    ConfigSign3Setter,
                    ConfigSign3Getter,
                    d => _configPacket.Sign3 = d,
                    () => _configPacket.Sign3);
            // The packet stores the offset relative to the environment pressure, while the
            // property shows the absolute value. With EnvironmentPressure 100 and a displayed 102,
            // the packet gets 2, and reading 2 back displays 102 again. While
            // ResetPeressureSensorOffset is true the packet gets 0, so after the next read the
            // display equals the environment pressure.
            _mapper[_configPacket]
                .AddMap<double>(
                    d =>
                    {
                        // The field is set directly and the notification raised by hand, bypassing
                        // the setter, so reading the config packet does not immediately refill and
                        // re-send it.
                        _pressureSensorOffset = _temperatureModule.EnvironmentPressure + d;
                        RaisePropertyChanged(nameof(PressureSensorOffset));
                    },
                    () => ResetPeressureSensorOffset ?
                    0 : PressureSensorOffset - _temperatureModule.EnvironmentPressure,
                    d => _configPacket.PressureSensorOffset = d,
                    () => _configPacket.PressureSensorOffset);
        }

        private void MapBlocking()
        {
            // The blocking packet's flag word is built from four boolean properties, and the two
            // waiting times copy straight through.
            _mapper[_blockingPacket]
                .AddMap<BlockingSign>(
                    BlockingSetter,
                    BlockingGetter,
                    d => _blockingPacket.Sign = d,
                    () => _blockingPacket.Sign);
            _mapper[_blockingPacket]
                .AddMap(
                    d => WaitingTime = d,
                    () => WaitingTime,
                    d => _blockingPacket.WaitingTime = d,
                    () => _blockingPacket.WaitingTime);
            _mapper[_blockingPacket]
                .AddMap(
                    d => CrashWaitingTime = d,
                    () => CrashWaitingTime,
                    d => _blockingPacket.CrashWaitingTime = d,
                    () => _blockingPacket.CrashWaitingTime);
        }

        /// <summary>
        /// The checkup-mode flag is inverted relative to TestMode: it is set when test mode is off.
        /// For example, TestMode false with OvenTd1Control true gives IsCheckupMode |
        /// OvenAndTd1Control.
        /// </summary>
        private BlockingSign BlockingGetter()
        {
            BlockingSign sign = 0;
            if (!TestMode)
            {
                sign |= BlockingSign.IsCheckupMode;
            }
            if (OvenTd1Control)
            {
                sign |= BlockingSign.OvenAndTd1Control;
            }
            if (OvenTd2Control)
            {
                sign |= BlockingSign.OvenAndTd2Control;
            }
            if (RunLastMethod)
            {
                sign |= BlockingSign.StartLastMethod;
            }
            return sign;
        }

        /// <summary>
        /// Reverses BlockingGetter flag by flag, inverting IsCheckupMode back into TestMode; each
        /// flag is tested on its own, so any combination is kept.
        /// </summary>
        private void BlockingSetter(BlockingSign sign)
        {
            TestMode = !sign.HasFlag(BlockingSign.IsCheckupMode);
            OvenTd1Control = sign.HasFlag(BlockingSign.OvenAndTd1Control);
            OvenTd2Control = sign.HasFlag(BlockingSign.OvenAndTd2Control);
            RunLastMethod = sign.HasFlag(BlockingSign.StartLastMethod);
        }

        private ConfigSign3 ConfigSign3Getter()
        {
            // On the ModK7000Transmitter device type, Valve4 is ignored and the valve-4 flags
            // carry the pressure sensor type: type 1 gives Valve4Off, and any other type gives
            // Valve4Opened.
            if (_instrument._versions.DeviceType == Pm2DeviceType.ModK7000Transmitter)
            {
                return PressureSensorType == 1 ?
                    ConfigSign3.Valve4Off : ConfigSign3.Valve4Opened;
            }

            // On other device types the word starts at Valve4Off and ORs in one valve flag and one
            // sensor flag. Valve4 values other than NormalClosed or NormalOpened, and sensor types
            // other than 1 or 2, add nothing.
            ConfigSign3 sign = ConfigSign3.Valve4Off;
            switch ((ValveConfig)Valve4)
            {
                case ValveConfig.NormalClosed:
                    sign |= ConfigSign3.Valve4Closed;
                    break;
                case ValveConfig.NormalOpened:
                    sign |= ConfigSign3.Valve4Opened;
                    break;
                default:
                    break;
            }
            switch (PressureSensorType)
            {
                case 1:
                    sign |= ConfigSign3.PressureSensor_MPX4115;
                    break;
                case 2:
                    sign |= ConfigSign3.PressureSensor_MPXH6400;
                    break;
                default:
                    break;
            }
            return sign;
        }

        private void ConfigSign3Setter(ConfigSign3 sign3)
        {
            if (_instrument._versions.DeviceType == Pm2DeviceType.ModK7000Transmitter)
            {
                // On this device type only bit 0b10 of the raw byte is read: set gives sensor type
                // 2, clear gives 1, so the type is never 0 here.
                PressureSensorType = ((byte)sign3 & 0b10) == 0b10 ? 2 : 1;
                return;
            }

            // Opened is tested before Closed, so a word carrying both reads as 2. The getter casts
            // Valve4 back through ValveConfig, so 2 and 1 must equal NormalOpened and NormalClosed
            // for a value to survive a round trip.
            Valve4 = sign3.HasFlag(ConfigSign3.Valve4Opened) ?
                    2 : sign3.HasFlag(ConfigSign3.Valve4Closed) ? 1 : 0;
            // MPX4115 is tested first and gives 1, MPXH6400 gives 2, and neither gives 0,
            // mirroring the getter's switch on 1 and 2.
            PressureSensorType = sign3.HasFlag(ConfigSign3.PressureSensor_MPX4115) ?
                1 : sign3.HasFlag(ConfigSign3.PressureSensor_MPXH6400) ? 2 : 0;
        }

        /// <summary>
        /// Sets one bit per enabled sound and at most one flag per valve for valves 1 to 3, chosen
        /// the same way as for Valve4; a valve value outside the two ValveConfig cases leaves its
        /// bits clear.
        /// </summary>
        private ConfigSign2 ConfigSign2Getter()
        {
            ConfigSign2 sign = 0;
            if (KeySound)
            {
                sign |= ConfigSign2.KeySoundOn;
            }
            if (ReadySound)
            {
                sign |= ConfigSign2.ReadySoundOn;
            }
            switch ((ValveConfig)Valve1)
            {
                case ValveConfig.NormalClosed:
                    sign |= ConfigSign2.Valve1Closed;
                    break;
                case ValveConfig.NormalOpened:
                    sign |= ConfigSign2.Valve1Opened;
                    break;
                default:
                    break;
            }
            switch ((ValveConfig)Valve2)
            {
                case ValveConfig.NormalClosed:
                    sign |= ConfigSign2.Valve2Closed;
                    break;
                case ValveConfig.NormalOpened:
                    sign |= ConfigSign2.Valve2Opened;
                    break;
                default:
                    break;
            }
            switch ((ValveConfig)Valve3)
            {
                case ValveConfig.NormalClosed:
                    sign |= ConfigSign2.Valve3Closed;
                    break;
                case ValveConfig.NormalOpened:
                    sign |= ConfigSign2.Valve3Opened;
                    break;
                default:
                    break;
            }
            return sign;
        }

        /// <summary>
        /// Reverses ConfigSign2Getter; for each valve, Opened takes precedence over Closed, and the
        /// values 2 and 1 rely on the same ValveConfig correspondence as Valve4.
        /// </summary>
        private void ConfigSign2Setter(ConfigSign2 sign2)
        {
            KeySound = sign2.HasFlag(ConfigSign2.KeySoundOn);
            ReadySound = sign2.HasFlag(ConfigSign2.ReadySoundOn);
            Valve1 = sign2.HasFlag(ConfigSign2.Valve1Opened) ?
                2 : sign2.HasFlag(ConfigSign2.Valve1Closed) ? 1 : 0;
            Valve2 = sign2.HasFlag(ConfigSign2.Valve2Opened) ?
                2 : sign2.HasFlag(ConfigSign2.Valve2Closed) ? 1 : 0;
            Valve3 = sign2.HasFlag(ConfigSign2.Valve3Opened) ?
                2 : sign2.HasFlag(ConfigSign2.Valve3Closed) ? 1 : 0;
        }

        /// <summary>
        /// The four presence flags are independent, so each property simply mirrors its own bit.
        /// </summary>
        private void ConfigSignSetter(ConfigSign sign)
        {
            IsInlet2Present = sign.HasFlag(ConfigSign.IsInlet2Present);
            IsDetector2Present = sign.HasFlag(ConfigSign.IsDetector2Present);
            IsReserveMemoryPresent = sign.HasFlag(ConfigSign.IsReserveMemoryPresent);
            IsMsdPresent = sign.HasFlag(ConfigSign.IsMsdPresent);
        }

        /// <summary>
        /// Builds the presence word from only the four properties that ConfigSignSetter reads, so
        /// the two methods round-trip exactly.
        /// </summary>
        private ConfigSign ConfigSignGetter()
        {
            ConfigSign sign = 0;
            if (IsInlet2Present)
            {
                sign |= ConfigSign.IsInlet2Present;
            }
            if (IsDetector2Present)
            {
                sign |= ConfigSign.IsDetector2Present;
            }
            if (IsReserveMemoryPresent)
            {
                sign |= ConfigSign.IsReserveMemoryPresent;
            }
            if (IsMsdPresent)
            {
                sign |= ConfigSign.IsMsdPresent;
            }
            return sign;
        }

        /// <summary>
        /// The sender is used as the map key, so only the packet that changed is pulled into the
        /// properties. The null-forgiving operator assumes every subscribed packet passes itself as
        /// sender.
        /// </summary>
        private void PacketUpdated(object? sender, EventArgs e) => _mapper[sender!].ToOwner();

        /// <summary>
        /// Fills the config, blocking, ignition and MSD packets from the current properties but
        /// sends none of them itself. The reset flag is cleared only after the config packet is
        /// filled, so a pending reset still writes 0 as the offset this time, and later transfers
        /// use the displayed offset again.
        /// </summary>
        public void TransferConfig()
        {
            _mapper[_configPacket].ToMember();
            _mapper[_blockingPacket].ToMember();
            _mapper[_ignitionPacket].ToMember();
            _mapper[_msdPacket].ToMember();
            ResetPeressureSensorOffset = false;
        }
    }
}
