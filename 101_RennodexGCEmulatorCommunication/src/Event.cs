/*
 * Declares the callback signatures used to report connected clients, pass incoming or outgoing
 * data streams, and build a byte reply for a local address.
 */
using System;
using System.Net;
using System.IO;

namespace Rennodex.GCEmulator.Communication
{
    public delegate void ClientEventHandler(object sender, ClientStream clientStream);

    public delegate void ServerDataReceivedEventHandler(Stream stream, ClientStream clientStream);

    public delegate void ServerDataEventHandler(Stream stream);

    public delegate Byte[] GetUnswerEventHandler(IPAddress ip);
}
