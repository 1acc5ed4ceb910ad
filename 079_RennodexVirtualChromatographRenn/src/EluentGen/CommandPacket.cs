/*
 * Carries one command byte under packet identifier 0x04; Device builds one with value 0 in
 * StartAnalysis and one with value 1 in StopAnalysis, then sends it through WritePacket.
 */
using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.EluentGen
{
    internal class CommandPacket : NotifyPropertyChanged, IPacket
    {
        private const byte Id = 0x04;
        private byte _command;

        #region IBinarySerializable

        public void Serialize(Wrapper wrapper)
        {
            // The command byte is the whole payload.
            wrapper.AsByte(() => Command, b => Command = b);
        }

        byte IPacket.Id
        {
            get { return Id; }
        }
        public string CommandPropertyName = "Command";

        public byte Command
        {
            get { return _command; }
            set { SetProperty(ref _command, value, CommandPropertyName); }
        }
        #endregion
    }
}
