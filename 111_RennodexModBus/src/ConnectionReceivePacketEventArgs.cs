using System;

namespace Rennodex.ModBus;

/// <summary>
/// Arguments of ConnectionReceivePacketEventHandler.
/// </summary>
public class ConnectionReceivePacketEventArgs : EventArgs
{
}
