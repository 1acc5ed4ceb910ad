/*
 * Command with Id 0x04 built on the shared MAC, user name and password body. Its maximum length is
 * measured once per type.
 */
using System;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.UsrManagement
{
    public class StoreSettingsPacket : BaseCommandPacket
    {
        public const byte ID = 0x04;

        private static readonly byte MAXLength = new Lazy<byte>(() => new StoreSettingsPacket().Length()).Value;

        public override byte Id => ID;

        public override byte MaxLength => MAXLength;
    }
}
