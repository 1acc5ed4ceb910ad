/*
 * Receives the device identity under packet id 1: a one-byte DeviceId followed by a 16-bit Serial,
 * read in that order by Serialize. Instrument reports Serial, converted with ToString, as its
 * SerialNumber.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.ConductometricDetector
{
    public class InformPacket : NotifyPropertyChanged, IPacket
    {
        private byte _id = 1;
        private byte _deviceId;
        private short _serial;

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => DeviceId, deviceId => DeviceId = deviceId);
            // Serial is a 16-bit short, so the whole body is 3 bytes.
            wrapper.AsInt16(() => Serial, serial => Serial = serial);
        }

        [IgnoreParameter]
        public byte Id
        {
            get => _id;
            set => _id = value;
        }

        [MeasuredParameter]
        public byte DeviceId
        {
            get => _deviceId;
            set => SetProperty(ref _deviceId, value);
        }

        [MeasuredParameter]
        public short Serial
        {
            get => _serial;
            set => SetProperty(ref _serial, value);
        }
    }
}
