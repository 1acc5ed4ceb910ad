/*
 * Holds one snapshot of the device's parameters as change-notifying properties. Serialize defines
 * the wire layout: two bytes, six Int16 values, a flag byte, and three more Int16 values.
 * Temperatures are scaled by ten on the wire, and the two remaining heating times are not scaled.
 * When the wrapper is a ReaderWrapper, Updated fires after every field is assigned, so subscribers
 * never see a partly filled packet.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
namespace Rennodex.Panel.PassiveDevices.PyrolyticEvaporator
{

    public class ParametersPacket : NotifyPropertyChanged, IPacket<byte>
    {
        /// <summary>
        /// This private constant has the same name as the interface member. The explicit
        /// implementation on the next line is the only way callers can get the 0x03 id.
        /// </summary>
        private const byte Id = 0x03;
        byte IPacket<byte>.Id => Id;
        public byte MaxLength { get; private set; }

        /// <summary>
        /// Raised only at the end of Serialize, and only when reading with a handler attached.
        /// </summary>
        public event EventHandler Updated;
        /// <summary>
        /// The order of the calls below is the byte order of the packet. Moving, adding or removing
        /// a line shifts every later field.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            // The device type and the current isotherm are one raw byte each, with no scaling.
            wrapper.AsByte(() => DeviceType, (b) => DeviceType = b);
            wrapper.AsByte(() => CurrentIsotherm, (b) => CurrentIsotherm = b);
            // The writer is given the temperature times ten, so 36.5 goes out as 365. When
            // reading, the incoming value is divided by ten before it is stored.
            wrapper.AsInt16(() => CoolingDeviceTemperature * 10, (d) => CoolingDeviceTemperature = d / 10);
            // Uses the same ×10 scaling as the cooling device temperature.
            wrapper.AsInt16(() => TransferLineTemperature * 10, (d) => TransferLineTemperature = d / 10);
            // Uses the same ×10 scaling.
            wrapper.AsInt16(() => ColdJunctionTemperature * 10, (d) => ColdJunctionTemperature = d / 10);
            // Uses the same ×10 scaling.
            wrapper.AsInt16(() => TDTemperature * 10, (d) => TDTemperature = d / 10);
            // Both remaining heating times are passed through unscaled, unlike the temperatures
            // around them.
            wrapper.AsInt16(() => TDRemainingHeatingTime, (d) => TDRemainingHeatingTime = d);
            wrapper.AsInt16(() => CoolingDeviceRemainingHeatingTime, (d) => CoolingDeviceRemainingHeatingTime = d);
            // The flag byte is stored as it comes in, without any splitting into bits here.
            wrapper.AsByte(() => StateFlag, b => StateFlag = b);
            // The three controlled values use the same ×10 scaling as the measured temperatures.
            // They come after the flag byte.
            wrapper.AsInt16(() => CoolingDeviceTemperatureControlled * 10, (d) => CoolingDeviceTemperatureControlled = d / 10);
            wrapper.AsInt16(() => TransferLineTemperatureControlled * 10, (d) => TransferLineTemperatureControlled = d / 10);
            wrapper.AsInt16(() => TDTeperatureControlled * 10, (d) => TDTeperatureControlled = d / 10);

            //обновление виклом сторонних сервисов
            if (wrapper is ReaderWrapper && this.Updated != null) this.Updated(this, new EventArgs());
        }
        /// <summary>
        /// Each PropertyName constant below is the string passed to SetProperty for change
        /// notification. It must match the property's name so that bindings update.
        /// </summary>
        public const string DeviceTypePropertyName = "DeviceType";
        private byte _deviceType;

        public const string CurrentIsothermPropertyName = "CurrentIsotherm";
        private byte _currentIsotherm;

        public const string CoolingDeviceTemperaturePropertyName = "CoolingDeviceTemperature";
        /// <summary>
        /// The temperatures are stored as double so they can hold the fraction left after dividing
        /// a read value by ten.
        /// </summary>
        private double _coolingDeviceTemperature;

        public const string TransferLineTemperaturePropertyName = "TransferLineTemperature";
        private double _transferLineTemperature;

        public const string ColdJunctionTemperaturePropertyName = "ColdJunctionTemperature";
        private double _coldJunctionTemperature;

        public const string TDTemperaturePropertyName = "TDTemperature";
        private double _tdTemperature;

        public const string TDRemainingHeatingTimePropertyName = "TDRemainingHeatingTime";
        /// <summary>
        /// The remaining heating times are doubles, but they go over the wire unscaled.
        /// </summary>
        private double _tdRemainingHeatingTime;

        public const string CoolingDeviceRemainingHeatingTimePropertyName = "CoolingDeviceRemainingHeatingTime";
        private double _coolingDeviceRemainingHeatingTime;

        public const string StateFlagPropertyName = "StateFlag";
        /// <summary>
        /// A single byte that is kept undecoded in this packet.
        /// </summary>
        private byte _stateFlag;

        public const string CoolingDeviceTemperatureControlledPropertyName = "CoolingDeviceTemperatureControlled";
        private double _coolingDeviceTemperatureControlled;

        public const string TransferLineTemperatureControlledPropertyName = "TransferLineTemperatureControlled";
        private double _transferLineTemperatureControlled;

        /// <summary>
        /// The misspelt identifier is used as it stands for the constant, the field and the
        /// property, so bindings must use this spelling.
        /// </summary>
        public const string TDTeperatureControlledPropertyName = "TDTeperatureControlled";
        private double _tdTeperatureControlled;
        /// <summary>
        /// Read from or written to the first byte of the packet.
        /// </summary>
        public byte DeviceType
        {
            get { return _deviceType; }
            set { SetProperty(ref _deviceType, value, DeviceTypePropertyName); }
        }

        /// <summary>
        /// The second byte of the packet.
        /// </summary>
        public byte CurrentIsotherm
        {
            get { return _currentIsotherm; }
            set { SetProperty(ref _currentIsotherm, value, CurrentIsothermPropertyName); }
        }

        /// <summary>
        /// Stored in plain units, and multiplied by ten only when it is serialized.
        /// </summary>
        public double CoolingDeviceTemperature
        {
            get { return _coolingDeviceTemperature; }
            set
            {
                SetProperty(ref _coolingDeviceTemperature, value, CoolingDeviceTemperaturePropertyName);
            }
        }

        /// <summary>
        /// Stored unscaled. Its wire value is ten times this number.
        /// </summary>
        public double TransferLineTemperature
        {
            get { return _transferLineTemperature; }
            set
            {
                SetProperty(ref _transferLineTemperature, value, TransferLineTemperaturePropertyName);
            }
        }

        /// <summary>
        /// Uses the same ×10 wire scaling as the other measured temperatures.
        /// </summary>
        public double ColdJunctionTemperature
        {
            get { return _coldJunctionTemperature; }
            set
            {
                SetProperty(ref _coldJunctionTemperature, value, ColdJunctionTemperaturePropertyName);
            }
        }


        /// <summary>
        /// Uses the same ×10 wire scaling.
        /// </summary>
        public double TDTemperature
        {
            get { return _tdTemperature; }
            set
            {
                SetProperty(ref _tdTemperature, value, TDTemperaturePropertyName);
            }
        }

        /// <summary>
        /// Sent as an Int16 without scaling, so any fractional part has no scaled form on the wire.
        /// </summary>
        public double TDRemainingHeatingTime
        {
            get { return _tdRemainingHeatingTime; }
            set
            {
                SetProperty(ref _tdRemainingHeatingTime, value, TDRemainingHeatingTimePropertyName);
            }
        }

        /// <summary>
        /// Unscaled on the wire, like TDRemainingHeatingTime.
        /// </summary>
        public double CoolingDeviceRemainingHeatingTime
        {
            get { return _coolingDeviceRemainingHeatingTime; }
            set
            {
                SetProperty(ref _coolingDeviceRemainingHeatingTime, value, CoolingDeviceRemainingHeatingTimePropertyName);
            }
        }

        /// <summary>
        /// A raw flag byte that is kept as a whole value in this class.
        /// </summary>
        public byte StateFlag
        {
            get { return _stateFlag; }
            set
            {
                SetProperty(ref _stateFlag, value, StateFlagPropertyName);
            }
        }

        /// <summary>
        /// The controlled values come after StateFlag in the layout and use ×10 scaling.
        /// </summary>
        public double CoolingDeviceTemperatureControlled
        {
            get { return _coolingDeviceTemperatureControlled; }
            set { SetProperty(ref _coolingDeviceTemperatureControlled, value, CoolingDeviceTemperatureControlledPropertyName); }
        }

        /// <summary>
        /// Uses ×10 wire scaling.
        /// </summary>
        public double TransferLineTemperatureControlled
        {
            get { return _transferLineTemperatureControlled; }
            set { SetProperty(ref _transferLineTemperatureControlled, value, TransferLineTemperatureControlledPropertyName); }
        }

        /// <summary>
        /// The last field in the packet. Uses ×10 wire scaling.
        /// </summary>
        public double TDTeperatureControlled
        {
            get { return _tdTeperatureControlled; }
            set { SetProperty(ref _tdTeperatureControlled, value, TDTeperatureControlledPropertyName); }
        }
    }
}
