/*
 * Delegate for events that report a client's stream together with the sender.
 */
using System.Net.Sockets;

namespace Rennodex.Panel.Common.Communication
{
    public delegate void ClientEventHandler(object sender, ClientStream clientStream);
}
