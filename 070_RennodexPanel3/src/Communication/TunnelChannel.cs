/*
 * A SignalR hub that relays tunnel traffic between the server and panels. A panel calls Join,
 * which maps its connection to a tunnel key (a profile id or 'server:{sessionId}'), records it as
 * the key's owner and asks ServiceChannel for a tunnel port; a main panel may then add
 * child-process tunnels with OpenChildTunnel. Server code calls the static ConnectAsync, Write and
 * Disconnect, which find the owner connection by key and push Connect or ConnectTo, Data and
 * Disconnect through the hub context stored by the constructor. The panel answers with
 * ConfirmConnect, ReceiveData and ConnectionClosed, the last two surfaced as static events. All
 * state is static because SignalR creates a hub instance per call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rennodex.Converter.Logger;
using Rennodex.Panel.ProxyModel;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Connections.Features;

namespace Rennodex.Panel3.Communication
{   
    #region helper classes

    /// <summary>
    /// Result of Join: the hub connection id and the port from ServiceChannel, or -1 when no tunnel
    /// key was assigned.
    /// </summary>
    public class TunnelChannelJoinResult
    {
        public string ConnectionId { get; set; }
        public int TunnelPort { get; set; }
    }    
    #endregion

    public class TunnelChannel : Hub
    {
        /// <summary>
        /// Marks panel-session keys; SplitKey and OpenChildTunnel use it to tell them from profile
        /// keys.
        /// </summary>
        private const string ServerKeyPrefix = "server:";

        /// <summary>
        /// Ключ туннеля клиента: профиль '{profileId}', основная панель
        /// 'server:{sessionId}'; иначе туннеля нет вовсе.
        /// </summary>
        public static string TunnelKey(ServiceClientInfo info)
        {
            if (info == null)
            {
                return null;
            }

            if (!string.IsNullOrEmpty(info.ProfileId))
            {
                return info.ProfileId;
            }

            // A non-empty ProfileId wins even for Main, so such a panel gets no 'server:' key and
            // OpenChildTunnel refuses it; other categories without a profile get null.
            return info.Category == ClientCategory.Main
                ? ServerKey(info.Id)
                : null;
        }

        /// <summary>
        /// Ключ туннеля самой панели.
        /// </summary>
        public static string ServerKey(string sessionId)
        {
            // A null or empty session id gives null, which Join treats as "no tunnel".
            return String.IsNullOrEmpty(sessionId) ? null : ServerKeyPrefix + sessionId;
        }

        /// <summary>
        /// Ключ туннеля к дочернему процессу панели, слушающему порт 'port': '{serverKey}/{port}'.
        /// </summary>
        public static string ChildKey(string serverKey, int port)
        {
            // Example: ChildKey("server:s1", 5001) gives "server:s1/5001", which SplitKey turns
            // back into "server:s1" and 5001.
            return $"{serverKey}/{port}";
        }

        /// <summary>
        /// Ключ туннеля без суффикса дочернего процесса; порт процесса - в выходном аргументе.
        /// </summary>
        private static string SplitKey(string key, out int port)
        {
            port = 0;

            // Only 'server:' keys carry a port suffix; profile keys come back unchanged with port
            // 0, even if they contain '/'.
            if (key == null || !key.StartsWith(ServerKeyPrefix, StringComparison.Ordinal))
            {
                return key;
            }

            var slash = key.LastIndexOf('/');
            // Example: "server:s1" has no slash and is returned whole with port 0; "server:s1/x"
            // has a non-numeric tail, so TryParse sets port to 0 and the key is also returned
            // whole.
            if (slash < 0 || !Int32.TryParse(key.Substring(slash + 1), out port))
            {
                return key;
            }

            return key.Substring(0, slash);
        }

        // Clients ConnectionId: ServiceClientInfo
        static readonly ConcurrentDictionary<string, ServiceClientInfo> _clients = new();

        // Clients ConnectionId: tunnel key ('{profileId}' или 'server:{sessionId}' панели)
        static readonly ConcurrentDictionary<string, string> _keys = new();

        // Tunnel key: ConnectionId of the panel owning it
        static readonly ConcurrentDictionary<string, string> _ownerConnections = new();

        // Признак того, что клиент подключился через прокси, передающий
        // настоящий адрес в x-real-ip.
        static readonly ConcurrentDictionary<string, bool> _behindProxy = new();

        public TunnelChannel(IHubContext<TunnelChannel> hubContext)
        {
            // The static methods send to panels outside any hub call, so they use the injected
            // context saved here rather than a hub instance.
            HubContextProvider.Tunnel = hubContext;
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            // Runs for every connection, including keyless ones that never entered these maps;
            // TryRemove then simply finds nothing.
            _clients.TryRemove(Context.ConnectionId, out var info);
            _behindProxy.TryRemove(Context.ConnectionId, out _);

            EventsLogger.Info(this, $"Client: {info?.IpAddress}; ConnectionId: {info?.ConnectionId}; Category: {info?.Category}; disconnected");
            
            if (_keys.TryRemove(Context.ConnectionId, out var key))
            {
                // The tunnel is destroyed only if this connection still owns the key: after the
                // same key joins again from a newer connection, the owner entry points there, the
                // pair removal fails and the newer tunnel survives.
                if (_ownerConnections.TryRemove(new KeyValuePair<string, string>(key, Context.ConnectionId)))
                {
                    ServiceChannel.DestroyTunnel(key);

                    // Вместе с туннелем панели удаляются и туннели её дочерних процессов
                    ServiceChannel.DestroyChildTunnels(key, null);
                }
            }

            return base.OnDisconnectedAsync(exception);
        }
                
        public TunnelChannelJoinResult Join(ServiceClientInfo info)
        {
            var context = Context.GetHttpContext();
            // A present x-real-ip is taken as the external address and also marks the connection
            // as proxied; otherwise the socket's remote address is used.
            var realIp = context.Request.Headers["x-real-ip"].FirstOrDefault();
            var externalIp = realIp ?? context.Connection.RemoteIpAddress.ToString();
            if (String.IsNullOrEmpty(info.LocalIpAddress))
            {
                // The first X-Forwarded-For entry is used, e.g. "a, b" gives "a"; without the
                // header the address stays null.
                info.LocalIpAddress = context.Request.Headers["X-Forwarded-For"].FirstOrDefault()?.Split(",").FirstOrDefault();
            }

            info.IpAddress = externalIp;
            info.Port = context.Connection.RemotePort;
            info.ConnectionId = Context.ConnectionId;

            // Туннель создаётся только для клиента с установленным профилем
            // или для основной панели
            var key = TunnelKey(info);
            if (key == null)
            {
                EventsLogger.Info(this, $"Клиент {info.IpAddress} ({info.Category}) без профиля и сессии: туннель не создаётся");

                // Keyless clients are not recorded, so OpenChildTunnel and GetClients never see
                // them.
                return new TunnelChannelJoinResult
                {
                    ConnectionId = Context.ConnectionId,
                    TunnelPort = -1
                };
            }

            var behindProxy = !String.IsNullOrEmpty(realIp);

            _clients[Context.ConnectionId] = info;
            _keys[Context.ConnectionId] = key;
            _behindProxy[Context.ConnectionId] = behindProxy;
            // Overwrites any earlier owner of the same key, so ConnectAsync and Write then go to
            // this newest connection.
            _ownerConnections[key] = Context.ConnectionId;

            var sb = new System.Text.StringBuilder();
            sb.AppendLine("Joined Client");
            sb.AppendLine($"SessionId     : {info.Id}");
            sb.AppendLine($"ConnectionID  : {info.ConnectionId}");
            sb.AppendLine($"Version       : {info.Version}");
            sb.AppendLine($"Address       : {info.IpAddress}:{info.Port}");
            sb.AppendLine($"LocalIpAddress: {info.LocalIpAddress}");
            sb.AppendLine($"Category      : {info.Category}");
            sb.AppendLine($"UserId        : {info.UserId}");
            sb.AppendLine($"TunnelKey     : {key}");
            sb.AppendLine($"Transport     : {Context.Features.Get<IHttpTransportFeature>()?.TransportType}");

            EventsLogger.Info(this, sb.ToString());

            return new TunnelChannelJoinResult
            {
                ConnectionId = Context.ConnectionId,
                TunnelPort = ServiceChannel.GetTunnelPort(key, true, behindProxy)
            };
        }

        /// <summary>
        /// Создает туннель к дочернему процессу панели, запущенному на порту 'port'.
        /// <c>alive</c> - порты локальных процессов, остальные дочерние туннели удаляются
        /// </summary>
        public int OpenChildTunnel(int port, int[] alive)
        {
            // Only a connection that joined with a 'server:' key may open child tunnels; a profile
            // key, an unjoined connection or a non-positive port returns -1 without touching any
            // tunnel.
            if (port <= 0 ||
                !_keys.TryGetValue(Context.ConnectionId, out var serverKey) ||
                !serverKey.StartsWith(ServerKeyPrefix, StringComparison.Ordinal))
            {
                return -1;
            }

            // Перед созданием нового туннеля убираются туннели завершившихся процессов
            ServiceChannel.DestroyChildTunnels(serverKey, alive);

            // Child tunnels reuse the proxy flag recorded at Join; a missing entry counts as not
            // proxied.
            var behindProxy = _behindProxy.TryGetValue(Context.ConnectionId, out var proxied) && proxied;

            return ServiceChannel.GetTunnelPort(ChildKey(serverKey, port), true, behindProxy);
        }

        public static IEnumerable<ServiceClientInfo> GetClients()
        {
            // Only profile clients are listed, so session-keyed main panels are left out; ToArray
            // takes a snapshot that later joins or disconnects do not change.
            return _clients.Values
                .Where(c => !String.IsNullOrEmpty(c.ProfileId))
                .ToArray();
        }
        
        /// <summary>
        /// How long ConnectAsync waits for the panel's ConfirmConnect.
        /// </summary>
        static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(5);

        // Ответы панелей на просьбы ConnectAsync
        static readonly ConcurrentDictionary<string, TaskCompletionSource<string>> _connectWaiters = new();

        // Туннель и дочерние туннели панели принадлежат одному соединению панели
        private static string GetConnectionId(string key)
        {
            // Child keys resolve to their panel's connection: "server:s1/5001" looks up
            // "server:s1". Null when that key has no joined owner.
            var sessionKey = SplitKey(key, out _);

            if (String.IsNullOrEmpty(sessionKey) ||
                !_ownerConnections.TryGetValue(sessionKey, out var connectionId))
            {
                return null;
            }

            return connectionId;
        }

        /// <summary>
        /// Просит панель с ключом туннеля <paramref name="key"/> открыть туннель. С суффиксом
        /// '{key}/{port}' панель подключается к своему дочернему процессу, слушающему этот порт.
        /// Возвращает false, если панель туннель не открыла либо не ответила вовремя.
        /// </summary>
        public static async Task<bool> ConnectAsync(string key, string id)
        {
            String connectionId;            
            if ((connectionId = GetConnectionId(key)) == null)
            {
                EventsLogger.Info(nameof(TunnelChannel), $"Подключение {id} не состоялось: владелец туннеля {key} не подключён к туннельному каналу");
                return false;
            }

            // Port is 0 for profile and plain panel keys, so only child keys produce ConnectTo.
            SplitKey(key, out var port);

            // Registered under id before the message goes out, so an early ConfirmConnect finds
            // it. With asynchronous continuations, the rest of this method does not run inside the
            // ConfirmConnect hub call. A second call with the same id replaces this waiter.
            var waiter = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            _connectWaiters[id] = waiter;

            try
            {
                var proxy = HubContextProvider.Tunnel.Clients.Client(connectionId);
                if (port > 0)
                {
                    await proxy.SendAsync("ConnectTo", id, port);
                }
                else
                {
                    await proxy.SendAsync("Connect", id);
                }

                // The delay is not cancelled when the answer wins; it just runs out.
                var any = await Task.WhenAny(waiter.Task, Task.Delay(ConnectTimeout));
                if (any != waiter.Task)
                {
                    EventsLogger.Info(nameof(TunnelChannel), $"Подключение {id} не состоялось: клиент туннеля {key} не ответил за {ConnectTimeout.TotalSeconds} с");
                    return false;
                }
                
                string error;
                // An empty answer means the panel opened the tunnel; any other text is its refusal
                // reason.
                if (!String.IsNullOrEmpty(error = waiter.Task.Result))
                {
                    EventsLogger.Info(nameof(TunnelChannel), $"Подключение {id} не состоялось. " + error);
                    return false;
                }

                EventsLogger.Info(nameof(TunnelChannel), $"Подключение туннеля {key} с идентификатором {id} установлено");
                return true;
            }
            catch (Exception ex)
            {
                // Send failures and any other exception are logged and reported as false.
                EventsLogger.Error(nameof(TunnelChannel), ex, "{6D1F8B23-4C7A-4E95-B0A2-8E3D5F9C1A76}");
                return false;
            }
            finally
            {
                // Removes the entry only if it is still this call's waiter, so a newer call with
                // the same id keeps its own.
                _connectWaiters.TryRemove(new KeyValuePair<string, TaskCompletionSource<string>>(id, waiter));
            }
        }

        /// <summary>
        /// Панель сообщает, открыла ли она туннель по просьбе ConnectAsync.
        /// <c>result</c> - причина отказа либо пустая строка, если туннель создан.
        /// </summary>
        public void ConfirmConnect(string id, string result)
        {
            // An id with no waiter (timed out or finished) is ignored; a null result is stored as
            // empty, which ConnectAsync reads as success.
            if (_connectWaiters.TryGetValue(id, out var waiter))
            {
                waiter.TrySetResult(result ?? "");
            }
        }

        /// <summary>
        /// Подтверждение закрытия туннеля панелью; ответа сервер не ждёт.
        /// </summary>
        public void ConfirmDisconnect(string id, string result)
        {
        }

        /// <summary>
        /// Просит панель закрыть туннель
        /// </summary>
        public static void Disconnect(string key, string id)
        {
            String connectionId;            
            if ((connectionId = GetConnectionId(key)) == null)
            {
                return;
            }
            
            var proxy = HubContextProvider.Tunnel.Clients.Client(connectionId);            
            // Not awaited: the method returns before the panel gets the request, and an unknown
            // key does nothing.
            proxy.SendAsync("Disconnect", id);
        }

        /// <summary>
        /// Raised synchronously inside the hub call whenever a panel sends bytes for tunnel id.
        /// </summary>
        public static event Action<string, byte[]> DataReceived;

        public void ReceiveData(string id, byte[] data)
        {
            DataReceived?.Invoke(id, data);
        }

        /// <summary>
        /// Raised when the panel reports that the local side of tunnel id has closed.
        /// </summary>
        public static event Action<string> ConnectionClosedReceived;

        public void ConnectionClosed(string id)
        {
            ConnectionClosedReceived?.Invoke(id);
        }

        public static void Write(string key, string id, byte[] data)
        {
            String connectionId;            
            if ((connectionId = GetConnectionId(key)) == null)
            {
                return;
            }
                        
            var proxy = HubContextProvider.Tunnel.Clients.Client(connectionId);            
            // Not awaited; data for a key without a joined owner is dropped.
            proxy.SendAsync("Data", id, data);
        }
    }
}
