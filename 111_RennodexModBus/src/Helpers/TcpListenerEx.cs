using System.Net;
using System.Net.Sockets;

namespace Rennodex.ModBus.Helpers;

/// <summary>
/// TcpListener whose Active state (protected in the base) can be read by its owner.
/// </summary>
public class TcpListenerEx : TcpListener
{
    public TcpListenerEx(IPAddress localaddr, int port) : base(localaddr, port)
    {
    }

    public new bool Active => base.Active;
}
