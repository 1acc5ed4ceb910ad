using Rennodex.VirtualChromatograph.Rennodex.Helpers;
using Rennodex.VirtualChromatograph.Common.Attributes;
using Rennodex.VirtualChromatograph.Common.Helpers;

namespace Rennodex.VirtualChromatograph.Rennodex.Oven
{
    /// <summary>
    /// Carries a single command byte; the class itself attaches no meaning to the values.
    /// </summary>
    internal class CommandPacket : NotifyPropertyChanged, IPacket, IBinarySerializable
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        /// <summary>
        /// Command bytes of the oven (the values its panel driver sends: start 0, stop 1, method 2).
        /// </summary>
        public enum Commands : byte
        {
            StartAnalysis = 0,
            CancelAnalysis = 1,
            RunMethod = 2
        }

        private readonly byte _id = 10;

        /// <summary>
        /// Конструктор
        /// </summary>
        public CommandPacket()
        {
        }

        /// <summary>
        /// Идентификатор посылки
        /// </summary>
        [IgnoreParameter]
        public byte Id
        {
            get { return _id; }
        }

        private byte _command;
        public byte Command
        {
            get { return _command; }
            set
            {
                // No equality check, so sending the same command again still raises a
                // notification.
                _command = value;
                RaisePropertyChanged("Command");
            }
        }

        public void Serialize(Wrapper wrapper)
        {
            // The whole payload is this one byte.
            wrapper.AsByte(() => Command, anlTime => Command = anlTime);
        }
    }
}
