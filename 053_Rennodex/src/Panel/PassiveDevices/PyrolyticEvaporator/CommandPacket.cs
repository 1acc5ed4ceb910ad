/*
 * Holds one command value, typed as the Command enum, and raises property-change notifications
 * when it changes. Serialize maps the value to and from one byte through the wrapper.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using System;

namespace Rennodex.Panel.PassiveDevices.PyrolyticEvaporator
{
    public class CommandPacket : NotifyPropertyChanged, IPacket<byte>
    {
        public void Serialize(Wrapper wrapper)
        {
            // The enum is cast to a byte when written, and the byte is cast back when read. A byte
            // that matches no named Command member is still stored as it is.
            wrapper.AsByte(() => (byte)Command, (b) => Command = (Command)b);
        }

        public const string CommandPropertyName = "Command";
        private Command _command;

        public Command Command
        {
            get { return _command; }
            set { SetProperty(ref _command, value, CommandPropertyName); }
        }

        /// <summary>
        /// The id is fixed at 3 and is reported through IPacket&lt;byte&gt;.
        /// </summary>
        public byte Id => 3;
        public byte MaxLength { get; private set; }

        public event EventHandler Updated;
    }

}
