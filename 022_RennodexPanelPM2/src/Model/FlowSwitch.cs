/*
 * Models a flow-switch device that exchanges two byte packets with the instrument: a method packet
 * carrying the assigned settings and a state packet carrying measured values. The constructor
 * subscribes to both packets' Updated events and registers, per packet, two-way mappings in a
 * shared PropertyMapper. When a packet updates, PacketUpdated copies its values into the matching
 * properties, which raise change notifications. Before sending, TransferMode copies the assigned
 * properties back into the method packet. Dispose detaches the packet handlers.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2.Model
{
    internal class FlowSwitch : NotifyPropertyChanged, INamedDevice<byte>, IModeDevice<byte>, IDisposable
    {
        /// <summary>
        /// Exposed only through the explicit INamedDevice.Id implementation further down.
        /// </summary>
        private const string Id = "FlowSwitch";
        private readonly FlowSwitchMethodPacket _methodPacket;
        private readonly FlowSwitchStatePacket  _statePacket;
        private double _thermostatTemperature;
        private int    _valveNumber;
        private int    _valveDelay;
        private int    _valveTime;
        private double _temperature;
        private byte   _consist;
        private bool   _temperatureSensorPresent;

        /// <summary>
        /// Holds one map set per packet, looked up by the packet object; PacketUpdated uses the
        /// event sender as the key and TransferMode uses the method packet.
        /// </summary>
        private readonly PropertyMapper _mapper = new PropertyMapper();

        public FlowSwitch(IInstrument instrument, int number)
        {
            Number = number;
            _methodPacket = new FlowSwitchMethodPacket();
            _statePacket = new FlowSwitchStatePacket();

            //подписываемся на изменение состояния пакета, чтобы знать, когда нужно будет обновить поля
            _methodPacket.Updated += PacketUpdated;
            _statePacket.Updated += PacketUpdated;
            //задаем встречное отображение от пакета на модуль и наоборот
            var methodMap = _mapper[_methodPacket];
            // Each AddMap takes four delegates: property setter, property getter, packet setter,
            // packet getter; the differing lambda parameter names (d, i) just reflect the value
            // types.
            methodMap.AddMap(d => ThermostatTemperature = d, () => ThermostatTemperature, d => _methodPacket.Temperature        = d, () => _methodPacket.Temperature);
            methodMap.AddMap(d => ValveNumber            = d, () => ValveNumber,            i => _methodPacket.ValveNumber         = i, () => _methodPacket.ValveNumber);
            methodMap.AddMap(d => ValveDelay             = d, () => ValveDelay,             i => _methodPacket.ValveSwitchingDelay = i, () => _methodPacket.ValveSwitchingDelay);
            methodMap.AddMap(d => ValveTime              = d, () => ValveTime,              d => _methodPacket.ValveSwitchingTime  = d, () => _methodPacket.ValveSwitchingTime);
            // The state map covers only the MeasuredParameter properties, so readings flow in from
            // this packet without touching the method settings.
            var stateMap = _mapper[_statePacket];
            stateMap.AddMap(d => Temperature = d, () => Temperature, d => _statePacket.Temperature         = d, () => _statePacket.Temperature);
            stateMap.AddMap(d => Consist     = d, () => Consist,     b => _statePacket.Consist             = b, () => _statePacket.Consist);
            stateMap.AddMap(d => TemperatureSensorPresent = d, () => TemperatureSensorPresent, b => _statePacket.TemperatureSensorPresent = b, () => _statePacket.TemperatureSensorPresent);

            // Built last, after both maps and packet subscriptions are in place.
            FlatParams = new FlatParams<byte>(this, instrument, null); //все параметры класса в плоском списке
        }

        [AssignedParameter]
        public double ThermostatTemperature
        {
            get => _thermostatTemperature;
            set => SetProperty(ref _thermostatTemperature, value, nameof(ThermostatTemperature));
        }

        [AssignedParameter]
        public int ValveNumber
        {
            get => _valveNumber;
            set => SetProperty(ref _valveNumber, value, nameof(ValveNumber));
        }

        [AssignedParameter]
        public int ValveDelay
        {
            get => _valveDelay;
            set => SetProperty(ref _valveDelay, value, nameof(ValveDelay));
        }

        [AssignedParameter]
        public int ValveTime
        {
            get => _valveTime;
            set => SetProperty(ref _valveTime, value, nameof(ValveTime));
        }

        /// <summary>
        /// Unlike its siblings, this setter assigns and raises the notification directly rather
        /// than going through SetProperty.
        /// </summary>
        [MeasuredParameter]
        public double Temperature
        {
            get => _temperature;
            set
            {
                _temperature = value;
                RaisePropertyChanged(nameof(Temperature));
            }
        }

        [MeasuredParameter]
        public byte Consist
        {
            get => _consist;
            set => SetProperty(ref _consist, value, nameof(Consist));
        }

        [MeasuredParameter]
        public bool TemperatureSensorPresent
        {
            get => _temperatureSensorPresent;
            set => SetProperty(ref _temperatureSensorPresent, value, nameof(TemperatureSensorPresent));
        }

        /// <summary>
        /// The sender selects the map: a method-packet update refreshes the four settings and a
        /// state-packet update refreshes the three readings.
        /// </summary>
        private void PacketUpdated(object sender, EventArgs e)
        {
            _mapper[sender].ToOwner(); //делаем byPacketToProp и заполняем, таким образом, значениями из пакета поля мат модели, которые мы можем получить из него
        }

        /// <summary>
        /// Yields the method packet first and then the state packet, lazily on each enumeration.
        /// </summary>
        public IEnumerable<IPacket<byte>> Packets
        {
            get
            {
                yield return _methodPacket;
                yield return _statePacket;
            }
        }

        public FlatParams<byte> FlatParams { get; private set; }

        string INamedDevice<byte>.Id => Id;
        public int             Number { get; private set; }

        /// <summary>
        /// Only the method packet is yielded; ToMember runs when the sequence is enumerated, so the
        /// packet always reflects the current property values at send time.
        /// </summary>
        public IEnumerable<IPacket<byte>> TransferMode() //перед тем как отправить пакет метода нужно сделать byPropToPacket - заполнить значениями из полей пакет
        {
            _mapper[_methodPacket].ToMember();
            yield return _methodPacket;
        }

        /// <summary>
        /// Removes both handlers so the packets no longer call back into this instance.
        /// </summary>
        public void Dispose()
        {
            _methodPacket.Updated -= PacketUpdated;
            _statePacket.Updated -= PacketUpdated;
        }
    }
}
