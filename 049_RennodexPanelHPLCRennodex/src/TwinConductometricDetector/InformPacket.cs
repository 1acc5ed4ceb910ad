/*
 * Carries the device's identity reply: cell number, device id and a 16-bit serial. It raises
 * Updated after each read. Instrument sends it on connection and also lists it among the packets
 * it receives.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.TwinConductometricDetector
{
    public class InformPacket : NotifyPropertyChanged, IUpdatablePacket
    {
        [IgnoreParameter]
        public byte Id { get => _id; set => _id = value; }

        private byte _deviceId;
        [MeasuredParameter]
        public byte DeviceId { get => _deviceId; set => SetProperty(ref _deviceId, value); }

        private short _serial;
        [MeasuredParameter]
        public short Serial { get => _serial; set => SetProperty(ref _serial, value); }

        /// <summary>
        /// CountCells is not handled by Serialize, so it keeps whatever value was assigned locally.
        /// </summary>
        private byte _countCells;

        public byte CountCells { get => _countCells; set => SetProperty(ref _countCells, value); }

        private byte _numCell;
        [MeasuredParameter]
        public byte NumCell { get => _numCell; set => SetProperty(ref _numCell, value); }

        private byte _id = (int)TxPacketId.Inform;

        /// <summary>
        /// Wire order is the NumCell byte, then the DeviceId byte, then Serial as an Int16. Updated
        /// fires only when the wrapper is a ReaderWrapper.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => NumCell, b => NumCell = b);
            wrapper.AsByte(() => DeviceId, deviceId => DeviceId = deviceId);
            wrapper.AsInt16(() => Serial, serial => Serial = serial);
            if (wrapper is ReaderWrapper)
                RaiseUpdated();
        }

        public event Action<IUpdatablePacket> Updated;
        protected virtual void RaiseUpdated()
        {
            Updated?.Invoke(this);
        }
    }
}
