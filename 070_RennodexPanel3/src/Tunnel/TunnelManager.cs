/*
 * Opens local TCP ports for named tunnels and relays each browser connection through TunnelChannel
 * under a per-connection id. CreateTunnel opens a Server and maps key to server and server to key.
 * ClientConnected registers a TunnelConnection by stream and by id, then starts OpenAsync. Until
 * the channel opens, DataReceived buffers browser bytes under the connection's Sync lock;
 * OpenAsync then flushes them and switches to Open, after which bytes pass straight through.
 * Replies and close notices come back by id and go to the browser stream, while browser
 * disconnects and DestroyTunnel remove the entries.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel3.Communication;
using Rennodex.Panel3.Helpers;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace Rennodex.Panel3.Tunnel;

public class TunnelManager
{
    /// <summary>
    /// Сколько байт от браузера буфер хранит до ответа профиля. Дальше соединение закрывается,
    /// чтобы один из них не положил память.
    /// </summary>
    const int MaxPendingSize = 4 * 1024 * 1024;

    /// <summary>
    /// Сколько раз пробовать поднять сервер на свободном порту, если его заняли между проверкой и
    /// открытием.
    /// </summary>
    const int OpenAttempts = 5;

    /// <summary>
    /// Serializes creating and removing tunnels so two callers for one key cannot both open a
    /// server; plain dictionary lookups do not take this lock.
    /// </summary>
    readonly object _sync = new object();

    readonly ConcurrentDictionary<string, Server> _tunnels = new ConcurrentDictionary<string, Server>();

    /// <summary>
    /// Reverse map that lets the Server callbacks find the tunnel key from the sender. The entry is
    /// added before Open and removed again if opening fails.
    /// </summary>
    readonly ConcurrentDictionary<Server, string> _keys = new ConcurrentDictionary<Server, string>();

    /// <summary>
    /// Подключения обхода ищутся по потоку браузера - данные приходят именно туда.
    /// </summary>
    readonly ConcurrentDictionary<ClientStream, TunnelConnection> _byStream =
        new ConcurrentDictionary<ClientStream, TunnelConnection>();

    /// <summary>
    /// И по идентификатору - ответ профиля и обрыв приходят по нему.
    /// </summary>
    readonly ConcurrentDictionary<string, TunnelConnection> _byId = new ConcurrentDictionary<string, TunnelConnection>();

    /// <summary>
    /// Subscribes to the return path: bytes and close notices from the profile side arrive by
    /// connection id.
    /// </summary>
    public TunnelManager()
    {
        TunnelChannel.DataReceived += TunnelChannelDataReceived;
        TunnelChannel.ConnectionClosedReceived += TunnelChannelConnectionClosed;
    }

    void TunnelChannelDataReceived(string id, byte[] data)
    {
        // An id no longer in _byId, because the browser disconnected or the tunnel was destroyed,
        // is logged and its bytes are dropped.
        if (!_byId.TryGetValue(id, out TunnelConnection connection))
        {
            EventsLogger.Info(this, $"Не нашёл поток для {id}");
            return;
        }
        try
        {
            var clientStream = connection.Stream;

            // A stream that is disconnected or not writable is skipped instead of throwing. The
            // write is synchronous on the thread that raised the event.
            if (!clientStream.Client.Connected || !clientStream.Stream.CanWrite)
            {
                EventsLogger.Info(this, $"Поток {id} уже закрыт");
                return;
            }
            clientStream.Stream.Write(data);
        }
        catch (Exception ex)
        {
            EventsLogger.Error(this, ex, "{7576423A-E37D-470F-89A9-0105083C1298}");
        }
    }

    /// <summary>
    /// Профиль закрыл сплайсинг - браузеру дальше писать нечего. Полное закрытие потока не делаем:
    /// браузер мог ещё не дочитать то, что пришло до закрытия.
    /// </summary>
    void TunnelChannelConnectionClosed(string id)
    {
        if (!_byId.TryGetValue(id, out TunnelConnection connection))
        {
            return;
        }
        EventsLogger.Info(this, $"Профиль закрыл соединение {id}");

        // Only the send direction is shut down; the connection stays registered until the Server
        // reports that the browser disconnected.
        ShutdownBrowserSide(connection.Stream);
    }

    /// <summary>
    /// Закрыть браузеру прием его данных. Сами сокеты здесь не трогаются - это делает Server, когда
    /// обнаружит, что удаленная сторона закрыла соединение.
    /// </summary>
    void ShutdownBrowserSide(ClientStream clientStream)
    {
        try
        {
            // Every link is null-checked, so a stream whose socket is already gone does nothing; a
            // failed Shutdown is only logged.
            clientStream?.Client?.Client?.Shutdown(SocketShutdown.Send);
        }
        catch (Exception ex)
        {
            EventsLogger.Error(this, ex, "{5E8A1C37-9B42-4F06-A7D3-2C6F0E9B4D18}");
        }
    }

    /// <returns>Сервер туннеля или null, если порт открыть не удалось</returns>
    public Server CreateTunnel(string key, bool loopbackOnly)
    {
        lock (_sync)
        {
            // An existing tunnel is returned as is, even if it was opened with a different
            // loopbackOnly value.
            if (_tunnels.TryGetValue(key, out Server existing))
            {
                return existing;
            }

            var range = GlobalFlagsManager.Instance.PortRange;
            // The upper bound is range[1] when given, otherwise 65535. For example, PortRange
            // [20000, 20100] gives maxPort 20100, while [20000] alone gives 65535.
            var maxPort = range.Length > 1 ? range[1] : 0xffff;

            // Ports the process already holds are excluded. Each port that fails to open is added
            // to the list, so the next attempt picks another.
            var used = new List<int>(ProcessPortsManager.Instance.GetAllPorts());
            for (var attempt = 0; attempt < OpenAttempts; attempt++)
            {
                var port = FreePortScaner.GetFreePort(range[0], 1, used.ToArray());
                // A non-positive port, or one past maxPort, ends the search at once without using
                // the remaining attempts.
                if (port <= 0 || port > maxPort)
                {
                    break;
                }
                var server = new Server()
                {
                    Ip = loopbackOnly ? IPAddress.Loopback : IPAddress.Any,
                    Port = port,
                };

                // Registered before Open, so a browser that connects immediately can already be
                // matched to this key in ClientConnected.
                _keys[server] = key;

                server.DataReceivedEx += DataReceived;
                server.OnClientConnected += ClientConnected;
                server.OnClientDisconnected += ClientDisconnected;
                server.Open();

                if (server.IsWorking)
                {
                    _tunnels[key] = server;

                    EventsLogger.Info(this, $"Туннель {key} слушает {server.Ip}:{server.Port}");

                    return server;
                }

                // A server that did not start is fully unwound: its handlers are detached, its
                // reverse key removed and the server disposed, then its port is marked used.
                Unsubscribe(server);
                _keys.TryRemove(server, out _);
                server.Dispose();

                used.Add(port);
            }
            EventsLogger.Info(this, $"Не удалось открыть порт туннеля {key} в диапазоне {range[0]}-{maxPort}");

            return null;
        }
    }

    void Unsubscribe(Server server)
    {
        server.DataReceivedEx -= DataReceived;
        server.OnClientConnected -= ClientConnected;
        server.OnClientDisconnected -= ClientDisconnected;
    }

    void ClientConnected(object sender, ClientStream clientStream)
    {
        // Connections to a server with no key, such as one being destroyed, are ignored.
        if (clientStream == null || sender is not Server server || !_keys.TryGetValue(server, out string key))
        {
            return;
        }
        // Each browser connection gets a fresh Id, which TunnelChannel uses as the handle for
        // writes, disconnects and replies.
        var connection = new TunnelConnection(server, key, clientStream);

        _byStream[clientStream] = connection;
        _byId[connection.Id] = connection;

        EventsLogger.Info(this, $"Соединение {connection.Id} от {clientStream.Client?.Client?.RemoteEndPoint} к туннелю {key}");

        // OpenAsync is not awaited, so the callback returns at once; bytes that arrive meanwhile
        // are buffered while the state is Connecting.
        _ = OpenAsync(connection);
    }

    async Task OpenAsync(TunnelConnection connection)
    {
        try
        {
            var opened = await TunnelChannel.ConnectAsync(connection.Key, connection.Id);

            bool flush;
            bool browserClosed;

            lock (connection.Sync)
            {
                // Flushing needs three things: the channel opened, nothing (an overflow, a
                // disconnect or DestroyTunnel) moved the state away from Connecting, and the
                // browser is still connected.
                flush = opened && connection.State == TunnelConnectionState.Connecting && !connection.BrowserClosed;

                browserClosed = connection.BrowserClosed;

                connection.State = flush ? TunnelConnectionState.Open : TunnelConnectionState.Closed;

                // Buffers are written while Sync is held, so DataReceived cannot send a newer
                // chunk ahead of them; they go out in arrival order.
                if (flush)
                {
                    foreach (var buffer in connection.Pending)
                    {
                        TunnelChannel.Write(connection.Key, connection.Id, buffer);
                    }
                }
                connection.Pending.Clear();
                connection.PendingSize = 0;
            }

            if (flush)
            {
                return;
            }
            // Any outcome other than a flush drops the id on the channel, and the browser gets a
            // send shutdown unless it has already closed.
            TunnelChannel.Disconnect(connection.Key, connection.Id);

            if (!browserClosed)
            {
                ShutdownBrowserSide(connection.Stream);
            }
        }
        catch (Exception ex)
        {
            EventsLogger.Error(this, ex, "{C4A7E2B9-1D35-4F68-9E0B-7A2C6D8F3E51}");

            ShutdownBrowserSide(connection.Stream);
        }
    }

    void ClientDisconnected(object sender, ClientStream clientStream)
    {
        // Whichever caller removes the stream first performs the teardown, whether it races
        // DestroyTunnel or a second disconnect notice.
        if (clientStream == null || !_byStream.TryRemove(clientStream, out TunnelConnection connection))
        {
            return;
        }
        // Removing by key and value together means only this exact connection's id entry is
        // removed.
        _byId.TryRemove(new KeyValuePair<string, TunnelConnection>(connection.Id, connection));

        bool wasOpen;

        lock (connection.Sync)
        {
            connection.BrowserClosed = true;

            // Only an Open connection is disconnected here. One still Connecting is left to
            // OpenAsync, which sees BrowserClosed and disconnects itself.
            wasOpen = connection.State == TunnelConnectionState.Open;

            connection.State = TunnelConnectionState.Closed;
            connection.Pending.Clear();
        }

        if (wasOpen)
        {
            TunnelChannel.Disconnect(connection.Key, connection.Id);
        }
    }

    void DataReceived(Server server, ArraySegment<byte> arraySegment, ClientStream clientStream)
    {
        if (clientStream == null || !_byStream.TryGetValue(clientStream, out TunnelConnection connection))
        {
            return;
        }
        // The bytes are copied into their own array because they may stay in Pending after this
        // call returns.
        var buffer = arraySegment.AsSpan().ToArray();

        lock (connection.Sync)
        {
            switch (connection.State)
            {
                case TunnelConnectionState.Connecting:
                    // Buffering allows at most MaxPendingSize in total. For example, with 4194204
                    // bytes pending a 100-byte chunk still fits, but a 101-byte chunk does not.
                    if (connection.PendingSize + buffer.Length <= MaxPendingSize)
                    {
                        connection.Pending.Add(buffer);
                        connection.PendingSize += buffer.Length;

                        return;
                    }
                    EventsLogger.Info(this, $"Соединение {connection.Id}: браузер прислал больше {MaxPendingSize} байт до подключения профиля");

                    // On overflow the connection is marked Closed and its buffer dropped. The
                    // break leads to the browser shutdown below, and OpenAsync later sees Closed
                    // and disconnects the channel.
                    connection.State = TunnelConnectionState.Closed;
                    connection.Pending.Clear();
                    connection.PendingSize = 0;
                    break;
                case TunnelConnectionState.Closed:
                    return;
                case TunnelConnectionState.Open:
                    TunnelChannel.Write(connection.Key, connection.Id, buffer);
                    return;
            }
        }
        ShutdownBrowserSide(clientStream);
    }

    public void DestroyTunnel(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }
        Server tunnel;

        // Only the removal from _tunnels runs under _sync, and it decides which caller does the
        // teardown that follows.
        lock (_sync)
        {
            if (!_tunnels.TryRemove(key, out tunnel))
            {
                return;
            }
        }
        Unsubscribe(tunnel);

        _keys.TryRemove(tunnel, out _);

        // Connections are copied with ToArray before the loop removes entries from the same
        // dictionaries.
        foreach (var connection in _byStream.Values.Where(c => ReferenceEquals(c.Server, tunnel)).ToArray())
        {
            _byStream.TryRemove(connection.Stream, out _);
            _byId.TryRemove(connection.Id, out _);

            bool wasOpen;

            lock (connection.Sync)
            {
                // Setting BrowserClosed makes a connection still waiting in OpenAsync skip both
                // the flush and the browser shutdown; it only disconnects the channel.
                connection.BrowserClosed = true;

                wasOpen = connection.State == TunnelConnectionState.Open;

                connection.State = TunnelConnectionState.Closed;
                connection.Pending.Clear();
            }

            if (wasOpen)
            {
                TunnelChannel.Disconnect(connection.Key, connection.Id);
            }
        }
        tunnel.Dispose();

        EventsLogger.Info(this, $"Туннель {key} закрыт");
    }

    /// <summary>
    /// Снести туннели, привязанные к серверу объекта: объект уже закрыт, серверы на его портах
    /// больше никто не откроет, а браузерные соединения по ним только занимают потоки.
    /// </summary>
    /// <param name="keep">Туннели, которые объект открыл заново - их не трогает.</param>
    public void DestroyChildTunnels(string serverKey, ICollection<int> keep)
    {
        if (string.IsNullOrEmpty(serverKey))
        {
            return;
        }
        // Child keys have the form serverKey/port. With serverKey "a" and keep {5000}, "a/5000"
        // survives, while "a/5001" and any key with a non-integer suffix are destroyed; a null
        // keep destroys all of them.
        var prefix = serverKey + "/";

        // The keys are copied first because DestroyTunnel removes from _tunnels during the loop;
        // the prefix match is ordinal and case-sensitive.
        foreach (var key in _tunnels.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).ToArray())
        {
            if (keep != null && int.TryParse(key.Substring(prefix.Length), out int port) && keep.Contains(port))
            {
                continue;
            }
            DestroyTunnel(key);
        }
    }

    public Server GetTunnel(string key, bool forceCreate, bool loopbackOnly = false)
    {
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }

        // This lookup takes no lock; CreateTunnel repeats it under _sync before opening anything,
        // and it can still return null.
        if (_tunnels.TryGetValue(key, out Server tunnel))
        {
            return tunnel;
        }

        if (!forceCreate)
        {
            return null;
        }
        return CreateTunnel(key, loopbackOnly);
    }

    public int GetBrowserServerPort(string key, bool forceCreate = false, bool loopbackOnly = false)
    {
        var tunnel = GetTunnel(key, forceCreate, loopbackOnly);

        // -1 means there is no tunnel: the key was empty, none exists and creation was not asked
        // for, or opening failed.
        if (tunnel == null)
        {
            return -1;
        }
        return tunnel.Port;
    }
}
