/*
 * Same 48-byte layout as InstrumentConfigPacket, sent under identifier 0xF8 instead of 0xF7.
 */
namespace Rennodex.Panel.PM2;

internal class InstrumentCurrentConfigPacket : InstrumentConfigPacket
{
    private const byte ID = 0xF8;

    public override byte Id => ID;
}
