/*
 * Information packet with Id 1 that passes a cell number, a device id and a serial number through
 * a Wrapper. After a read through a ReaderWrapper it raises Updated with itself.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;
using System;

namespace Rennodex.VirtualChromatograph.Rennodex.TwinConductometricDetector
{
    /// <summary>
    /// пакет - информация об устройстве
    /// </summary>
    class InformPacket : NotifyPropertyChanged, IUpdatablePacket
    {
        /// <summary>
        /// The call order sets the layout: NumCell and DeviceId as one byte each, then Serial as 16
        /// bits. Reading and writing both follow this order.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => this.NumCell, b => this.NumCell = b);
            wrapper.AsByte(() => this.DeviceId, deviceId => this.DeviceId = deviceId);
            wrapper.AsInt16(() => this.Serial, serial => this.Serial = serial);

            if (wrapper is ReaderWrapper)
            {
                this.RaiseUpdated();
            }
        }

        [IgnoreParameter]
        public byte Id { get { return _id; } set { _id = value; } }

        private byte _deviceId;

        [MeasuredParameter]
        public byte DeviceId
        {
            get { return _deviceId; }
            set { SetProperty(ref _deviceId, value, nameof(DeviceId)); }
        }

        private short _serial;

        [MeasuredParameter]
        public short Serial
        {
            get { return _serial; }
            set { SetProperty(ref _serial, value, nameof(Serial)); }
        }

        private byte _countCells;

        /// <summary>
        /// CountCells is not part of Serialize, so it changes only when it is set directly.
        /// </summary>
        public byte CountCells
        {
            get { return _countCells; }
            set { SetProperty(ref _countCells, value, nameof(CountCells)); }
        }

        private byte _numCell;

        public byte NumCell
        {
            get { return _numCell; }
            set { SetProperty(ref _numCell, value, nameof(NumCell)); }
        }

        public event Action<IUpdatablePacket> Updated;
        protected virtual void RaiseUpdated() { Updated?.Invoke(this); }

        private byte _id = 0x01;
    }
}
