/*
 * Asks the device with the given MAC for its configuration, and the reply is parsed as a
 * ConfigPacket. The maximum length is measured once per type.
 */
using System;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.UsrManagement
{
    public class ReadConfigurationPacket : BaseCommandPacket
    {
        public const byte ID = 0x03;

        private static readonly byte MAXLength = new Lazy<byte>(() => new ReadConfigurationPacket().Length()).Value;

        public override byte Id => ID;

        public override byte MaxLength => MAXLength;
    }
}
