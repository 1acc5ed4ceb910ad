/*
 * Declares the handler signature for events raised when a connection receives a packet.
 */
#nullable disable
using System.Net.Sockets;

namespace Rennodex.ModBus;

public delegate void ConnectionReceivePacketEventHandler(
    object sender,
    ConnectionReceivePacketEventArgs eventArgs);
