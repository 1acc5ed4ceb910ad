namespace Rennodex.Panel.PM2
{
    /// <summary>
    /// Packet whose body length comes from the frame: the reader sets Length (the frame's length
    /// byte, which counts the packet id and the body) before Serialize.
    /// </summary>
    public interface IVariableLengthPacket
    {
        int Length { get; set; }
    }
}
