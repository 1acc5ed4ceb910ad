namespace Rennodex.Panel.Common.ParamsModelPresenter
{
    /// <summary>
    /// Packet of a device protocol: the header carries Id, PacketSerializer picks the packet by it.
    /// </summary>
    public interface IPacket<T> : IBinarySerializable
    {
        T Id { get; }

        byte MaxLength { get; }
    }
}
