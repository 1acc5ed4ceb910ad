/*
 * Serializes a header made of a single Id byte, and copies one packet into another by writing it
 * to memory and reading the bytes back.
 */
using System.IO;

namespace Rennodex.Panel.HPLC.Rennodex.Helpers;

internal class PacketHeader:IPacket
{
    
    #region Packet
    
    public void Serialize(Wrapper wrapper)
    {
        // Recorded before Id is handled: for a reader this is the whole stream length, and for a
        // writer it is the number of bytes already written at call time.
        Length = wrapper.Size;
        wrapper.AsByte(() => Id, id => Id = id);
    }

    public byte Id { get; set; }
    public int Length { get; set; }

    #endregion
    
}

internal static class PacketHelper
{
    public static void Copy(this IPacket source, IPacket target)
    {
        using var stream = new MemoryStream();
        var reader = new ReaderWrapper(new BinaryReader(stream));
        var writer = new WriterWrapper(new BinaryWriter(stream));
        source.Serialize(writer);
        // The rewind is required because writing leaves the shared stream at its end. Target then
        // reads from the start, so the copy carries over the fields both packets serialize in the
        // same layout.
        stream.Position = 0;
        target.Serialize(reader);
    }
}
