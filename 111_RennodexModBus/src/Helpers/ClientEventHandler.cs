/*
 * Declares the handler signature for events that report a single client stream.
 */
using System.Net.Sockets;

namespace Rennodex.ModBus.Helpers;

public delegate void ClientEventHandler(
    object sender,
    ClientStream clientStream);
