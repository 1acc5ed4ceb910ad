/*
 * Models one detector as a set of notifying properties kept in step with seven packets through a
 * PropertyMapper. The constructor builds each packet for the detector code, subscribes
 * PacketUpdated to its Updated event and registers maps that pair a Detector property with a
 * packet field. An update then runs ToOwner on the sender's maps. TransferConfig runs ToMember on
 * the AD and parameter setup packets before handing them out, and Start and Stop reuse the action
 * packet with commands 33 and 34. The four on/off setters send a freshly built aux packet through
 * the instrument whenever their value changes, and Dispose detaches all seven handlers.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.MelsaNia.Helpers;
using System;
using System.Collections.Generic;

namespace Rennodex.Panel.MelsaNia.Model
{
    /// <summary>
    /// Each public property below is fed from packet maps, pushed into packets by TransferConfig,
    /// or both; the attributes mark which ones are assigned, measured or a warning.
    /// </summary>
    internal class Detector : NotifyPropertyChanged, INamedDevice, IConfigDevice, IModeDevice
    {
        private readonly DetectorType _detectorType;
        private readonly Instrument _instrument;
        /// <summary>
        /// Selects the heater and gas channel in the constructor and addresses every packet this
        /// detector builds, including the aux packets sent from the on/off setters.
        /// </summary>
        private readonly byte _detectorCode;

        private readonly DetectorParameterSetupPacket _detectorParameterSetupPacket;
        private readonly DetectorStatusPacket _detectorStatusPacket;
        private readonly DetectorFlameSetupPacket _flameSetupPacket;
        private readonly DetectorADParameterSetupPacket _adParameterSetupPacket;
        private readonly DetectorDataPacket _detectorDataPacket;
        private readonly DetectorAuxParameterSetupPacket _detectorAuxParameterSetupPacket;
        private readonly ActionNotificationPacket _actionNotificationPacket;

        /// <summary>
        /// Holds one map set per packet, looked up by the packet instance; PacketUpdated indexes it
        /// with the event sender, so the sender must be one of the packets registered in the
        /// constructor.
        /// </summary>
        private readonly PropertyMapper _mapper = new PropertyMapper();

        private Heater _heater;
        public string HeaterPropertyName = "Heater";

        /// <summary>
        /// Starts at F50, so the AD map yields 50 if ToMember runs before any update has changed
        /// it.
        /// </summary>
        private Frequencyes _frequency = Frequencyes.F50;
        public string FrequencyPropertyName = "Frequency";

        private double _s;
        public string SPropertyName = "S";

        private bool _isFlameOn;
        public string IsFlameOnPropertyName = "IsFlameOn";
        private bool _isHighVoltagesOn;
        public string IsHighVoltagesOnPropertyName = "IsHighVoltagesOn";
        public const string IsCurrentOnPropertyName = "IsCurrentOn";
        private bool _isCurrentOn;
        private bool _isOpticalFilterHeatingOn;
        public string IsOpticalFilterHeatingOnPropertyName = "IsOpticalFilterHeatingOn";
        private int _current;
        public string CurrentPropertyName = "Current";
        private int _polarity;
        public string PolarityPropertyName = "Polarity";
        private int _range;
        public string RangePropertyName = "Range";

        private int _autoIgnition;
        public string AutoIgnitionPropertyName = "AutoIgnition";
        private double _ignitionThreshold;
        public string IgnitionThresholdPropertyName = "IgnitionThreshold";

        private int _isFlameOnMeasured;
        public string IsFlameOnMeasuredPropertyName = "IsFlameOnMeasured";
        public const string IsFlameOnWrongPropertyName = "IsFlameOnWrong";
        private bool _isFlameOnWrong;
        private int _isHighVoltagesOfMeasured;
        public string IsHighVoltagesOfMeasuredPropertyName = "IsHighVoltagesOfMeasured";
        private int _isFlameOnSucceed;
        public string IsFlameOnSucceedPropertyName = "IsFlameOnSucceed";
        private int _isHighVoltagesSucceed;
        public string IsHighVoltagesSucceedPropertyName = "IsHighVoltagesSucceed";
        private int _isOpticalFilterHeatingOnMeasured;
        public string IsOpticalFilterHeatingOnMeasuredPropertyName = "IsOpticalFilterHeatingOnMeasured";
        private int _opticalFilterHeatingSucceed;
        public string OpticalFilterHeatingSucceedPropertyName = "OpticalFilterHeatingSucceed";
        public const string CurrentOnMeasuredPropertyName = "CurrentOnMeasured";
        private int _currentOnMeasured;
        private int _currentOnSucceed;
        public string CurrentOnSucceedPropertyName = "CurrentOnSucceed";

        private int _onOffControl;
        public string OnOffControlPropertyName = "OnOffControl";
        private int _action;
        public string ActionPropertyName = "Action";
        public const string MPropertyName = "M";
        private bool _m;

        public Detector(DetectorType detectorType, int number, Instrument instrument, byte detectorCode, InstrumentInformationPacket instrumentInformationPacket, InstrumentSettings settings)
        {
            Number = number;
            _detectorType = detectorType;
            _instrument = instrument;
            _detectorCode = detectorCode;

            // GetHeater picks the heater: 0x60 front, 0x61 back, 0x62 aux, anything else Aux1.
            Heater = new Heater(GetHeater(detectorCode), instrument, settings);
            // The plain and threshold gas channel bits stay zero; only the extended channel varies
            // with the detector code.
            int gbit = 0;
            int gthreshbit = 0;
            int gexbit;
            // Codes other than 0x60 and 0x61, 0x62 included, fall to the Aux channel, so for
            // example 0x63 gets gas Aux while GetHeater gives it Aux1.
            switch (detectorCode)
            {
                case 0x60:
                    gexbit = (int)GasChannelEx.Front;
                    break;
                case 0x61:
                    gexbit = (int)GasChannelEx.Back;
                    break;
                default:
                    gexbit = (int)GasChannelEx.Aux;
                    break;
            }

            Gas = new Gas((GasChannel)gbit, (GasChannel3)gthreshbit, (GasChannelEx)gexbit, instrumentInformationPacket);
            FlatParams = new FlatParams(this, instrument, null);

            _detectorStatusPacket = new DetectorStatusPacket(detectorCode, detectorType);
            _detectorStatusPacket.Updated += PacketUpdated;
            // Every AddMap takes, in order, the Detector getter, the Detector setter, the packet
            // getter and the packet setter; the byte casts wrap in the default unchecked context,
            // e.g. 256 becomes 0.
            _mapper[_detectorStatusPacket].AddMap(
                () => IsFlameOnMeasured,
                i => IsFlameOnMeasured = i,
                () => _detectorStatusPacket.IsFlameOn,
                i => _detectorStatusPacket.IsFlameOn = (byte)i);
            // Its Detector getter is a constant 0 and its packet setter does nothing, so this map
            // only carries the packet's IsFlameOn into IsFlameOnWrong, which becomes true when
            // that value is 0 and false for any other value, e.g. 1.
            _mapper[_detectorStatusPacket].AddMap(
                () => 0,
                i => IsFlameOnWrong = i == 0,
                () => _detectorStatusPacket.IsFlameOn,
                i => { });
            _mapper[_detectorStatusPacket].AddMap(
                () => IsHighVoltagesOfMeasured,
                i => IsHighVoltagesOfMeasured = i,
                () => _detectorStatusPacket.IsHighVoltagesOn,
                i => _detectorStatusPacket.IsHighVoltagesOn = (byte)i);
            _mapper[_detectorStatusPacket].AddMap(
                () => IsFlameOnSucceed,
                i => IsFlameOnSucceed = i,
                () => _detectorStatusPacket.FlameOnFlameOfSucceded,
                i => _detectorStatusPacket.FlameOnFlameOfSucceded = (byte)i);
            _mapper[_detectorStatusPacket].AddMap(
                () => IsHighVoltagesSucceed,
                i => IsHighVoltagesSucceed = i,
                () => _detectorStatusPacket.HighVoltagesTurnOnOffSucceded,
                i => _detectorStatusPacket.HighVoltagesTurnOnOffSucceded = (byte)i);
            _mapper[_detectorStatusPacket].AddMap(
                () => OpticalFilterHeatingSucceed,
                i => OpticalFilterHeatingSucceed = i,
                () => _detectorStatusPacket.TurnOnOffOpticalFilterHeatingSuccided,
                i => _detectorStatusPacket.TurnOnOffOpticalFilterHeatingSuccided = (byte)i);
            _mapper[_detectorStatusPacket].AddMap(
                () => IsOpticalFilterHeatingOnMeasured,
                i => IsOpticalFilterHeatingOnMeasured = i,
                () => _detectorStatusPacket.TurnOnOpticalFilterHeating,
                i => _detectorStatusPacket.TurnOnOpticalFilterHeating = (byte)i);

            // These four maps reread status fields already mapped above as raw integers and turn
            // them into booleans, any value above zero counting as on, e.g. 2 gives true. Because
            // those setters send an aux packet on change, an applied update that flips one of them
            // also sends a command through the instrument.
            _mapper[_detectorStatusPacket].AddMap(
                () => IsHighVoltagesOn ? 1 : 0,
                i => IsHighVoltagesOn = i > 0,
                () => _detectorStatusPacket.IsHighVoltagesOn,
                i => _detectorStatusPacket.IsHighVoltagesOn = (byte)i);
            _mapper[_detectorStatusPacket].AddMap(
                () => IsOpticalFilterHeatingOn ? 1 : 0,
                i => IsOpticalFilterHeatingOn = i > 0,
                () => _detectorStatusPacket.TurnOnOpticalFilterHeating,
                i => _detectorStatusPacket.TurnOnOpticalFilterHeating = (byte)i);
            _mapper[_detectorStatusPacket].AddMap(
                () => IsFlameOn ? 1 : 0,
                i => IsFlameOn = i > 0,
                () => _detectorStatusPacket.IsFlameOn,
                i => _detectorStatusPacket.IsFlameOn = (byte)i);
            _mapper[_detectorStatusPacket].AddMap(
                () => IsCurrentOn ? 1 : 0,
                i => IsCurrentOn = i > 0,
                () => _detectorStatusPacket.CurrentOn,
                i => _detectorStatusPacket.CurrentOn = (byte)i);

            _flameSetupPacket = new DetectorFlameSetupPacket(detectorCode);
            _flameSetupPacket.Updated += PacketUpdated;
            _mapper[_flameSetupPacket].AddMap(
                () => AutoIgnition,
                i => AutoIgnition = i,
                () => _flameSetupPacket.AutoIgnition,
                i => _flameSetupPacket.AutoIgnition = (byte)i);
            // IgnitionThreshold is a double but the packet setter casts to byte, dropping the
            // fraction, e.g. 12.7 is stored as 12.
            _mapper[_flameSetupPacket].AddMap(
                () => IgnitionThreshold,
                i => IgnitionThreshold = i,
                () => _flameSetupPacket.IgnitionThreshold,
                i => _flameSetupPacket.IgnitionThreshold = (byte)i);

            _adParameterSetupPacket = new DetectorADParameterSetupPacket(detectorCode);
            _adParameterSetupPacket.Updated += PacketUpdated;
            // Frequency crosses as a number: F50 goes out as 50, and an incoming 50 is matched
            // back by enum name; a number with no matching name yields the enum's zero value.
            _mapper[_adParameterSetupPacket].AddMap(
                () => Frequency.GetFrequency(),
                u => Frequency = FrequencyConverter.GetFrequency(u),
                () => _adParameterSetupPacket.Frequency,
                u => _adParameterSetupPacket.Frequency = u);

            _detectorParameterSetupPacket = new DetectorParameterSetupPacket(detectorCode);
            _detectorParameterSetupPacket.Updated += PacketUpdated;
            // IsFlameOn is also mapped from the status packet, so whichever of the two packets is
            // applied last sets the property.
            _mapper[_detectorParameterSetupPacket].AddMap(
                () => IsFlameOn ? 1 : 0,
                i => IsFlameOn = i > 0,
                () => _detectorParameterSetupPacket.IsFlameOn,
                i => _detectorParameterSetupPacket.IsFlameOn = (byte)i);
            // Current travels as a ushort; in the default unchecked context 70000 would wrap to
            // 4464.
            _mapper[_detectorParameterSetupPacket].AddMap(
                () => Current,
                i => Current = i,
                () => _detectorParameterSetupPacket.Current,
                i => _detectorParameterSetupPacket.Current = (ushort)i);
            _mapper[_detectorParameterSetupPacket].AddMap(
                () => Polarity,
                i => Polarity = i,
                () => _detectorParameterSetupPacket.W3,
                i => _detectorParameterSetupPacket.W3 = (ushort)i);
            _mapper[_detectorParameterSetupPacket].AddMap(
                () => Range,
                i => Range = i,
                () => _detectorParameterSetupPacket.W3,
                i => _detectorParameterSetupPacket.W3 = (ushort)i);

            _detectorAuxParameterSetupPacket = new DetectorAuxParameterSetupPacket(detectorCode);
            _detectorAuxParameterSetupPacket.Updated += PacketUpdated;
            // The int property holds the raw enum value of this aux packet's OnOffControl; the
            // on/off setters build and send separate aux packets, which this map does not see.
            _mapper[_detectorAuxParameterSetupPacket].AddMap(
                () => OnOffControl,
                i => OnOffControl = i,
                () => (int)_detectorAuxParameterSetupPacket.OnOffControl,
                i => _detectorAuxParameterSetupPacket.OnOffControl = (OnOffControl)i);

            _detectorDataPacket = new DetectorDataPacket(detectorType, 8);
            _detectorDataPacket.Updated += PacketUpdated;
            // S is a double on both sides, so no cast is involved.
            _mapper[_detectorDataPacket].AddMap(
                () => S,
                d => S = d,
                () => _detectorDataPacket.SamplingValue,
                d => _detectorDataPacket.SamplingValue = d);

            _actionNotificationPacket = new ActionNotificationPacket(detectorCode);
            _actionNotificationPacket.Updated += PacketUpdated;
            // Action is fed from the notification packet's command byte; Start and Stop write 33
            // or 34 into this same packet, and the Action setter turns 33 into M.
            _mapper[_actionNotificationPacket].AddMap<int>(
                () => Action,
                i => Action = i,
                () => _actionNotificationPacket.Command,
                i => _actionNotificationPacket.Command = (byte)i);
        }

        public Gas Gas { get; set; }

        /// <summary>
        /// Only the three listed codes have their own heater; every other code shares Aux1.
        /// </summary>
        private Heaters GetHeater(byte detectorCode) => detectorCode switch
        {
            0x60 => Heaters.FrontDetector,
            0x61 => Heaters.BackDetector,
            0x62 => Heaters.AuxDetector,
            _ => Heaters.Aux1
        };

        /// <summary>
        /// Applies the sender's maps towards the Detector properties; the sender must be one of the
        /// seven packets keyed in _mapper.
        /// </summary>
        private void PacketUpdated(object sender, EventArgs e) => _mapper[sender].ToOwner();

        /// <summary>
        /// Only detaches the seven Updated handlers, so afterwards packet updates no longer reach
        /// the properties; nothing else is released.
        /// </summary>
        public void Dispose()
        {
            _detectorParameterSetupPacket.Updated -= PacketUpdated;
            _detectorStatusPacket.Updated -= PacketUpdated;
            _flameSetupPacket.Updated -= PacketUpdated;
            _adParameterSetupPacket.Updated -= PacketUpdated;
            _detectorDataPacket.Updated -= PacketUpdated;
            _detectorAuxParameterSetupPacket.Updated -= PacketUpdated;
            _actionNotificationPacket.Updated -= PacketUpdated;
        }

        public Heater Heater
        {
            get => _heater;
            private set => SetProperty(ref _heater, value, HeaterPropertyName);
        }

        /// <summary>
        /// Lists all seven packets in a fixed order; unlike TransferConfig it runs no ToMember, so
        /// each packet carries whatever it last held.
        /// </summary>
        public IEnumerable<IPacket> Packets
        {
            get
            {
                yield return _detectorParameterSetupPacket;
                yield return _detectorStatusPacket;
                yield return _flameSetupPacket;
                yield return _adParameterSetupPacket;
                yield return _detectorDataPacket;
                yield return _detectorAuxParameterSetupPacket;
                yield return _actionNotificationPacket;
            }
        }

        public FlatParams FlatParams { get; private set; }

        /// <summary>
        /// Heater is yielded before Gas; the constructor sets both.
        /// </summary>
        public IEnumerable<IDevicePart> DeviceParts
        {
            get
            {
                yield return Heater;
                yield return Gas;
            }
        }

        /// <summary>
        /// Returns true with no check of packets or parts.
        /// </summary>
        public bool IsReady => true;

        /// <summary>
        /// Because this is an iterator, both ToMember calls run only at the first MoveNext, not
        /// when the method is called; a caller that never enumerates leaves both packets unchanged.
        /// The AD packet is filled and yielded before the parameter setup packet.
        /// </summary>
        public IEnumerable<IPacket> TransferConfig()
        {
            _mapper[_adParameterSetupPacket].ToMember();
            _mapper[_detectorParameterSetupPacket].ToMember();
            yield return _adParameterSetupPacket;
            yield return _detectorParameterSetupPacket;
        }

        /// <summary>
        /// Yields no packets, so a mode transfer sends nothing for this detector.
        /// </summary>
        public IEnumerable<IPacket> TransferMode()
        {
            yield break;
        }

        /// <summary>
        /// Id is the detector type's enum name, while Number is the value passed to the
        /// constructor.
        /// </summary>
        public string Id => _detectorType.ToString();

        public int Number { get; private set; }

        [MeasuredParameter]
        public double S
        {
            get => _s;
            // Assigns and notifies on every call without comparing with the old value, so repeated
            // equal samples still raise PropertyChanged.
            set
            {
                _s = value;
                RaisePropertyChanged(SPropertyName);
            }
        }

        [AssignedParameter]
        public Frequencyes Frequency
        {
            get => _frequency;
            set => SetProperty(ref _frequency, value, FrequencyPropertyName);
        }

        [AssignedParameter]
        public bool IsFlameOn
        {
            get => _isFlameOn;
            set
            {
                // Only a change sends: a new aux packet is built each time with IgnitionOn or
                // IgnitionOff. This also runs when a map sets the property, so an applied packet
                // that flips IsFlameOn triggers a send.
                if (SetProperty(ref _isFlameOn, value, IsFlameOnPropertyName))
                {
                    _instrument.SendPacket(new DetectorAuxParameterSetupPacket(_detectorCode) { OnOffControl = value ? Model.OnOffControl.IgnitionOn : Model.OnOffControl.IgnitionOff });
                }
            }
        }

        [AssignedParameter]
        public bool IsHighVoltagesOn
        {
            get => _isHighVoltagesOn;
            set
            {
                // Same pattern as IsFlameOn, sending HighVoltagesOn or HighVoltagesOff only when
                // the value actually changes.
                if (SetProperty(ref _isHighVoltagesOn, value, IsHighVoltagesOnPropertyName))
                {
                    _instrument.SendPacket(new DetectorAuxParameterSetupPacket(_detectorCode) { OnOffControl = value ? Model.OnOffControl.HighVoltagesOn : Model.OnOffControl.HighVoltagesOff });
                }
            }
        }

        [AssignedParameter]
        public bool IsCurrentOn
        {
            get => _isCurrentOn;
            set
            {
                // Sends CurrentOn or CurrentOff only on change; the status map can trigger this as
                // well.
                if (SetProperty(ref _isCurrentOn, value))
                {
                    _instrument.SendPacket(new DetectorAuxParameterSetupPacket(_detectorCode) { OnOffControl = value ? Model.OnOffControl.CurrentOn : Model.OnOffControl.CurrentOff });
                }
            }
        }

        [AssignedParameter]
        public bool IsOpticalFilterHeatingOn
        {
            get => _isOpticalFilterHeatingOn;
            set
            {
                // Sends OpticalFilterHeatingOn or OpticalFilterHeatingOff only on change,
                // including changes made by the status map.
                if (SetProperty(ref _isOpticalFilterHeatingOn, value, IsOpticalFilterHeatingOnPropertyName))
                {
                    _instrument.SendPacket(new DetectorAuxParameterSetupPacket(_detectorCode) { OnOffControl = value ? Model.OnOffControl.OpticalFilterHeatingOn : Model.OnOffControl.OpticalFilterHeatingOff });
                }
            }
        }

        [AssignedParameter]
        public int Current
        {
            get => _current;
            set => SetProperty(ref _current, value, CurrentPropertyName);
        }

        [AssignedParameter]
        public int Polarity
        {
            get => _polarity;
            set => SetProperty(ref _polarity, value, PolarityPropertyName);
        }

        [AssignedParameter]
        public int Range
        {
            get => _range;
            set => SetProperty(ref _range, value, RangePropertyName);
        }

        [AssignedParameter]
        public int AutoIgnition
        {
            get => _autoIgnition;
            set => SetProperty(ref _autoIgnition, value, AutoIgnitionPropertyName);
        }

        [AssignedParameter]
        public double IgnitionThreshold
        {
            get => _ignitionThreshold;
            set => SetProperty(ref _ignitionThreshold, value, IgnitionThresholdPropertyName);
        }

        [MeasuredParameter]
        public int IsFlameOnMeasured
        {
            get => _isFlameOnMeasured;
            set => SetProperty(ref _isFlameOnMeasured, value, IsFlameOnMeasuredPropertyName);
        }

        /// <summary>
        /// Marked as the warning side of IsFlameOnMeasured; its value comes only from the status
        /// map, true when the packet's flame field is 0.
        /// </summary>
        [WarningParameter(Alias = nameof(IsFlameOnMeasured))]
        public bool IsFlameOnWrong
        {
            get => _isFlameOnWrong;
            set => SetProperty(ref _isFlameOnWrong, value);
        }

        [MeasuredParameter]
        public int IsHighVoltagesOfMeasured
        {
            get => _isHighVoltagesOfMeasured;
            set => SetProperty(ref _isHighVoltagesOfMeasured, value, IsHighVoltagesOfMeasuredPropertyName);
        }

        [MeasuredParameter]
        public int IsFlameOnSucceed
        {
            get => _isFlameOnSucceed;
            set => SetProperty(ref _isFlameOnSucceed, value, IsFlameOnSucceedPropertyName);
        }

        [MeasuredParameter]
        public int IsHighVoltagesSucceed
        {
            get => _isHighVoltagesSucceed;
            set => SetProperty(ref _isHighVoltagesSucceed, value, IsHighVoltagesSucceedPropertyName);
        }

        [MeasuredParameter]
        public int IsOpticalFilterHeatingOnMeasured
        {
            get => _isOpticalFilterHeatingOnMeasured;
            set => SetProperty(ref _isOpticalFilterHeatingOnMeasured, value, IsOpticalFilterHeatingOnMeasuredPropertyName);
        }

        [MeasuredParameter]
        public int OpticalFilterHeatingSucceed
        {
            get => _opticalFilterHeatingSucceed;
            set => SetProperty(ref _opticalFilterHeatingSucceed, value, OpticalFilterHeatingSucceedPropertyName);
        }

        public int CurrentOnMeasured
        {
            get => _currentOnMeasured;
            set => SetProperty(ref _currentOnMeasured, value);
        }

        [MeasuredParameter]
        public int CurrentOnSucceed
        {
            get => _currentOnSucceed;
            set => SetProperty(ref _currentOnSucceed, value, CurrentOnSucceedPropertyName);
        }

        [MeasuredParameter]
        public int OnOffControl
        {
            get => _onOffControl;
            set => SetProperty(ref _onOffControl, value, OnOffControlPropertyName);
        }

        [MeasuredParameter]
        public int Action
        {
            get => _action;
            set
            {
                // M is recomputed on every assignment, even when Action is unchanged: 33 gives
                // true, any other value, e.g. 34 from Stop, gives false.
                SetProperty(ref _action, value, ActionPropertyName);
                M = value == 33;
            }
        }

        [MeasuredParameter]
        public bool M
        {
            get => _m;
            set => SetProperty(ref _m, value);
        }

        public IEnumerable<IPacket> Start()
        {
            // The command is written only when enumeration begins, and the same packet instance is
            // reused, so enumerating Start then Stop leaves it at 34.
            _actionNotificationPacket.Command = 33;
            yield return _actionNotificationPacket;
        }

        public IEnumerable<IPacket> Stop()
        {
            // Overwrites the command written by Start in the shared packet; a caller still holding
            // Start's packet now sees 34.
            _actionNotificationPacket.Command = 34;
            yield return _actionNotificationPacket;
        }
    }
}
