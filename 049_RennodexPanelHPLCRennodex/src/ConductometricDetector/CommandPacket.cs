/*
 * Packet id 7 carrying one command byte; Serialize moves only that byte through the wrapper, in
 * either direction. Instrument sets Command to 0 before sending for Start and to 1 before sending
 * for Stop.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.ConductometricDetector
{
    public class CommandPacket : NotifyPropertyChanged, IPacket
    {
        private byte _id = 7,
            _command;
        #region IPacket Members

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Command, anlTime => Command = anlTime);
        }

        [IgnoreParameter]
        public byte Id
        {
            get => _id;
            set => _id = value;
        }

        [MeasuredParameter]
        public byte Command
        {
            get => _command;
            set
            {
                // Command raises PropertyChanged on every assignment, with no equality check here.
                _command = value;
                RaisePropertyChanged(nameof(Command));
            }
        }

        #endregion
    }
}
