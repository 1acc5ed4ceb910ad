/*
 * Binds one numbered heater slot of a shared heaters packet to editable properties. A
 * PropertyMapper holds four maps for that packet: the first two delegates of each touch this
 * object, and the last two touch the packet's Heaters entry at Number - 1. PacketUpdated runs them
 * toward the properties, and TransferConfig runs them toward the packet. The packet's Type byte
 * packs a heater type and a device-type part, which GetHeaters splits apart and the write
 * delegates OR back together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2.Model
{
    internal class Heater : NotifyPropertyChanged, INamedDevice<byte>, IConfigDevice
    {
        public Heater(IInstrument instrument, int number, HeatersPacket heatersPacket)
        {
            Number = number;
            _heatersPacket = heatersPacket;
            _heatersPacket.Updated += PacketUpdated;

            // HeaterType holds the enum's position from HeaterTypeToByte, not its numeric value;
            // the packet side reads the class from GetHeaters and writes it OR-ed with the current
            // device type.
            _mapper[_heatersPacket].AddMap<HeaterType>(
                h => HeaterType = HeaterTypeToByte(h),
                () => HeaterTypeFromByte((byte)HeaterType),
                h => _heatersPacket.Heaters[number - 1].Type = (byte)((byte)h | (byte)HeatingDeviceType),
                () => GetHeaters(_heatersPacket)[Number - 1].Key
            );
            _mapper[_heatersPacket].AddMap(
                d => HeatingDeviceType = d,
                () => HeatingDeviceType,
                d => _heatersPacket.Heaters[number - 1].Type = (byte)((byte)HeaterTypeFromByte((byte)HeaterType) | d),
                () => GetHeaters(_heatersPacket)[Number - 1].Value);
            _mapper[_heatersPacket].AddMap(
                d => Power = d,
                () => (byte)Power,
                d => _heatersPacket.Heaters[number - 1].Power = d,
                () => _heatersPacket.Heaters[number - 1].Power);
            _mapper[_heatersPacket].AddMap(
                d => Resistance = d,
                () => Resistance,
                d => _heatersPacket.Heaters[number - 1].SpiralResistance = d,
                () => _heatersPacket.Heaters[number - 1].SpiralResistance);

            // Any property change, including those caused by PacketUpdated, flags the shared
            // packet as initialized.
            PropertyChanged += (sender, args) => _heatersPacket.IsInitialized = true;

            FlatParams = new FlatParams<byte>(this, instrument);
        }

        #region Id

        private const string Id = "Heater";

        string INamedDevice<byte>.Id => Id;

        #endregion

        #region Properties

        [AssignedParameter]
        public int HeaterType
        {
            get => _heaterType;
            set => SetProperty(ref _heaterType, value);
        }

        [AssignedParameter]
        public int HeatingDeviceType
        {
            get => _heatingDeviceType;
            set
            {
                // Negative device types are clamped to 0 before storing.
                if(value < 0)
                    value = 0;
                SetProperty(ref _heatingDeviceType, value);
            }
        }

        [AssignedParameter]
        public int Power
        {
            get => _power;
            set => SetProperty(ref _power, value);
        }

        [AssignedParameter]
        public double Resistance
        {
            get => _resistance;
            set => SetProperty(ref _resistance, value);
        }

        #endregion

        #region IDevice<byte> Members

        public void Dispose()
        {
            _heatersPacket.Updated -= PacketUpdated;
        }

        /// <summary>
        /// The heaters packet comes in through the constructor and is not listed here.
        /// </summary>
        public IEnumerable<IPacket<byte>> Packets => null;

        public FlatParams<byte> FlatParams { get; private set; }

        public int Number { get; private set; }

        public void TransferConfig()
        {
            _mapper[_heatersPacket].ToMember();
        }

        #endregion

        #region Device mapping

        internal static byte HeaterTypeToByte(HeaterType heaterType)
        {
            // Returns the member's position in Enum.GetValues order, which sorts by numeric value;
            // a value that is not a defined member gives IndexOf -1, which becomes 255 in an
            // unchecked cast.
            return (byte)Enum.GetValues(typeof(HeaterType))
                .OfType<HeaterType>()
                .ToList()
                .IndexOf(heaterType);
        }

        internal static HeaterType HeaterTypeFromByte(byte value)
        {
            var values = Enum.GetValues(typeof(HeaterType)).OfType<HeaterType>().ToArray();
            // Inverse of HeaterTypeToByte: position 0 gives the lowest-valued member, and a
            // position past the end falls back to None.
            return values.Length > value ? values[value] : Model.HeaterType.None;
        }

        private static IList<KeyValuePair<HeaterType, byte>> GetHeaters(HeatersPacket heatersPacket)
        {
            var heaters = new List<KeyValuePair<HeaterType, byte>>();
            // One entry per packet slot in slot order, so a list index matches Number - 1.
            foreach (var heater in heatersPacket.Heaters)
            {
                HeaterType heaterType = Model.HeaterType.None;
                var value = (HeaterType)heater.Type;
                if (value == Model.HeaterType.None)
                {
                    heaterType = Model.HeaterType.None;
                }
                // The raw byte is classed by range: 0–31 Column, 32–63 Inlet, 64–127
                // SamplingValve, 128–191 Detector, 192–254 SwitchingValve. Later checks overwrite
                // earlier ones, and a raw 255 matches none and stays None.
                if ((int)value >= 0 && (int)value < 32)
                {
                    heaterType = Model.HeaterType.Column;
                }
                if ((int)value >= 32 && (int)value < 64)
                {
                    heaterType = Model.HeaterType.Inlet;
                }
                if ((int)value >= 64 && (int)value < 128)
                {
                    heaterType = Model.HeaterType.SamplingValve;
                }
                if ((int)value >= 128 && (int)value < 192)
                {
                    heaterType = Model.HeaterType.Detector;
                }
                if ((int)value >= 192 && (int)value < 255)
                {
                    heaterType = Model.HeaterType.SwitchingValve;
                }
                // The Value part is the raw byte XOR the numeric value of its class, so a raw 35,
                // classed Inlet, keeps the bits that differ from Inlet's value.
                heaters.Add(new KeyValuePair<HeaterType, byte>(
                    heaterType,
                    (byte)((byte)value ^ (byte)heaterType)));
            }
            return heaters;
        }

        #endregion

        #region Data

        private readonly HeatersPacket _heatersPacket;

        private readonly PropertyMapper _mapper = new PropertyMapper();

        private int _heaterType;
        private int _heatingDeviceType;
        private int _power;
        private double _resistance;

        #endregion

        #region Events

        void PacketUpdated(object sender, EventArgs e)
        {
            // The sender selects the maps, so only the maps for the packet that raised the event
            // run.
            _mapper[sender].ToOwner();
            _heatersPacket.IsInitialized = true;
        }

        #endregion
    }
}
