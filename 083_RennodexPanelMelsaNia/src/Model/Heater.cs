/*
 * Models one heater of the instrument. It keeps a working pattern packet, a heating status packet
 * and a temperature program packet for its heater type, and binds their fields to its own
 * notifying properties through a PropertyMapper. Incoming packet updates reach PacketUpdated,
 * which either merges a program step into the flat IsoTherm list or applies the packet's mappings
 * to this object. Outgoing packets come from TransferMode, Cooling and the IsHeatingOn setter,
 * which copy properties into the working pattern packet and then set its Command explicitly.
 * IsoTherm holds the program as repeating triples (target, hold time, rate to the next target).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.MelsaNia.Helpers;

namespace Rennodex.Panel.MelsaNia.Model
{
    class Heater : NotifyPropertyChanged, IDevicePart, IModeDevice, IConfigDevice
    {
        /// <summary>
        /// Written into the Heater field of every packet this object creates, and appended to the
        /// CoolingTemperature settings key.
        /// </summary>
        private readonly Heaters _heaterType;
        private readonly Instrument _instrument;
        private readonly InstrumentSettings _settings;

        private readonly HeatingStatusNotificationPacket _heatingStatusNotificationPacket;
        private readonly TemperatureProgramSetupPacket _temperatureProgramSetupPacket;
        private readonly WorkingPatternPacket _workingPatternPacket;

        /// <summary>
        /// Keeps, per packet, the pairs of this object's properties and packet fields; ToOwner is
        /// called after a packet updates and ToMember before a packet is sent.
        /// </summary>
        protected readonly PropertyMapper Mapper;

        public Heater(Heaters heaterType, Instrument instrument, InstrumentSettings settings)
        {
            _heaterType = heaterType;
            _instrument = instrument;
            _settings = settings;
            Mapper = new PropertyMapper();
            _workingPatternPacket = new WorkingPatternPacket
            { Heater = _heaterType };
            _workingPatternPacket.Updated += PacketUpdated;

            Mapper[_workingPatternPacket].AddMap(
                () => WPCommand,
                i => WPCommand = i,
                () => _workingPatternPacket.Command,
                i => _workingPatternPacket.Command = (byte)i
                );
            Mapper[_workingPatternPacket].AddMap(
                () => WPTemperature,
                i => WPTemperature = i,
                () => _workingPatternPacket.Temperature,
                i => _workingPatternPacket.Temperature = i
                );
            Mapper[_workingPatternPacket].AddMap(
                () => WPExtremeTemperature,
                d => WPExtremeTemperature = d,
                () => _workingPatternPacket.ExtremeTemperature,
                d => _workingPatternPacket.ExtremeTemperature = d);

            // A second map on the same Command byte. On receipt, any nonzero command sets
            // _isHeatingOn directly, bypassing the IsHeatingOn setter so no packet is sent back;
            // outward it offers 9 or 0. WPCommand also maps Command, so every send path assigns
            // Command itself after ToMember.
            Mapper[_workingPatternPacket].AddMap(
                () => IsHeatingOn ? 9 : 0,
                i =>
                    {
                        _isHeatingOn = i > 0;
                        RaisePropertyChanged(IsHeatingOnPropertyName);
                    },
                () => _workingPatternPacket.Command,
                i => _workingPatternPacket.Command = (byte)i);


            _heatingStatusNotificationPacket = new HeatingStatusNotificationPacket
            { Heater = _heaterType };
            _heatingStatusNotificationPacket.Updated += PacketUpdated;

            Mapper[_heatingStatusNotificationPacket].AddMap(
                () => TargetTemperature,
                d => TargetTemperature = d,
                () => _heatingStatusNotificationPacket.TargetTemperature,
                d => _heatingStatusNotificationPacket.TargetTemperature = d);
            Mapper[_heatingStatusNotificationPacket].AddMap(
                () => CurrentTemperature,
                d => CurrentTemperature = d,
                () => _heatingStatusNotificationPacket.CurrentTemperature,
                d => _heatingStatusNotificationPacket.CurrentTemperature = d);
            // A received status also recomputes _isHeatingOn through IsHeating, writing the field
            // rather than the property so nothing is sent. A status outside the handled cases
            // makes IsHeating throw here.
            Mapper[_heatingStatusNotificationPacket].AddMap(
                () => HeaterStatus,
                d =>
                    {
                        HeaterStatus = d;
                        _isHeatingOn = IsHeating(HeaterStatus);
                        RaisePropertyChanged(IsHeatingOnPropertyName);
                    },
                () => _heatingStatusNotificationPacket.Status,
                d => _heatingStatusNotificationPacket.Status = d);
            Mapper[_heatingStatusNotificationPacket].AddMap(
                () => HeaterCurrentStep,
                d => HeaterCurrentStep = d,
                () => _heatingStatusNotificationPacket.CurrentStep,
                d => _heatingStatusNotificationPacket.CurrentStep = (byte)d);
            Mapper[_heatingStatusNotificationPacket].AddMap(
                () => HeaterFanStatus,
                d => HeaterFanStatus = d,
                () => _heatingStatusNotificationPacket.FanStatus,
                d => _heatingStatusNotificationPacket.FanStatus = d);

            // Program packets get no maps: PacketUpdated routes them to UpdateTemperatureProgram
            // instead.
            _temperatureProgramSetupPacket = new TemperatureProgramSetupPacket
            {Heater = _heaterType};
            _temperatureProgramSetupPacket.Updated += PacketUpdated;
        }

        /// <summary>
        /// Stop and every fault status count as not heating; NotReady, Ready and Running count as
        /// heating. Any other value throws ArgumentOutOfRangeException, which also reaches IsReady
        /// and the status map.
        /// </summary>
        private bool IsHeating(HeaterStatus status)
        {
            switch (status)
            {
                case HeaterStatus.Stop:
                    return false;
                case HeaterStatus.NotReady:
                    return true;
                case HeaterStatus.Ready:
                    return true;
                case HeaterStatus.Running:
                    return true;
                case HeaterStatus.PlatinumResistanceShortOut:
                    return false;
                case HeaterStatus.PlatinumResistanceOpenCircuit:
                    return false;
                case HeaterStatus.OverLimitTemperature:
                    return false;
                case HeaterStatus.HeatingFailure:
                    return false;
                case HeaterStatus.TemperatureAnomalies:
                    return false;
                case HeaterStatus.DoorOpenOnHeating:
                    return false;
                case HeaterStatus.BackDoorAnomalies:
                    return false;
                case HeaterStatus.TemperatureDifferenceAnomalies:
                    return false;
                case HeaterStatus.ADCAnomalies:
                    return false;
                case HeaterStatus.AuxADCAnomalies:
                    return false;
                case HeaterStatus.HeatingPowerAnomalies:
                    return false;
                case HeaterStatus.FanAnomalies:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException("status", status, null);
            }
        }

        public Heaters HeaterType
        {
            get { return _heaterType; }
        }

        /// <summary>
        /// The type check must come first, because program packets have no mapper entries and are
        /// merged into IsoTherm instead. For any other packet the mappings are applied to this
        /// object, and IsTemperatureWrong is re-raised since it is computed, not stored.
        /// </summary>
        private void PacketUpdated(object sender, EventArgs e)
        {
            var tempProgrammPacket = sender as TemperatureProgramSetupPacket;
            if (tempProgrammPacket != null)
            {
                UpdateTemperatureProgram();
                return;
            }
            Mapper[sender].ToOwner();
            RaisePropertyChanged(IsTemperatureWrongPropertyName);
        }

        /// <summary>
        /// Merges one received program step into IsoTherm at index SerialNumber * 3. Step 0 starts
        /// a fresh list, so it must arrive before later steps. A later step copies the list, pads
        /// it with zeros to cover its triple, and writes its rate into the slot just before its
        /// target. Example: serial 1 gives position 3, the list grows to six entries, the rate goes
        /// to [2], the target to [3], the hold time to [4], and [5] keeps its old value or 0.
        /// </summary>
        private void UpdateTemperatureProgram()
        {
            var position = _temperatureProgramSetupPacket.SerialNumber * 3;
            var isoTherm = position == 0 ? new List<double>() : IsoTherm.ToList();
            while (isoTherm.Count < position + 3)
                isoTherm.Add(0);
            if (position != 0)
                isoTherm[position - 1] = _temperatureProgramSetupPacket.TemperatureRate;
            isoTherm[position] = _temperatureProgramSetupPacket.TargetTemperature;
            isoTherm[position + 1] = _temperatureProgramSetupPacket.HoldTime;
            // Assigning through the setter, rather than only editing the list, raises the change
            // notification and FullTimeChanged.
            IsoTherm = isoTherm.ToList();
        }

        /// <summary>
        /// Dispose walks this same sequence to unsubscribe.
        /// </summary>
        public virtual IEnumerable<IPacket> Packets
        {
            get
            {
                yield return _heatingStatusNotificationPacket;
                yield return _temperatureProgramSetupPacket;
                yield return _workingPatternPacket;
            }
        }

        /// <summary>
        /// Traced case by case, this is false only for NotReady: Ready, Running and Stop match
        /// directly, and every fault status is not heating.
        /// </summary>
        public bool IsReady
        {
            get { return HeaterStatus == HeaterStatus.Ready || HeaterStatus == HeaterStatus.Running|| HeaterStatus == HeaterStatus.Stop || !IsHeating(HeaterStatus); }
        }

        /// <summary>
        /// Builds the packets that load this heater's program: first the working pattern packet,
        /// then one TemperatureProgramSetupPacket per IsoTherm triple, numbered from 0 in the
        /// layout UpdateTemperatureProgram reads back.
        /// </summary>
        public IEnumerable<IPacket> TransferMode()
        {
            // tempList is the same list object as _isoTherm, so the loop also sees the overwrite
            // of the first entry for detectors below.
            var tempList = IsoTherm;                   
            Mapper[_workingPatternPacket].ToMember();
            _workingPatternPacket.Command = 9;
            if (_isoTherm.Count > 0)
            {
                // Detector heaters take their first program target from the working pattern
                // temperature; other heaters send their first program target as the working
                // pattern temperature.
                if (_heaterType == Heaters.AuxDetector || _heaterType == Heaters.FrontDetector ||
                    _heaterType == Heaters.BackDetector)
                    _isoTherm[0] = _workingPatternPacket.Temperature;
                else
                    _workingPatternPacket.Temperature = _isoTherm[0];
            }
            var packets = new List<IPacket> { _workingPatternPacket };

            TemperatureProgramSetupPacket packet = null;
            // A step's packet is created at its target (only for step 0) or at the preceding rate,
            // so the rate, target and hold of one step share one packet. A rate with no entry
            // after it is not sent. Example: [100, 5, 10, 200, 3] gives the working pattern
            // packet, serial 0 with target 100 and hold 5, and serial 1 with rate 10, target 200
            // and hold 3.
            for (int i = 0; i < tempList.Count; i++)
            {
                if (i % 3 == 0)
                {
                    // The serial is packets.Count - 1 because the working pattern packet occupies
                    // index 0 of the list.
                    packet = packet == null ? CreateTempPacket((byte)(packets.Count - 1), packets) : packet;
                    packet.TargetTemperature = tempList[i];
                }
                if (i % 3 == 1)
                    packet.HoldTime = tempList[i];

                if (i % 3 == 2)
                {
                    if (tempList.Count - 1 > i)
                    {
                        packet = CreateTempPacket((byte)(packets.Count - 1), packets);
                        packet.TemperatureRate = tempList[i];
                    }

                }
            }
            return packets;
        }

        /// <summary>
        /// Appends the new packet to the outgoing list and returns it, so the caller can fill in
        /// its fields.
        /// </summary>
        private TemperatureProgramSetupPacket CreateTempPacket(byte serial, List<IPacket> cpllection)
        {
            var pack = new TemperatureProgramSetupPacket { Heater = _heaterType, SerialNumber = serial };
            cpllection.Add(pack);
            return pack;
        }

        /// <summary>
        /// The heater has no configuration packets; this iterator yields an empty sequence, not
        /// null.
        /// </summary>
        public IEnumerable<IPacket> TransferConfig()
        {
            yield break;
        }
        
        public const string HeaterStatusPropertyName = "HeaterStatus";
        private HeaterStatus _heaterStatus;

        public const string IsTemperatureWrongPropertyName = "IsTemperatureWrong";

        public const string HeaterFanStatusPropertyName = "HeaterFanStatus";
        private FanStatus _heaterFanStatus;

        public const string HeaterCurrentStepPropertyName = "HeaterCurrentStep";
        private int _heaterCurrentStep;


        public const string WPCommandPropertyName = "WPCommand";
        private int _wpCommand;

        public const string WPTemperaturePropertyName = "WPTemperature";
        private double _wpTemperature;

        public const string WPExtremeTemperaturePropertyName = "WPExtremeTemperature";
        private double _wpExtremeTemperature;

        public const string HeatingEquilibrationTimePropertyName = "HeatingEquilibrationTime";
        private int _heatingEquilibrationTime;

        public const string IsoThermPropertyName = "IsoTherm";
        /// <summary>
        /// Starts empty, so TransferMode and GetFullTime can read Count before any program arrives.
        /// </summary>
        private List<double> _isoTherm = new List<double>();

        public const string IsHeatingOnPropertyName = "IsHeatingOn";
        private bool _isHeatingOn;

        public const string CoolingTemperaturePropertyName = "CoolingTemperature";

        public string TargetTemperaturePropertyName = "TargetTemperature";
        private double _targetTemperature;

        [ControlledParameter(Alias = "Temperature")]
        public double TargetTemperature
        {
            get { return _targetTemperature; }
            set
            {                
                SetProperty(ref _targetTemperature, value, TargetTemperaturePropertyName);
            }
        }

        public string CurrentTemperaturePropertyName = "CurrentTemperature";
        private double _currentTemperature;

        [MeasuredParameter(Alias = "Temperature")]
        public double CurrentTemperature
        {
            get { return _currentTemperature; }
            set
            {
                _currentTemperature = value;                
                RaisePropertyChanged(CurrentTemperaturePropertyName);
            }
        }

        [MeasuredParameter(Alias = "HeaterStatus")]
        public HeaterStatus HeaterStatus
        {
            get { return _heaterStatus; }
            set
            {
                // The extra names passed cover the two properties that depend on the status.
                SetProperty(ref _heaterStatus, value, HeaterStatusPropertyName, IsTemperatureWrongPropertyName, IsHeatingOnPropertyName);
            }
        }

        [WarningParameter(Alias = "Temperature")]
        public bool IsTemperatureWrong
        {
            // True for every status except Ready and Stop, so Running and NotReady also count
            // here.
            get
            {
              return  !(HeaterStatus == HeaterStatus.Ready || HeaterStatus == HeaterStatus.Stop);
            }            
        }

        [MeasuredParameter(Alias = "HeaterFanStatus")]
        public FanStatus HeaterFanStatus
        {
            get { return _heaterFanStatus; }
            set { SetProperty(ref _heaterFanStatus, value, HeaterFanStatusPropertyName); }
        }

        [MeasuredParameter(Alias = "HeaterCurrentStep")]
        public int HeaterCurrentStep
        {
            get { return _heaterCurrentStep; }
            set { SetProperty(ref _heaterCurrentStep, value, HeaterCurrentStepPropertyName); }
        }

        [MeasuredParameter(Alias = "WPCommand")]
        public int WPCommand
        {
            get { return _wpCommand; }
            set { SetProperty(ref _wpCommand, value, WPCommandPropertyName); }
        }

        [AssignedParameter(Alias = "WPTemperature")]
        public double WPTemperature
        {
            get { return _wpTemperature; }
            set { SetProperty(ref _wpTemperature, value, WPTemperaturePropertyName); }
        }

        [AssignedParameter(Alias = "ExtremeTemperature")]
        public double WPExtremeTemperature
        {
            get { return _wpExtremeTemperature; }
            set { SetProperty(ref _wpExtremeTemperature, value, WPExtremeTemperaturePropertyName); }
        }

        [AssignedParameter(Alias = "HeatingEquilibrationTime")]
        public int HeatingEquilibrationTime
        {
            get { return _heatingEquilibrationTime; }
            set { SetProperty(ref _heatingEquilibrationTime, value, HeatingEquilibrationTimePropertyName); }
        }

        [AssignedParameter(Alias = "IsoTherm")]
        public List<double> IsoTherm
        {
            get { return _isoTherm; }
            set
            {
                // FullTimeChanged fires only when SetProperty reports a change, and it carries the
                // recomputed GetFullTime value.
                if(SetProperty(ref _isoTherm, value, IsoThermPropertyName))
                RaiseFullTimeChanged();
            }
        }

        public event Action<double> FullTimeChanged;

        private void RaiseFullTimeChanged()
        {
            var handler = FullTimeChanged;
            if (handler != null) handler(GetFullTime());
        }

        [AssignedParameter(Alias = "IsHeatingOn")]
        public bool IsHeatingOn
        {
            get { return _isHeatingOn; }
            set
            {
                // A packet goes out only when the value actually changes, carrying the current
                // mapped working pattern state. The command is taken from the value set: a status
                // read meanwhile on the receiving thread may already have rewritten the field.
                if (!SetProperty(ref _isHeatingOn, value, IsHeatingOnPropertyName)) return;
                Mapper[_workingPatternPacket].ToMember();
                _workingPatternPacket.Command = (byte)(value ? 9 : 0);
                _instrument.SendPacket(_workingPatternPacket);
            }
        }

        [AssignedParameter(Alias = "CoolingTemperature")]
        public double CoolingTemperature
        {
            // Kept in InstrumentSettings, not in a packet, under the property name followed by the
            // heater type name (for the oven, CoolingTemperatureOven); 20 is returned when nothing
            // is stored.
            get { return _settings.GetValue(CoolingTemperaturePropertyName + HeaterType.ToString(), 20); }
            set
            {
                _settings.SetValue(CoolingTemperaturePropertyName + HeaterType.ToString(), value);
                RaisePropertyChanged(CoolingTemperaturePropertyName);
            }
        }

        /// <summary>
        /// Removes PacketUpdated from each packet that Packets yields, including any packets an
        /// override adds.
        /// </summary>
        public virtual void Dispose()
        {
            Packets.ProcessAll(p =>
            {
                p.Updated -= PacketUpdated;
            });
        }

        /// <summary>
        /// An iterator: the temperature and Command are written only when the caller enumerates the
        /// result. Unlike TransferMode, no mapped properties are copied in first.
        /// </summary>
        public IEnumerable<IPacket> Cooling()
        {
            _workingPatternPacket.Temperature = CoolingTemperature;
            _workingPatternPacket.Command = 9;
            yield return _workingPatternPacket;
        }

        /// <summary>
        /// Sums each hold time (index 1 of each triple), plus, for each rate that has a next
        /// target, the time to ramp between the neighbouring targets at that rate. Example: [100,
        /// 5, 10, 200, 3] gives 5 + 3 + |100 - 200| / 10 = 18.
        /// </summary>
        public double GetFullTime()
        {
            var tempList = IsoTherm;

            double timeSum = 0;

            for (int i = 0; i < tempList.Count; i++)
            {
                if (i % 3 == 1)
                    timeSum += tempList[i];
                if (i%3 == 2 && i + 1 < tempList.Count)
                {
                    var diff = Math.Abs(tempList[i - 2] - tempList[i + 1]);
                    var speed = tempList[i];
                    var timeStep = diff/speed;
                    timeSum += timeStep;
                }
            }
            // A NaN total, such as 0/0 from a zero rate between equal targets, yields 1. Otherwise
            // the total is rounded to one decimal, with halves rounded away from zero.
            return double.IsNaN(timeSum) ? 1 : Math.Round(timeSum, 1, MidpointRounding.AwayFromZero);
        }
    }
}
