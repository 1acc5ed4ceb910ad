/*
 * Describes the oven unit: its device identifier, the open or closed state of two valves and a
 * serial number, each as a change-notifying property. Serialize passes them to the wrapper in that
 * order, and the packet reports identifier 1.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.Oven
{
    /// <summary>
    /// Информация об устройстве
    /// </summary>
    internal class InformPacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        private readonly byte _id = 1;

        /// <summary>
        /// Конструктор
        /// </summary>
        public InformPacket()
        {
        }

        /// <summary>
        /// Идентификатор посылки
        /// </summary>
        [IgnoreParameter]
        public byte Id
        {
            get { return _id; }
        }

        private byte _deviceId;
        /// <summary>
        /// Идентификатор устройства
        /// </summary>
        [MeasuredParameter]
        public byte DeviceId
        {
            get { return _deviceId; }
            set { SetProperty(ref _deviceId, value, "DeviceId"); }
        }

        private bool _valveIStatus;
        /// <summary>
        /// Состояние закрыт/открыт для 1-го клапана 
        /// </summary>
        [MeasuredParameter]
        public bool ValveIStatus
        {
            get { return _valveIStatus; }
            set { SetProperty(ref _valveIStatus, value, "ValveIStatus"); }
        }

        private bool _valveIIStatus;
        /// <summary>
        /// Состояние закрыт/открыт для 2-го клапана 
        /// </summary>
        [MeasuredParameter]
        public bool ValveIIStatus
        {
            get { return _valveIIStatus; }
            set { SetProperty(ref _valveIIStatus, value, "ValveIIStatus"); }
        }

        private short _serial;
        /// <summary>
        /// Серийный номер устройства
        /// </summary>
        [MeasuredParameter]
        public short Serial
        {
            get { return _serial; }
            set { SetProperty(ref _serial, value, "Serial"); }
        }

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => DeviceId, deviceId => DeviceId = deviceId);
            // The valve states are boolean properties but are passed to the byte accessor, so each
            // takes one byte position. Conversion between that byte and the boolean happens inside
            // the wrapper, not here.
            wrapper.AsByte(() => ValveIStatus, b => ValveIStatus = b);
            wrapper.AsByte(() => ValveIIStatus, b => ValveIIStatus = b);
            // The serial number is a signed 16-bit value and closes the layout.
            wrapper.AsInt16(() => Serial, serial => Serial = serial);
        }
    }
}
