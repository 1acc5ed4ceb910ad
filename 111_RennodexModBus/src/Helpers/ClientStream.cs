using System.Net.Sockets;

namespace Rennodex.ModBus.Helpers;

/// <summary>
/// A client accepted by Server, with its network stream.
/// </summary>
public class ClientStream
{
    public ClientStream(TcpClient client)
    {
        Client = client;
        Stream = client.GetStream();
    }

    public TcpClient Client { get; }

    public NetworkStream Stream { get; }
}
