/*
 * Keeps one numbered gas channel's settings and readings in step with the instrument's packets.
 * The constructor stores packets passed in from outside and creates three of its own (measured,
 * regulator, programming), then links each property to the matching packet field through a shared
 * PropertyMapper. When a packet raises Updated, the mapper's ToOwner direction runs for it.
 * TransferConfig and TransferMode run the ToMember direction instead. Incoming measured samples
 * set the pressure and consumption readings, recompute Speed and Flow through a GasCalculator, and
 * refresh IrgdCalibration. Setting IrgdCalibration or ResetIrgdCalibration rewrites a
 * pressure-sensor offset and sends the correction packet.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.Periphery.Common;
using Rennodex.Panel.PM2.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Panel.PM2.Model
{
    /// <summary>
    /// Channel number N (1-based) selects slot N - 1 in the array-style fields of the packets
    /// passed in. It also selects the matching case in the per-number switches, which only handle 1
    /// to 6. A number of 0 would make every N - 1 index equal -1.
    /// </summary>
    internal class Gas : NotifyPropertyChanged, INamedDevice<byte>, IConfigDevice, IModeDevice<byte>
    {
        /// <summary>
        /// Base id for the measured packet: channel 1 gets 0x10, channel 2 gets 0x11, and so on.
        /// </summary>
        private const byte GasLowerAddress = 0x10;
        protected const string Id = "Gas";
        /// <summary>
        /// Holds one ObjectMap per packet, looked up by the packet object itself. The Map* methods
        /// fill these maps, and PacketUpdated, TransferConfig and TransferMode look them up by
        /// packet.
        /// </summary>
        private readonly PropertyMapper _mapper = new PropertyMapper();

        #region Private fields

        private MeasuredPacket<SensorSample> _measuredPacket;
        private GasProgrammingPacket _programmingPacket;
        protected GasRegulatorPacket RegulatorPacket;
        private readonly MethodPacket _methodPacket;
        private readonly AfterBlowingPacket _afterBlowingPacket;
        private readonly CoolingPacket _coolingPacket;
        protected readonly Column Column;
        private readonly IgnitionPacket _ignitionPacket;
        protected readonly TemperatureModule TempModule;
        private readonly IrgdCorrectionPacket _irgdCorrectionPacket;

        protected readonly InstrumentSettings _settings;
        protected readonly Instrument _instrument;
        private readonly StatePacket _statePacket;
        /// <summary>
        /// Set once in the constructor, before CreatePackets runs, because every Map* method and
        /// packet index derived from the channel reads it.
        /// </summary>
        private readonly byte _number;

        #endregion Private fields

        #region Public Properties

        string INamedDevice<byte>.Id => Id;

        #endregion Public Properties

        #region ctor

        /// <summary>
        /// All injected packets and the number must be stored before CreatePackets runs, since it
        /// subscribes to those packets and builds mappings over them. FlatParams is created last so
        /// it sees a fully built device.
        /// </summary>
        public Gas(byte number, Instrument instrument, StatePacket statePacket, MethodPacket methodPacket,
            AfterBlowingPacket afterBlowingPacket, CoolingPacket coolingPacket, IgnitionPacket ignitionPacket,
            Column column, TemperatureModule tempModule, IrgdCorrectionPacket irgdCorrectionPacket)
        {
            _settings = instrument.Settings;
            _number = number;
            _instrument = instrument;
            _statePacket = statePacket;
            _methodPacket = methodPacket;
            _afterBlowingPacket = afterBlowingPacket;
            _coolingPacket = coolingPacket;
            Column = column;
            _ignitionPacket = ignitionPacket;
            TempModule = tempModule;
            _irgdCorrectionPacket = irgdCorrectionPacket;
            CreatePackets(number);
            FlatParams = new FlatParams<byte>(this, instrument);
        }

        /// <summary>
        /// Builds a fresh calculator from the column geometry, column temperature, gas type and
        /// pressures. PressureAdcCalibratedValue calls this for every new reading, so the latest
        /// column and regulator state is used each time.
        /// </summary>
        private GasCalculator SetupCalculator()
        {
            var calculator = new GasCalculator();
            // Column length is scaled by 100 and the radius is half the diameter divided by 10.
            // For example, a length of 30 gives 3000, and a diameter of 0.32 gives 0.016.
            calculator.ColumnLength = Column.Length * 100;
            calculator.ColumnRadius = Column.Diameter / 2 / 10;
            // With no thermostat, ColumnTemp keeps whatever default the calculator starts with.
            // Otherwise the measured temperature plus 273.15 converts Celsius to Kelvin.
            if (Column.Thermostat != null)
                calculator.ColumnTemp = Column.Thermostat.MeasuredTemperature + 273.15;
            calculator.GasType = (GasType)GasType;
            // The packet's Vacuum value decides the source: a positive value uses the module's
            // measured environment pressure, and zero or less uses the fixed 101.3.
            var envPressure = (int)RegulatorPacket.Vacuum > 0 ? TempModule.EnvironmentPressure : 101.3;
            // If the chosen environment pressure lies outside 75.975 to 126.625 (75 % to 125 % of 101.3),
            // the standard 101.3 is used as the environment pressure anyway.
            if (!IsInRange(envPressure, 75.975, 126.625))
            {
                envPressure = 101.3;
            }

            // The environment pressure is kept in kPA up to here and converted to psuDIN units
            // only once, after the range check.
            calculator.EnvironmentPressure = PressureConverter.Convert(envPressure, PressureUnits.psuKPA, PressureUnits.psuDIN);
            // This switch reads the Vacuum property, while the environment pressure choice above
            // read RegulatorPacket.Vacuum. The two only match after the regulator mapping has
            // copied the packet value into the property.
            switch ((GasVacuum)Vacuum)
            {
                case GasVacuum.On:
                    calculator.ColumnPressure = 0;
                    break;
                case GasVacuum.Off:
                    calculator.ColumnPressure = calculator.EnvironmentPressure;
                    break;
                // In this case the column pressure comes from the regulator packet's own Pressure,
                // converted from kPA like the environment pressure.
                case GasVacuum.Enother:
                    calculator.ColumnPressure = PressureConverter.Convert(RegulatorPacket.Pressure, PressureUnits.psuKPA,
                        PressureUnits.psuDIN);
                    break;
                default:
                    calculator.ColumnPressure = 1013000;
                    break;
            }

            return calculator;
        }

        /// <summary>
        /// Inclusive at both ends, so values exactly equal to min or max count as in range.
        /// </summary>
        protected static bool IsInRange(double value, double min, double max) => value <= max && value >= min;

        #endregion ctor

        #region Public properties

        public int Number => _number;
        public IEnumerable<IPacket<byte>> Packets => _packets;

        public FlatParams<byte> FlatParams { get; private set; }

        #endregion Public properties 

        /// <summary>
        /// Creates this channel's own packets, subscribes to every packet's Updated event, and
        /// registers the mappings. Dispose must remove each subscription made here.
        /// </summary>
        private void CreatePackets(int deviceNumber)
        {
            _packets = new List<IPacket<byte>>();
            // Channel 3, for example, gets id 0x10 + 3 - 1 = 0x12.
            _packets.Add(_measuredPacket = new MeasuredPacket<SensorSample>(8)
            {
                Id = (byte)(GasLowerAddress + deviceNumber - 1)
            });
            // Both regulator index and programming regulator are zero-based, hence _number - 1;
            // the cast to byte means number 0 would wrap to 255.
            _packets.Add(RegulatorPacket = new GasRegulatorPacket { RegulatorIndex = (byte)(_number - 1) });
            _packets.Add(_programmingPacket = new GasProgrammingPacket { Regulator = (GasSensors)(_number - 1) });

            // Measured samples get their own handler because they feed several properties and the
            // calibration rather than a single mapping.
            _measuredPacket.Updated += MeasuredPacketUpdated;
            _methodPacket.Updated += PacketUpdated;
            MapMethodPacket();

            _programmingPacket.Updated += PacketUpdated;
            MapProgrammingPacket();

            RegulatorPacket.Updated += PacketUpdated;
            _irgdCorrectionPacket.Updated += IrgdPacketUpdated;
            MapRegulatorPacket();

            _afterBlowingPacket.Updated += PacketUpdated;
            MapAfterBlowing();

            _coolingPacket.Updated += PacketUpdated;
            MapCooling();

            // The state packet has no mapping; its handler only reads the tolerance flags for this
            // channel.
            _statePacket.Updated += StatePacketUpdated;

            _ignitionPacket.Updated += PacketUpdated;
            MapIgnition();
        }

        public static string IrgdCalibrationPropertyName = nameof(IrgdCalibration);
        public static string ResetIrgdCalibrationPropertyName = nameof(ResetIrgdCalibration);

        /// <summary>
        /// Raised by the correction packet, so a new offset arriving from the device refreshes the
        /// displayed calibration value.
        /// </summary>
        private void IrgdPacketUpdated(object sender, EventArgs e)
        {
            UpdateIrgdCalibration();
        }

        /// <summary>
        /// Copies the current calibrated pressure into the backing field directly instead of
        /// through the IrgdCalibration setter. Going through the setter would call
        /// SetIrgdCalibration and send the correction packet again on every refresh.
        /// </summary>
        private void UpdateIrgdCalibration()
        {
            int offsetIndex = Math.Min(_number - 1, _irgdCorrectionPacket.PressureSensorOffsets.Length - 1);
            double calibrationValue = PressureAdcCalibratedValue;
            _irgdCalibration = calibrationValue;
            RaisePropertyChanged(IrgdCalibrationPropertyName);
        }

        /// <summary>
        /// Computes a new offset so that the corrected reading equals the value the user entered,
        /// then sends the correction packet to the instrument. Example: a reading of 102 with a
        /// stored offset of 2 gives realPressure 100; entering 101 stores offset 1. With
        /// ResetIrgdCalibration set, the offset becomes 0 instead.
        /// </summary>
        private void SetIrgdCalibration()
        {
            // The index is clamped to the last element, so a channel number larger than the offset
            // array maps to the final offset. For example, channel 6 with four offsets uses index
            // 3.
            int offsetIndex = Math.Min(_number - 1, _irgdCorrectionPacket.PressureSensorOffsets.Length - 1);
            double value = PressureAdcCalibratedValue;
            double calibrationValue = IrgdCalibration;
            double realPressure = value - _irgdCorrectionPacket.PressureSensorOffsets[offsetIndex];
            // A reading already below the current offset leaves the offset untouched and sends
            // nothing.
            if (realPressure < 0)
            {
                return;
            }
            _irgdCorrectionPacket.PressureSensorOffsets[offsetIndex] = ResetIrgdCalibration
                ? 0
                : (float)(calibrationValue - realPressure);
            EventsLogger.Debug(this, $"CalibratedValue: {PressureAdcCalibratedValue}; Offset: {_irgdCorrectionPacket.PressureSensorOffsets[offsetIndex]}; IrgdCalibreation: {IrgdCalibration}; realPressure: {realPressure}");
            // The correction packet is sent after the array has been changed in place. Its Updated
            // event then calls UpdateIrgdCalibration, which refreshes the displayed value.
            _instrument.SendPacket(_irgdCorrectionPacket);
        }

        /// <summary>
        /// Maps channel numbers 1 to 4 onto the make-up gas flags, 5 onto hydrogen and 6 onto air.
        /// Any other number leaves IsOutOfNorm unchanged.
        /// </summary>
        private void StatePacketUpdated(object sender, EventArgs e)
        {
            // Any exception while reading the flags is caught and discarded, so IsOutOfNorm keeps
            // its previous value.
            try
            {
                switch (_number)
                {
                    case 1:
                        IsOutOfNorm = _statePacket.GasTolerance.HasFlag(GasTolerance.MakeUpGas1OutOfNorm);
                        break;

                    case 2:
                        IsOutOfNorm = _statePacket.GasTolerance.HasFlag(GasTolerance.MakeUpGas2OutOfNorm);
                        break;

                    case 3:
                        IsOutOfNorm = _statePacket.GasTolerance.HasFlag(GasTolerance.MakeUpGas3OutOfNorm);
                        break;

                    case 4:
                        IsOutOfNorm = _statePacket.GasTolerance.HasFlag(GasTolerance.MakeUpGas4OutOfNorm);
                        break;

                    case 5:
                        IsOutOfNorm = _statePacket.GasTolerance.HasFlag(GasTolerance.HydrogenOutOfNorm);
                        break;

                    case 6:
                        IsOutOfNorm = _statePacket.GasTolerance.HasFlag(GasTolerance.AirOutOfNorm);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Links AfterBlowingValue to the make-up gas field chosen by the channel number through
        /// the two helpers below.
        /// </summary>
        private ObjectMap MapAfterBlowing()
        {
            var objectMap = _mapper[_afterBlowingPacket];
            objectMap.AddMap(
                d => { AfterBlowingValue = d; },
                () => AfterBlowingValue,
                d => AfterBlowingPacketSetter(d),
                () => AfterBlowingPacketGetter());
            return objectMap;
        }

        /// <summary>
        /// Returns the make-up gas field for channel 1 to 6.
        /// </summary>
        private double AfterBlowingPacketGetter()
        {
            switch (_number)
            {
                case 1:
                    return _afterBlowingPacket.MakeUpGas1;

                case 2:
                    return _afterBlowingPacket.MakeUpGas2;

                case 3:
                    return _afterBlowingPacket.MakeUpGas3;

                case 4:
                    return _afterBlowingPacket.MakeUpGas4;

                case 5:
                    return _afterBlowingPacket.MakeUpGas5;

                case 6:
                    return _afterBlowingPacket.MakeUpGas6;

                // For any other channel number the getter reads 0.
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The setter ignores numbers outside 1 to 6, so such a channel never writes the
        /// after-blowing packet.
        /// </summary>
        private void AfterBlowingPacketSetter(double val)
        {
            switch (_number)
            {
                case 1:
                    _afterBlowingPacket.MakeUpGas1 = val;
                    break;

                case 2:
                    _afterBlowingPacket.MakeUpGas2 = val;
                    break;

                case 3:
                    _afterBlowingPacket.MakeUpGas3 = val;
                    break;

                case 4:
                    _afterBlowingPacket.MakeUpGas4 = val;
                    break;

                case 5:
                    _afterBlowingPacket.MakeUpGas5 = val;
                    break;

                case 6:
                    _afterBlowingPacket.MakeUpGas6 = val;
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// Links CoolingValue to this channel's slot in the cooling packet's GasValues array.
        /// </summary>
        private ObjectMap MapCooling()
        {
            var objectMap = _mapper[_coolingPacket];
            objectMap.AddMap(
                d => { CoolingValue = d; },
                () => CoolingValue,
                d => GasCoolingSetter(d),
                () => _coolingPacket.GasValues[_number - 1]);
            return objectMap;
        }

        /// <summary>
        /// Writes only real changes and marks the cooling packet as changed manually when it does.
        /// </summary>
        private void GasCoolingSetter(double coolingTemperature)
        {
            // Differences under 0.1 are treated as no change. For example, a stored 150.0 and a
            // new 150.05 leave the packet and its IsChangedManually flag untouched.
            if (Math.Abs(_coolingPacket.GasValues[_number - 1] - coolingTemperature) < 0.1)
                return;
            _coolingPacket.GasValues[_number - 1] = coolingTemperature;
            _coolingPacket.IsChangedManually = true;
        }

        /// <summary>
        /// Links IgnitionValue to this channel's slot in the ignition packet's Gases array, with no
        /// tolerance check.
        /// </summary>
        private ObjectMap MapIgnition()
        {
            var objectMap = _mapper[_ignitionPacket];
            objectMap.AddMap(
                d => { IgnitionValue = d; },
                () => IgnitionValue,
                d => _ignitionPacket.Gases[Number - 1] = d,
                () => _ignitionPacket.Gases[Number - 1]);
            return objectMap;
        }

        /// <summary>
        /// Links the first element of Program to this channel's value in the method packet; the
        /// remaining elements come from the programming packet.
        /// </summary>
        private ObjectMap MapMethodPacket()
        {
            var objectMap = _mapper[_methodPacket];

            objectMap.AddMap(
                d =>
                {
                    // The list is changed in place, which bypasses the Program setter, so the
                    // change notification is raised by hand.
                    Program[0] = d;
                    RaisePropertyChanged(ProgramPropertyName);
                },
                () => Program[0],
                d => _methodPacket.Gases[_number - 1].Value = d,
                () => _methodPacket.Gases[_number - 1].Value);
            return objectMap;
        }

        /// <summary>
        /// Links FlowDivision to the division factor and the rest of Program to the programming
        /// array. SetProgram and GetProgramForPacket convert between the packet array and the list.
        /// </summary>
        private void MapProgrammingPacket()
        {
            var objectMap = _mapper[_programmingPacket];

            objectMap.AddMap(
                d => { FlowDivision = d; },
                () => FlowDivision,
                d => _programmingPacket.DivisionFactor = d,
                () => _programmingPacket.DivisionFactor);

            objectMap.AddMap(
                SetProgram,
                GetProgramForPacket,
                d => _programmingPacket.Programming = d,
                () => _programmingPacket.Programming);
        }

        /// <summary>
        /// Links every regulator packet field to its property. Enum-typed packet fields are stored
        /// as int properties and cast back to the enum when read.
        /// </summary>
        private ObjectMap MapRegulatorPacket()
        {
            var objectMap = _mapper[RegulatorPacket];
            objectMap.AddMap(
                d => GasType = (int)d,
                () => (GasType)GasType,
                d => RegulatorPacket.GasType = d,
                () => RegulatorPacket.GasType);

            objectMap.AddMap(
                d => GasMode = (int)d,
                () => (GasMode)GasMode,
                d => RegulatorPacket.GasMode = d,
                () => RegulatorPacket.GasMode);

            objectMap.AddMap(
                d => RegulatorType = (int)d,
                () => (RegulatorType)RegulatorType,
                d => RegulatorPacket.RegulatorType = d,
                () => RegulatorPacket.RegulatorType);

            objectMap.AddMap(
                d => Impermeability = d,
                () => Impermeability,
                d => RegulatorPacket.Impermeability = d,
                () => RegulatorPacket.Impermeability);

            objectMap.AddMap(
                d => SavingsTime = d,
                () => SavingsTime,
                d => RegulatorPacket.SavingsTime = d,
                () => RegulatorPacket.SavingsTime);

            objectMap.AddMap(
                d => Savings = d,
                () => Savings,
                d => RegulatorPacket.Savings = d,
                () => RegulatorPacket.Savings);

            // The four flag bits are split into four bool properties and combined again when read,
            // as FlagsSetter and FlagsGetter show.
            objectMap.AddMap(
                d => FlagsSetter(d),
                () => FlagsGetter(),
                d => RegulatorPacket.Flags = d,
                () => RegulatorPacket.Flags);

            // The Vacuum property set here is what SetupCalculator switches on to choose the
            // column pressure.
            objectMap.AddMap(
                d => Vacuum = (int)d,
                () => (GasVacuum)Vacuum,
                d => RegulatorPacket.Vacuum = d,
                () => RegulatorPacket.Vacuum);

            objectMap.AddMap(
                d => Pressure = d,
                () => Pressure,
                d => RegulatorPacket.Pressure = d,
                () => RegulatorPacket.Pressure);

            objectMap.AddMap(
                d => Compensation = d,
                () => Compensation,
                d => RegulatorPacket.Compensation = d,
                () => RegulatorPacket.Compensation);

            return objectMap;
        }

        /// <summary>
        /// Combines the four bool properties into one GasFlags value, one bit per property,
        /// starting from no bits set.
        /// </summary>
        private GasFlags FlagsGetter()
        {
            GasFlags flags = 0;
            if (IsEconomyOn)
                flags |= GasFlags.Savings;
            if (IsCoefSearchOn)
                flags |= GasFlags.SearchCoeffs;
            if (IsImpermeabilityOn)
                flags |= GasFlags.Tightness;
            if (IgnoreTroubles)
                flags |= GasFlags.IgnoreTroubles;
            return flags;
        }

        /// <summary>
        /// Each bool is set from its own bit, so bits outside these four are dropped.
        /// </summary>
        private void FlagsSetter(GasFlags flags)
        {
            IsEconomyOn = flags.HasFlag(GasFlags.Savings);
            IsCoefSearchOn = flags.HasFlag(GasFlags.SearchCoeffs);
            IsImpermeabilityOn = flags.HasFlag(GasFlags.Tightness);
            IgnoreTroubles = flags.HasFlag(GasFlags.IgnoreTroubles);
        }

        /// <summary>
        /// Shared by every mapped packet. The sender picks which packet's mappings are run in the
        /// ToOwner direction, so a handler must only be attached to packets that have a mapping.
        /// </summary>
        private void PacketUpdated(object sender, EventArgs e)
        {
            _mapper[sender].ToOwner();
        }

        /// <summary>
        /// Each sample's Rrrrr value selects pressure or consumption, and its Ttt value 0 to 3
        /// selects which reading is written. Other Rrrrr or Ttt values are skipped.
        /// </summary>
        private void MeasuredPacketUpdated(object sender, EventArgs e)
        {
            foreach (var sample in _measuredPacket.Samples)
            {
                // GasSensorType is overwritten for every sample, so after the loop it holds the
                // type of the last sample.
                GasSensorType = (GasSensorType)sample.Rrrrr;
                switch (GasSensorType)
                {
                    case GasSensorType.Pressure:
                        switch (sample.Ttt)
                        {
                            case 0:
                                PressureAdcValue = sample.Value;
                                break;

                            case 1:
                                // Setting this property also recomputes Speed and Flow through a
                                // new calculator.
                                PressureAdcCalibratedValue = sample.Value;
                                break;

                            case 2:
                                PressureDacInputValue = sample.Value;
                                break;

                            case 3:
                                PressureRegulatorTargetValue = sample.Value;
                                break;
                        }
                        break;

                    case GasSensorType.Consumption:
                        switch (sample.Ttt)
                        {
                            case 0:
                                ConsumptionAdcValue = sample.Value;
                                break;

                            case 1:
                                ConsumptionAdcCalibratedValue = sample.Value;
                                break;

                            case 2:
                                ConsumptionDacInputValue = sample.Value;
                                break;

                            case 3:
                                ConsumptionRegulatorTargetValue = sample.Value;
                                break;
                        }
                        break;
                }
            }

            // Runs once after all samples, so the displayed calibration follows the newest
            // calibrated pressure.
            UpdateIrgdCalibration();
        }

        #region Public properties

        private GasSensorType _gasSensorType;

        public GasSensorType GasSensorType
        {
            get => _gasSensorType;
            set => SetProperty(ref _gasSensorType, value);
        }

        private double _pressureAdcValue;

        [MeasuredParameter]
        public double PressureAdcValue
        {
            get => _pressureAdcValue;
            set
            {
                _pressureAdcValue = value;
                RaisePropertyChanged("PressureAdcValue");
            }
        }

        /// <summary>
        /// Backing field also written directly by UpdateIrgdCalibration, which skips the change
        /// check and the send.
        /// </summary>
        private double _irgdCalibration;

        /// <summary>
        /// Setting a new value sends a new offset. Setting the same value again does nothing,
        /// because SetIrgdCalibration runs only when SetProperty reports a change.
        /// </summary>
        [AssignedParameter]
        public double IrgdCalibration
        {
            get => _irgdCalibration;
            set
            {
                if (SetProperty(ref _irgdCalibration, value, IrgdCalibrationPropertyName))
                {
                    SetIrgdCalibration();
                }
            }
        }

        private bool _resetIrgdCalibration;

        /// <summary>
        /// Acts as a one-shot command: setting true zeroes this channel's offset, sends the packet,
        /// and sets itself back to false.
        /// </summary>
        [AssignedParameter]
        public bool ResetIrgdCalibration
        {
            get => _resetIrgdCalibration;
            set 
            {
                SetProperty(ref _resetIrgdCalibration, value, ResetIrgdCalibrationPropertyName);
                if (value)
                {
                    SetIrgdCalibration();
                    // This re-enters the setter with false, which only stores the value, so the
                    // recursion stops after one step.
                    ResetIrgdCalibration = false;
                }
            }
        }

        private double _pressureAdcCalibratedValue;

        /// <summary>
        /// Each new calibrated pressure is converted from kPA to psuDIN units and passed to
        /// SetPressure on a calculator built for the current state. Speed and Flow are then read
        /// back from that calculator.
        /// </summary>
        [MeasuredParameter(Alias = "Pressure")]
        public double PressureAdcCalibratedValue
        {
            get => _pressureAdcCalibratedValue;
            set
            {
                _pressureAdcCalibratedValue = value;
                RaisePropertyChanged("PressureAdcCalibratedValue");

                var calculator = SetupCalculator();
                calculator.SetPressure(PressureConverter.Convert(value, PressureUnits.psuKPA, PressureUnits.psuDIN));
                Speed = calculator.Speed;
                Flow = calculator.Flow;
            }
        }

        private double _pressureDacInputValue;

        [MeasuredParameter]
        public double PressureDacInputValue
        {
            get => _pressureDacInputValue;
            set
            {
                _pressureDacInputValue = value;
                RaisePropertyChanged("PressureDacInputValue");
            }
        }

        private double _pressureRegulatorTargetValue;

        [ControlledParameter(Alias = "Pressure")]
        public double PressureRegulatorTargetValue
        {
            get => _pressureRegulatorTargetValue;
            set
            {
                _pressureRegulatorTargetValue = value;
                RaisePropertyChanged("PressureRegulatorTargetValue");
            }
        }

        private double _consumptionAdcValue;

        [MeasuredParameter]
        public double ConsumptionAdcValue
        {
            get => _consumptionAdcValue;
            set
            {
                _consumptionAdcValue = value;
                RaisePropertyChanged("ConsumptionAdcValue");
            }
        }

        private double _consumptionAdcCalibratedValue;

        [MeasuredParameter(Alias = "Consumption")]
        public double ConsumptionAdcCalibratedValue
        {
            get => _consumptionAdcCalibratedValue;
            set
            {
                _consumptionAdcCalibratedValue = value;
                RaisePropertyChanged("ConsumptionAdcCalibratedValue");
            }
        }

        private double _speed;

        [MeasuredParameter]
        public double Speed
        {
            get => _speed;
            set
            {
                _speed = value;
                RaisePropertyChanged("Speed");
            }
        }

        private double _flow;

        [MeasuredParameter]
        public double Flow
        {
            get => _flow;
            set
            {
                _flow = value;
                RaisePropertyChanged("Flow");
            }
        }

        private double _consumptionDacInputValue;

        [MeasuredParameter]
        public double ConsumptionDacInputValue
        {
            get => _consumptionDacInputValue;
            set
            {
                _consumptionDacInputValue = value;
                RaisePropertyChanged("ConsumptionDacInputValue");
            }
        }

        private double _consumptionRegulatorTargetValue;

        [ControlledParameter(Alias = "Consumption")]
        public double ConsumptionRegulatorTargetValue
        {
            // With RegulatorType 1 the getter reports NaN whatever value was last stored.
            get => RegulatorType == 1
                ? double.NaN
                : _consumptionRegulatorTargetValue;
            set
            {
                _consumptionRegulatorTargetValue = value;
                RaisePropertyChanged("ConsumptionRegulatorTargetValue");
            }
        }

        private double _flowDivision;

        [AssignedParameter]
        public virtual double FlowDivision
        {
            get => _flowDivision;
            set => SetProperty(ref _flowDivision, value);
        }

        /// <summary>
        /// Element 0 holds this channel's method-packet value and the later elements hold the
        /// programming steps. The list starts with a single 0.
        /// </summary>
        private List<double> _program = new List<double> { 0 };

        protected const string ProgramPropertyName = nameof(Program);
        [AssignedParameter(Alias = "Iso")]
        public virtual List<double> Program
        {
            get => _program;
            set => SetProperty(ref _program, value, ProgramPropertyName);
        }

        /// <summary>
        /// Builds the packet array from Program without its first element and leaves unused slots
        /// at 0. Example: Program {5, 3, 7} with a packet length of 9 gives {3, 7, 0, 0, 0, 0, 0,
        /// 0, 0}.
        /// </summary>
        private double[] GetProgramForPacket()
        {
            var program = new double[_programmingPacket.Programming.Length];
            // The bound is the smaller of the steps available and the array length, so extra steps
            // in Program are dropped.
            for (var i = 0; i < Math.Min(Program.Count - 1, program.Length); i++)
            {
                program[i] = Program[i + 1];
            }

            return program;
        }

        /// <summary>
        /// Rebuilds Program as the method-packet value followed by the packet's steps, then trims
        /// trailing zeros while keeping at least two elements.
        /// </summary>
        private void SetProgram(double[] program)
        {
            // Program is assigned here and again below, so listeners see two changes.
            var sourceProgram = Program = new List<double> { _methodPacket.Gases[_number - 1].Value }.Concat(program).ToList();
            var lastNonZero = 0;
            for (var i = 0; i < sourceProgram.Count; i++)
            {
                if (Math.Abs(sourceProgram[i]) > double.Epsilon)
                {
                    lastNonZero = i;
                }
            }

            // Example: method value 5 with steps {3, 0, 0} gives {5, 3, 0, 0}; the last non-zero
            // index is 1, so {5, 3} is kept. If every value is zero, {0, 0} is kept.
            Program = sourceProgram.Take(Math.Max(lastNonZero + 1, 2)).ToList();
        }

        /// <summary>
        /// Pads the given list with zeros or cuts elements from its end until it holds exactly 10.
        /// The list passed in is changed in place and also returned.
        /// </summary>
        private List<double> CorrectProgram(List<double> source)
        {
            while (source.Count < 10)
            {
                source.Add(0);
            }

            while (source.Count > 10)
            {
                source.RemoveAt(source.Count - 1);
            }

            return source;
        }

        protected const string GasTypePropertyName = nameof(GasType);
        protected const string GasModePropertyName = nameof(GasMode);
        private int _regulatorType;

        [AssignedParameter]
        public int RegulatorType
        {
            get => _regulatorType;
            set
            {
                // GasMode's getter depends on RegulatorType, so its notification is raised here as
                // well.
                SetProperty(ref _regulatorType, value);
                RaisePropertyChanged(GasModePropertyName);
            }
        }

        private int _gasType;
        [AssignedParameter]
        public int GasType
        {
            get => _gasType;
            set => SetProperty(ref _gasType, value, GasTypePropertyName);
        }

        private int _gasMode;
        [AssignedParameter]
        public int GasMode
        {
            // With RegulatorType 5 the getter reports 0 whatever mode was last stored.
            get => RegulatorType == 5
                    ? 0
                    : _gasMode;
            set
            {
                _gasMode = value;
                RaisePropertyChanged(GasModePropertyName);
            }
        }

        private double _impermeability;

        [AssignedParameter]
        public double Impermeability
        {
            get => _impermeability;
            set => SetProperty(ref _impermeability, value);
        }

        private double _savingsTime;

        [AssignedParameter]
        public double SavingsTime
        {
            get => _savingsTime;
            set => SetProperty(ref _savingsTime, value);
        }

        private double _savings;

        [AssignedParameter]
        public double Savings
        {
            get => _savings;
            set => SetProperty(ref _savings, value);
        }

        private bool _isEconomyOn;

        [AssignedParameter]
        public bool IsEconomyOn
        {
            get => _isEconomyOn;
            set => SetProperty(ref _isEconomyOn, value);
        }

        private bool _isImpermeabilityOn;

        [AssignedParameter]
        public bool IsImpermeabilityOn
        {
            get => _isImpermeabilityOn;
            set => SetProperty(ref _isImpermeabilityOn, value);
        }

        private bool _isCoefSearchOn;

        [AssignedParameter]
        public bool IsCoefSearchOn
        {
            get => _isCoefSearchOn;
            set => SetProperty(ref _isCoefSearchOn, value);
        }

        private bool _ignoreTroubles;

        [AssignedParameter]
        public bool IgnoreTroubles
        {
            get => _ignoreTroubles;
            set => SetProperty(ref _ignoreTroubles, value);
        }

        private double _pressure;

        [AssignedParameter(Alias="ColumnPressure")]
        public double Pressure
        {
            get => _pressure;
            set => SetProperty(ref _pressure, value);
        }

        private int _vacuum;

        [AssignedParameter]
        public int Vacuum
        {
            get => _vacuum;
            set => SetProperty(ref _vacuum, value);
        }

        private bool _isOutOfNorm;

        [WarningParameter(Alias = "Consumption")]
        public bool IsOutOfNorm
        {
            get => _isOutOfNorm;
            set => SetProperty(ref _isOutOfNorm, value);
        }

        private double _compensation;

        [AssignedParameter]
        public double Compensation
        {
            get => _compensation;
            set => SetProperty(ref _compensation, value);
        }

        private double _beforeBlowingValue;

        [AssignedParameter]
        public double BeforeBlowingValue
        {
            get => _beforeBlowingValue;
            set => SetProperty(ref _beforeBlowingValue, value);
        }

        private double _afterBlowingValue;

        [AssignedParameter]
        public double AfterBlowingValue
        {
            get => _afterBlowingValue;
            set => SetProperty(ref _afterBlowingValue, value);
        }

        private double _coolingValue;

        [AssignedParameter]
        public double CoolingValue
        {
            get => _coolingValue;
            set => SetProperty(ref _coolingValue, value);
        }

        private double _ignitionValue;

        [AssignedParameter]
        public double IgnitionValue
        {
            get => _ignitionValue;
            set => SetProperty(ref _ignitionValue, value);
        }

        public const string IsTransmitterPropertyName = nameof(IsTransmitter);

        private int _isTransmitter;
        [AssignedParameter(Alias = "IsTransmitter")]
        public int IsTransmitter
        {
            get => _isTransmitter;
            set => SetProperty(ref _isTransmitter, value, IsTransmitterPropertyName);
        }

        #endregion Public properties

        #region IConfigDevice

        /// <summary>
        /// Runs the ToMember direction for the regulator, cooling and ignition mappings, then
        /// clears the reset flag. Method, programming and after-blowing are left to TransferMode.
        /// </summary>
        void IConfigDevice.TransferConfig()
        {
            _mapper[RegulatorPacket].ToMember();
            _mapper[_coolingPacket].ToMember();
            _mapper[_ignitionPacket].ToMember();
            // Setting false only stores the value, so no offset is reset or sent here.
            ResetIrgdCalibration = false;
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Removes every handler that CreatePackets attached, including those on packets passed in
        /// from outside. Skipping this would keep the instance reachable through those packets'
        /// events.
        /// </summary>
        public void Dispose()
        {
            _measuredPacket.Updated -= MeasuredPacketUpdated;
            _methodPacket.Updated -= PacketUpdated;
            _programmingPacket.Updated -= PacketUpdated;
            RegulatorPacket.Updated -= PacketUpdated;
            _afterBlowingPacket.Updated -= PacketUpdated;
            _coolingPacket.Updated -= PacketUpdated;
            _statePacket.Updated -= StatePacketUpdated;
            _ignitionPacket.Updated -= PacketUpdated;
            _irgdCorrectionPacket.Updated -= IrgdPacketUpdated;
        }

        #endregion IDisposable

        /// <summary>
        /// Filled only by CreatePackets; Packets exposes it.
        /// </summary>
        private List<IPacket<byte>> _packets;

        #region IModeDevice<byte>

        /// <summary>
        /// Because this is an iterator, the three ToMember steps run only when the caller starts
        /// enumerating the result. Only the programming packet is yielded.
        /// </summary>
        public IEnumerable<IPacket<byte>> TransferMode()
        {
            _mapper[_methodPacket].ToMember();
            _mapper[_programmingPacket].ToMember();
            _mapper[_afterBlowingPacket].ToMember();
            yield return _programmingPacket;
        }

        #endregion IModeDevice<byte>
    }
}
