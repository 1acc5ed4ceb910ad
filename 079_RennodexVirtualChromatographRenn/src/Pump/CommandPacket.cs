/*
 * Carries a single command code to or from the pump as one byte, under packet Id 0x0A, and reports
 * changes to Command through the NotifyPropertyChanged base.
 */
#region

using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Helpers;

#endregion

namespace Rennodex.VirtualChromatograph.Rennodex.Pump
{
    internal class CommandPacket : NotifyPropertyChanged, IPacket
    {
        #region Constants

        private const byte Id = 0x0A;

        #endregion

        #region Private Fields

        private Command _command;

        #endregion

        #region IBinarySerializable Implementation

        public void Serialize(Wrapper wrapper)
        {
            // The enum is narrowed to a byte on write and cast back on read, so any received byte
            // becomes the stored Command, even one that matches no Command member.
            wrapper.AsByte(() => (byte) Command, b => Command = (Command) b);
        }

        #endregion

        #region Public Properties

        public Command Command
        {
            get { return _command; }
            set { SetProperty(ref _command, value); }
        }

        #endregion

        #region Implementation of IPacket

        byte IPacket.Id
        {
            get { return Id; }
        }

        #endregion
    }
}
