/*
 * Defines packet Id 2, which carries a one-byte command code followed by 500 bytes of command
 * data. Serialize reads or writes these two fields in that order, and each assignment raises a
 * property-change notification.
 */
using System;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.PowerTools.Model
{
    public class CommandPacket : NotifyPropertyChanged, IPacket<byte>
    {
        public byte Id { get; } = 2;

        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Command, b => Command = b);
            // The command data is a fixed 500-byte field. The default array is created 500 bytes
            // long to match this length.
            wrapper.AsBytes(500, () => CommandData, bytes => CommandData = bytes);
        }

        public byte MaxLength => this.Length();
        public event EventHandler Updated;
        
        public const string CommandPropertyName = "Command";
        private byte _command;
        public byte Command
        {
            get => _command;
            set => SetProperty(ref _command, value, CommandPropertyName);
        }

        public const string CommandDataPropertyName = "CommandData";
        private byte[] _commandData = new byte[500];
        public byte[] CommandData
        {
            get => _commandData;
            set => SetProperty(ref _commandData, value, CommandDataPropertyName);
        }
    }
}
