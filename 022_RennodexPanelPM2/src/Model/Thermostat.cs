/*
 * Models one temperature zone of the instrument (oven, inlet 1 or 2, detector 1 or 2) as bindable
 * properties fed by byte-addressed packets. The constructor derives the zone type and address from
 * the temperature kind, then calls CreatePackets. CreatePackets subscribes to the packets and
 * registers mapper entries that read and write this zone's slot in each array-indexed packet.
 * Packet Updated events push values into the properties through the mapper, while TransferConfig
 * and TransferMode run the mappings for the configuration and mode packets. The first
 * measured-packet update sets IsInitialized, which builds FlatParams filtered by ParamFilter, and
 * Dispose removes the handlers CreatePackets added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.PM2.Helpers;

namespace Rennodex.Panel.PM2.Model
{
    internal class Thermostat : NotifyPropertyChanged, INamedDevice<byte>, IModeDevice<byte>, IConfigDevice
    {
        private readonly byte _address;
        private readonly AfterBlowingPacket _afterBlowingPacket;
        private readonly BlockingPacket _blockingPacket;
        private readonly CoolingPacket _coolingPacket;
        private readonly IInstrument _instrument;
        /// <summary>
        /// Mapper entries are keyed by packet instance, so PacketUpdated can find the right entry
        /// from the event sender alone.
        /// </summary>
        private readonly PropertyMapper _mapper = new PropertyMapper();
        private readonly MethodPacket _methodPacket;
        private readonly PowerLimitingPacket _powerLimitingPacket;
        /// <summary>
        /// Holds only the measured and programming packets created in CreatePackets; the other
        /// packets come in through the constructor, and this thermostat uses only its own index in
        /// them.
        /// </summary>
        private readonly List<IPacket<byte>> _packets = new List<IPacket<byte>>();
        private readonly HeatersPacket _heatersPacket;

        private readonly Pm2DeviceType _instrumentType;
        private readonly StatePacket _statePacket;
        private readonly Temperatures _tempType;
        private readonly Thermostats _thermostatType;
        private double _adcValue;
        private double _assignedTemperature;
        private double _blowingTemp;
        private double _controlledTemperature;
        private double _coolingTemp;
        private double _dacValue;
        private double _endTargetTemperature;
        private int _inputPower;
        private bool _isInitialized;
        private bool _isOutOfNorm;
        private double _maxTemp;
        private MeasuredPacket<SensorSample> _measuredPacket;
        private double _measuredTemperature;
        private int _outPower;
        private int _powerLimit;
        /// <summary>
        /// Starts with one element so that Program[0], which is tied to the method packet
        /// temperature, can be read and written before any program arrives.
        /// </summary>
        private List<double> _program = new List<double> { 0 };
        private TemperatureProgrammingPacket _programmingPacket;

        public const string IsStreamPropertyName = "IsStream";
        private int _isStream;

        /// <summary>
        /// Id and Number pair a zone family with its index, e.g. InletThermostat2 gives Id "TI" and
        /// Number 2; a temperature kind that maps to no known zone throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public Thermostat(Temperatures tempType, IInstrument instrument, MethodPacket methodPacket,
            StatePacket statePacket, AfterBlowingPacket afterBlowingPacket, BlockingPacket blockingPacket,
            CoolingPacket coolingPacket, PowerLimitingPacket powerLimitingPacket, HeatersPacket heatersPacket, 
            Pm2DeviceType instrumentType)
        {
            _tempType = tempType;
            _instrument = instrument;
            _methodPacket = methodPacket;
            _statePacket = statePacket;
            _afterBlowingPacket = afterBlowingPacket;
            _blockingPacket = blockingPacket;
            _coolingPacket = coolingPacket;
            _powerLimitingPacket = powerLimitingPacket;
            _heatersPacket = heatersPacket;
            _instrumentType = instrumentType;
            _thermostatType = AddressHelper.GetThermostat(tempType);
            _address = AddressHelper.GetAddress(tempType);
            switch (_thermostatType)
            {
                case Thermostats.Oven:
                    Id = "O";
                    Number = 1;
                    break;
                case Thermostats.InletThermostat1:
                    Id = "TI";
                    Number = 1;
                    break;
                case Thermostats.DetectorThermostat1:
                    Id = "TD";
                    Number = 1;
                    break;
                case Thermostats.InletThermostat2:
                    Id = "TI";
                    Number = 2;
                    break;
                case Thermostats.DetectorThermostat2:
                    Id = "TD";
                    Number = 2;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Runs last because the measured packet Id and every mapping index depend on _address
            // and _thermostatType set above.
            CreatePackets();
        }

        public Temperatures ThermType => _tempType;

        /// <summary>
        /// This and the other measurement setters always raise PropertyChanged, even when a sample
        /// repeats the previous value, unlike the SetProperty-based properties.
        /// </summary>
        [MeasuredParameter(Alias = "Temperature")]
        public double MeasuredTemperature
        {
            get => _measuredTemperature;
            set
            {
                _measuredTemperature = value;
                RaisePropertyChanged(nameof(MeasuredTemperature));
            }
        }

        [MeasuredParameter]
        public double ControlledTemperature
        {
            get => _controlledTemperature;
            set
            {
                _controlledTemperature = value;
                RaisePropertyChanged(nameof(ControlledTemperature));
            }
        }

        [WarningParameter(Alias = "Temperature")]
        public bool IsOutOfNorm
        {
            get => _isOutOfNorm;
            set => SetProperty(ref _isOutOfNorm, value);
        }

        [AssignedParameter(Alias = "IsoTherm")]
        public List<double> Program
        {
            get => _program;
            set => SetProperty(ref _program, value);
        }

        [AssignedParameter(Alias = "IsoTherm")]
        public double AssignedTemperature
        {
            get => _assignedTemperature;
            set => SetProperty(ref _assignedTemperature, value);
        }

        [AssignedParameter]
        public double BlowingTemp
        {
            get => _blowingTemp;
            set => SetProperty(ref _blowingTemp, value);
        }

        [MeasuredParameter]
        public double AdcValue
        {
            get => _adcValue;
            set
            {
                _adcValue = value;
                RaisePropertyChanged(nameof(AdcValue));
            }
        }

        [MeasuredParameter]
        public double DacValue
        {
            get => _dacValue;
            set
            {
                _dacValue = value;
                RaisePropertyChanged(nameof(DacValue));
            }
        }

        [ControlledParameter(Alias = "Temperature")]
        public double EndTargetTemperature
        {
            get => _endTargetTemperature;
            set => SetProperty(ref _endTargetTemperature, value);
        }

        [AssignedParameter]
        public double MaxTemp
        {
            get => _maxTemp;
            set => SetProperty(ref _maxTemp, value);
        }

        [AssignedParameter]
        public double CoolingTemp
        {
            get => _coolingTemp;
            set => SetProperty(ref _coolingTemp, value);
        }

        [AssignedParameter]
        public int InputPower
        {
            get => _inputPower;
            set
            {
                SetProperty(ref _inputPower, value);
                // OutPower is derived as an integer percentage of InputPower. For example,
                // InputPower 500 with PowerLimit 40 gives 500 * 40 / 100 = 200. This writes the
                // field instead of the OutPower setter, so PowerLimit is kept as it is.
                _outPower = value * PowerLimit / 100;
                RaisePropertyChanged(nameof(OutPower));
            }
        }

        [AssignedParameter]
        public int PowerLimit
        {
            get => _powerLimit;
            set
            {
                // Out-of-range limits are clamped rather than rejected, so 150 becomes 100 and -5
                // becomes 0; OutPower is then recomputed, e.g. InputPower 333 with limit 50 gives
                // 16650 / 100 = 166.
                if (value < 0)
                {
                    value = 0;
                }

                if (value > 100)
                {
                    value = 100;
                }

                SetProperty(ref _powerLimit, value);
                _outPower = value * InputPower / 100;
                RaisePropertyChanged(nameof(OutPower));
            }
        }

        [MeasuredParameter]
        public int IsStream
        {
            get => _isStream;
            // Change notification uses the public IsStreamPropertyName constant, which holds the
            // same text as the property name.
            set => SetProperty(ref _isStream, value, IsStreamPropertyName);
        }

        [AssignedParameter]
        public int OutPower
        {
            get => _outPower;
            set
            {
                SetProperty(ref _outPower, value);
                // The reverse derivation uses integer division and treats zero InputPower as a
                // zero limit to avoid dividing by zero; OutPower 166 with InputPower 333 gives
                // 16600 / 333 = 49, and because the field is written directly, the 0 to 100 clamp
                // is not applied, so OutPower 600 with InputPower 500 gives 120.
                _powerLimit = InputPower == 0 ? 0 : value * 100 / InputPower;
                RaisePropertyChanged(nameof(PowerLimit));
            }
        }

        [MeasuredParameter]
        public bool IsInitialized
        {
            get => _isInitialized;
            set
            {
                // FlatParams is built only on the first false-to-true change and before
                // SetProperty notifies, so IsInitialized listeners already find it; later true
                // assignments from each measured update reuse it.
                if (value && !_isInitialized)
                {
                    FlatParams = new FlatParams<byte>(this, _instrument, ParamFilter);
                    AdjustDeviceNumber();
                }

                SetProperty(ref _isInitialized, value);
            }
        }

        /// <summary>
        /// Does nothing until IsInitialized has created FlatParams, and only for ModGasochrom
        /// instruments; each HeaterType parameter gets DeviceNumberEx 2 when the heater type is 0
        /// and null otherwise.
        /// </summary>
        private void AdjustDeviceNumber()
        {
            if (FlatParams != null && _instrumentType == Pm2DeviceType.ModGasochrom)
            {
                FlatParams.Where(p => p.Id.ParamId == nameof(HeaterType)).ProcessAll(p =>
                {
                    p.DeviceNumberEx = _heaterType == 0 ? 2 : null;
                });
            }
        }

        public Thermostats ThermostatType => _thermostatType;

        /// <summary>
        /// Runs the ToMember direction of the configuration maps: blocking (MaxTemp), power
        /// limiting (InputPower and PowerLimit) and cooling (CoolingTemp).
        /// </summary>
        void IConfigDevice.TransferConfig()
        {
            _mapper[_blockingPacket].ToMember();
            _mapper[_powerLimitingPacket].ToMember();
            _mapper[_coolingPacket].ToMember();
        }

        /// <summary>
        /// Runs the ToMember maps of the method, programming and after-blowing packets but returns
        /// only the programming packet, the one this thermostat creates itself.
        /// </summary>
        IEnumerable<IPacket<byte>> IModeDevice<byte>.TransferMode()
        {
            _mapper[_methodPacket].ToMember();
            _mapper[_programmingPacket].ToMember();
            _mapper[_afterBlowingPacket].ToMember();
            return new[] { _programmingPacket };
        }

        public IEnumerable<IPacket<byte>> Packets => _packets;

        public FlatParams<byte> FlatParams { get; private set; }

        public string Id { get; private set; }

        public int Number { get; private set; }

        /// <summary>
        /// Removes each handler CreatePackets adds; it relies on CreatePackets having run, since
        /// _measuredPacket and _programmingPacket are created there.
        /// </summary>
        public void Dispose()
        {
            _measuredPacket.Updated -= MeasuredPacketUpdated;
            _programmingPacket.Updated -= PacketUpdated;
            _methodPacket.Updated -= PacketUpdated;
            _statePacket.Updated -= StatePacketUpdated;
            _afterBlowingPacket.Updated -= PacketUpdated;
            _powerLimitingPacket.Updated -= PacketUpdated;
            _blockingPacket.Updated -= PacketUpdated;
            _coolingPacket.Updated -= PacketUpdated;
            _heatersPacket.Updated -= PacketUpdated;
        }

        /// <summary>
        /// AssignedTemperature is always hidden, BlowingTemp only shows for the oven and HeaterType
        /// only for ModGasochrom instruments, matching the maps CreatePackets registers.
        /// </summary>
        private bool ParamFilter(PropertyInfo info)
        {
            if (info.Name == nameof(BlowingTemp) && _thermostatType != Thermostats.Oven)
            {
                return false;
            }

            if (info.Name == nameof(AssignedTemperature))
            {
                return false;
            }

            if (info.Name == nameof(HeaterType) && _instrumentType != Pm2DeviceType.ModGasochrom)
            {
                return false;
            }

            return true;
        }

        private void CreatePackets()
        {
            // The measured packet carries this zone's byte address as its Id; it and the
            // programming packet are created here and subscribed straight away.
            _packets.Add(_measuredPacket = new MeasuredPacket<SensorSample>(5) { Id = _address });
            _measuredPacket.Updated += MeasuredPacketUpdated;
            _packets.Add(_programmingPacket = new TemperatureProgrammingPacket { Heater = _thermostatType });
            _programmingPacket.Updated += PacketUpdated;
            // Program maps as a whole array: SetProgram rebuilds Program from the packet, and
            // GetProgramForPacket fills the packet from Program without its first element.
            _mapper[_programmingPacket].AddMap<double[]>(SetProgram,
                GetProgramForPacket,
                d => { _programmingPacket.Program = d; }, () => _programmingPacket.Program);
            _methodPacket.Updated += PacketUpdated;
            // Program[0] is tied to this zone's method packet temperature, so two maps share one
            // list; PropertyChanged is raised by hand because changing an element does not go
            // through the Program setter.
            _mapper[_methodPacket].AddMap<double>(d =>
                {
                    Program[0] = d;
                    RaisePropertyChanged(nameof(Program));
                },
                () => Program[0],
                d => { _methodPacket.Thermostats[(int)_thermostatType].Temperature = d; },
                () => _methodPacket.Thermostats[(int)_thermostatType].Temperature);
            _statePacket.Updated += StatePacketUpdated;
            _afterBlowingPacket.Updated += PacketUpdated;
            _blockingPacket.Updated += PacketUpdated;
            _mapper[_blockingPacket].AddMap<double>(d => { MaxTemp = d; },
                () => MaxTemp,
                d => { _blockingPacket.TemperatureBlockings[(int)_thermostatType] = d; },
                () => _blockingPacket.TemperatureBlockings[(int)_thermostatType]);
            // Only the oven has an after-blowing temperature map, which is why ParamFilter hides
            // BlowingTemp for the other zones.
            if (_thermostatType == Thermostats.Oven)
            {
                _mapper[_afterBlowingPacket].AddMap<double>(d => { BlowingTemp = d; },
                    () => BlowingTemp,
                    d => { _afterBlowingPacket.OvenTemperature = d; },
                    () => _afterBlowingPacket.OvenTemperature);
            }

            _coolingPacket.Updated += PacketUpdated;
            // Packet values set CoolingTemp directly, while property values go back to the packet
            // through ThermostTCoolingSetter and its 0.1 threshold.
            _mapper[_coolingPacket].AddMap<double>(d => { CoolingTemp = d; },
                () => CoolingTemp,
                ThermostTCoolingSetter,
                () => _coolingPacket.ThermostatsValues[(int)_thermostatType]);
            _powerLimitingPacket.Updated += PacketUpdated;
            // For the oven, InputPower is ten times the packet's nominal power: packet 50 becomes
            // InputPower 500, and InputPower 505 goes back as 50 through integer division.
            _mapper[_powerLimitingPacket].AddMap<int>(d => { InputPower = _thermostatType == Thermostats.Oven ? d * 10 : d; },
                () => _thermostatType == Thermostats.Oven ? InputPower / 10 : InputPower,
                d => { _powerLimitingPacket.Powers[(int)_thermostatType].NominalPower = d; },
                () => _powerLimitingPacket.Powers[(int)_thermostatType].NominalPower);
            // Packet limits pass through the PowerLimit setter, so values outside 0 to 100 are
            // clamped and OutPower is recomputed.
            _mapper[_powerLimitingPacket].AddMap<int>(d => { PowerLimit = d; },
                () => PowerLimit,
                d => { _powerLimitingPacket.Powers[(int)_thermostatType].Limiting = d; },
                () => _powerLimitingPacket.Powers[(int)_thermostatType].Limiting);
            
            // The heater-type subscription and map exist only for ModGasochrom instruments; other
            // instruments never read or write the heaters packet.
            if (_instrumentType == Pm2DeviceType.ModGasochrom)
            {
                _heatersPacket.Updated += PacketUpdated;
                _mapper[_heatersPacket].AddMap<int>(d => { HeaterType = Heater.HeaterTypeToByte((Model.HeaterType)d); },
                    () => HeaterType,
                    d => { _heatersPacket.Heaters[(int)_thermostatType].Type = (byte)d; },
                    () => _heatersPacket.Heaters[(int)_thermostatType].Type);
            }
        }

        private int _heaterType;
        public const string HeaterTypePropertyName = nameof(HeaterType);


        /// <summary>
        /// The setter always calls AdjustDeviceNumber, so switching the heater type to or from 0
        /// updates DeviceNumberEx on the parameters already built.
        /// </summary>
        [AssignedParameter(Alias = "HeaterType")]
        public int HeaterType
        {
            get => _heaterType;
            set
            {
                _heaterType = value;
                AdjustDeviceNumber();
                RaisePropertyChanged(HeaterTypePropertyName);
            }
        }

        /// <summary>
        /// The result has the packet's current program length and is filled from Program[1] onward,
        /// zero-padded or truncated; Program {150, 10, 200} with packet length 4 gives Math.Min(2,
        /// 4) = 2 copies, so {10, 200, 0, 0}.
        /// </summary>
        private double[] GetProgramForPacket()
        {
            var res = new double[_programmingPacket.Program.Length];
            for (var i = 0; i < Math.Min(Program.Count - 1, res.Length); i++)
            {
                res[i] = Program[i + 1];
            }

            return res;
        }

        /// <summary>
        /// Prepends the method packet temperature, then drops trailing zeros but keeps at least two
        /// entries. With method temperature 50 and packet {10, 200, 0, 0}, the last nonzero index
        /// is 2, so Program becomes {50, 10, 200}; all zeros give {0, 0}.
        /// </summary>
        private void SetProgram(double[] program)
        {
            var progr = Enumerable.Concat(new[] { _methodPacket.Thermostats[(int)_thermostatType].Temperature }, program).ToList();
            var len = 0;
            for (var i = 0; i < progr.Count; i++)
            {
                if (Math.Abs(progr[i]) > double.Epsilon)
                {
                    len = i;
                }
            }

            Program = progr.Take(Math.Max(len + 1, 2)).ToList();
        }

        private void ThermostTCoolingSetter(double coolingTemperature)
        {
            // Requested values within 0.1 of the stored one are ignored, so IsChangedManually is
            // set only by a change of at least 0.1.
            if (Math.Abs(_coolingPacket.ThermostatsValues[(int)_thermostatType] - coolingTemperature) < 0.1)
            {
                return;
            }

            _coolingPacket.ThermostatsValues[(int)_thermostatType] = coolingTemperature;
            _coolingPacket.IsChangedManually = true;
        }

        private bool IsDetectorThermostat()
        {
            return _thermostatType == Thermostats.DetectorThermostat1 ||
                   _thermostatType == Thermostats.DetectorThermostat2;
        }

        /// <summary>
        /// Reads only this zone's out-of-norm flag from the tolerance flags shared by all zones.
        /// </summary>
        private void StatePacketUpdated(object sender, EventArgs e)
        {
            switch (_thermostatType)
            {
                case Thermostats.Oven:
                    IsOutOfNorm = _statePacket.TemperatureTolerance.HasFlag(TemperatureTolerance.ToOutOfNorm);
                    break;
                case Thermostats.InletThermostat1:
                    IsOutOfNorm = _statePacket.TemperatureTolerance.HasFlag(TemperatureTolerance.Ti1OutOfNorm);
                    break;
                case Thermostats.DetectorThermostat1:
                    IsOutOfNorm = _statePacket.TemperatureTolerance.HasFlag(TemperatureTolerance.Td1OutOfNorm);
                    break;
                case Thermostats.InletThermostat2:
                    IsOutOfNorm = _statePacket.TemperatureTolerance.HasFlag(TemperatureTolerance.Ti2OutOfNorm);
                    break;
                case Thermostats.DetectorThermostat2:
                    IsOutOfNorm = _statePacket.TemperatureTolerance.HasFlag(TemperatureTolerance.Td2OutOfNorm);
                    break;
            }
        }

        private void PacketUpdated(object sender, EventArgs e)
        {
            // One handler serves every mapped packet: the sender that raised Updated selects its
            // mapper entry, and ToOwner runs that packet's maps.
            _mapper[sender].ToOwner();
        }

        private void MeasuredPacketUpdated(object sender, EventArgs e)
        {
            // Set before the samples are applied, so FlatParams exists when the first measured
            // values are raised.
            IsInitialized = true;
            foreach (var x in _measuredPacket.Samples)
            {
                // Each sample's Ttt code selects the property, and unknown codes are ignored;
                // codes 2 and 4 are multiplied by 1000, so a sample of 0.5 becomes 500.
                switch (x.Ttt)
                {
                    case 0: AdcValue = x.Value; break;
                    case 1: MeasuredTemperature = x.Value; break;
                    case 2: DacValue = x.Value * 1000; break;
                    case 3: ControlledTemperature = x.Value; break;
                    case 4:
                        EndTargetTemperature = x.Value * 1000;
                        if(Math.Abs(EndTargetTemperature - 19660.8) < double.Epsilon)
                        {
                            EventsLogger.Info(this, "!!!!!!!!!!!!!!!!!!!!!!! Ебать");
                        }

                        break;
                }
            }
        }
    }
}
