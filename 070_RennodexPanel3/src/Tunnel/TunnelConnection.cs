using Rennodex.Panel.Common.Communication;
using System.Collections.Concurrent;

namespace Rennodex.Panel3.Tunnel;

/// <summary>
/// Одно подключение браузера к туннелю и байты, которые он прислал до ответа профиля.
/// </summary>
internal class TunnelConnection
{
    /// <summary>
    /// Состояние подключения: пока ждём ответа профиля, байты копятся.
    /// </summary>
    public TunnelConnectionState State;

    /// <summary>
    /// Браузер закрылся до ответа, в канал писать уже некуда.
    /// </summary>
    public bool BrowserClosed;

    /// <summary>
    /// Guards State, BrowserClosed, Pending and PendingSize. TunnelManager touches them only under
    /// this lock.
    /// </summary>
    public readonly object Sync = new object();

    public readonly List<byte[]> Pending = new List<byte[]>();
    /// <summary>
    /// Byte total of Pending, checked against TunnelManager's MaxPendingSize before each add.
    /// </summary>
    public int PendingSize;

    public TunnelConnection(Server server, string key, ClientStream stream)
    {
        // 32 hex digits without dashes ("N" format). This is the id the channel uses for this
        // connection.
        Id = Guid.NewGuid().ToString("N");
        Server = server;
        Key = key;
        Stream = stream;
    }

    public string Id { get; }

    public Server Server { get; }

    public string Key { get; }

    public ClientStream Stream { get; }
}
