/*
 * Carries one pump command as a packet with identifier 0x0A. Serialize maps the Command property
 * to a single byte through the wrapper, and the property raises change notification through
 * SetProperty.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Rennodex.Pump;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.MultiplePump
{
    internal class CommandPacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        private const byte Id = 0x0A;

        public void Serialize(Wrapper wrapper)
        {
            // The getter and setter lambdas let the wrapper both emit and restore the field, with
            // the enum cast to and from one byte.
            wrapper.AsByte(() => (byte)Command, b => Command = (Command)b);
        }

        private Command _command;

        public Command Command
        {
            get
            {
                return _command;
            }

            set
            {
                SetProperty(ref _command, value, "Command");
            }
        }

        #region IPacket Members

        /// <summary>
        /// The explicit implementation returns the private constant, so the identifier is reachable
        /// only through IPacket.
        /// </summary>
        byte IPacket.Id
        {
            get
            {
                return Id;
            }
        }
        #endregion
    }
}
