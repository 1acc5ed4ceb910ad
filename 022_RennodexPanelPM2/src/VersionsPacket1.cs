 /*
  * Reuses the VersionsPacket layout but answers the IPacket Id with 0x59.
  */
 using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2;

public class VersionsPacket1 : VersionsPacket, IPacket<byte>
{
    private new const byte Id = 0x59;

    byte IPacket<byte>.Id => Id;
}
