/*
 * A one-byte packet whose P header byte is the detector code given to the constructor and whose C
 * byte is fixed at 0x81. The same Serialize call writes Command or reads it back, depending on the
 * wrapper passed in.
 */
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia
{
    /// <summary>
    /// Run action of one detector: 33 starts the run, 34 stops it.
    /// </summary>
    class ActionNotificationPacket : PacketBase
    {
        private readonly byte _detectorCode;

        public ActionNotificationPacket(byte detectorCode)
        {
            _detectorCode = detectorCode;
        }

        protected override byte P => _detectorCode;
        protected override byte C => 0x81;

        public override void Serialize(Wrapper wrapper)
        {
            wrapper.AsByte(() => Command, b => Command = b);
            // Updated is raised only after a read, so listeners see the received Command; writing
            // raises nothing here.
            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }
        }

        byte _command;

        public byte Command
        {
            get => _command;
            set => SetProperty(ref _command, value);
        }
    }
}
