/*
 * State of a tunnel connection within this assembly: connecting, open or closed.
 */
namespace Rennodex.Panel3.Tunnel
{
    internal enum TunnelConnectionState
    {
        Connecting,
        Open,
        Closed,
    }
}
