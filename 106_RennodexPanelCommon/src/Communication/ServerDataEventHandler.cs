/*
 * Delegates for events that hand a Stream to handlers, with or without the sending Client.
 */
using System.IO;

namespace Rennodex.Panel.Common.Communication
{
    public delegate void ServerDataExEventHandler(Client sender, Stream stream);
    public delegate void ServerDataEventHandler(Stream stream);
}
