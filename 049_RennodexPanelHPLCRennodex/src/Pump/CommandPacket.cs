/*
 * Sends a single pump command as packet 0x0A; the only content is the Command value, carried as
 * one byte.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Rennodex.Helpers;

namespace Rennodex.Panel.HPLC.Rennodex.Pump
{
    public class CommandPacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        private const byte Id = 0x0A;

        private Command _command;

        public void Serialize(Wrapper wrapper)
        {
            // The enum is cast to a byte on write and back on read, so only Command values from 0
            // to 255 can round-trip.
            wrapper.AsByte<byte>(() => (byte)Command, b => Command = (Command)b);
        }

        public Command Command
        {
            get { return _command; }
            set
            {
                this.SetProperty(ref _command, value);
            }
        }

        byte IPacket.Id => Id;
    }
}
