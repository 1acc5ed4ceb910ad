/*
 * Holds the detector configuration sent under packet id 2: five single-byte settings whose order
 * in Serialize fixes the body layout. Instrument sends this object for RunConfig, and again ahead
 * of the mode packet for RunMethod. Because it is also registered for receipt, an incoming id 2
 * frame overwrites the same settings in place.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.ConductometricDetector
{
    public class ConfigPacket : NotifyPropertyChanged, IPacket
    {
        /// <summary>
        /// Header id; PacketSerializer matches received frames against registered packets by this
        /// value.
        /// </summary>
        private byte _id = 2;
        private byte _frequency;
        private byte _signalOffset;
        private byte _timeConst;
        private byte _inversion;
        private byte _pump;

        #region IPacket Members

        /// <summary>
        /// Five one-byte fields, so a full body is 5 bytes; moving a line here changes which byte
        /// each setting is read from and written to.
        /// </summary>
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Frequency, frequency => Frequency = frequency);
            wrapper.AsByte(() => SignalOffset, signalOffset => SignalOffset = signalOffset);
            wrapper.AsByte(() => TimeConst, timeConst => TimeConst = timeConst);
            wrapper.AsByte(() => Inversion, inversion => Inversion = inversion);
            wrapper.AsByte(() => Pump, b => Pump = b);
        }
        [IgnoreParameter]
        public byte Id
        {
            get => _id;
            set => _id = value;
        }

        [AssignedParameter(Alias = "Frequency")]
        public byte Frequency
        {
            get => _frequency;
            set => SetProperty(ref _frequency, value);
        }

        [AssignedParameter]
        public byte SignalOffset
        {
            get => _signalOffset;
            set => SetProperty(ref _signalOffset, value);
        }

        [AssignedParameter]
        public byte TimeConst
        {
            get => _timeConst;
            set => SetProperty(ref _timeConst, value);
        }

        [AssignedParameter]
        public byte Inversion
        {
            get => _inversion;
            set => SetProperty(ref _inversion, value);
        }

        [AssignedParameter]
        public byte Pump
        {
            get => _pump;
            set => SetProperty(ref _pump, value);
        }

        #endregion
    }
}
