/*
 * Runs on the panel side of the tunnel hub. The server's Connect or ConnectTo makes it open a
 * loopback ClientTcp to the panel's listen port or to a child process port, kept in two maps (id
 * to client, client to id), then answer with ConfirmConnect. Data messages are written to that
 * client, and bytes it receives go back as ReceiveData. A tunnel ends by the server's Disconnect,
 * by the local side closing (reported as ConnectionClosed) or by loss of the hub connection, which
 * closes all of them; whichever path removes the id first releases the client.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel3.Helpers;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;

namespace Rennodex.Panel3.Communication
{
    /// <summary>
    /// Клиент туннельного канала. По просьбе сервера открывает локальное подключение
    /// к процессу панели и передает данные через сервер.
    /// </summary>
    public class TunnelChannelClient : SignalClient
    {
        /// <summary>
        /// Tunnel id to its local connection. Every path removes entries with TryRemove, so only
        /// the path that succeeds releases the client.
        /// </summary>
        private readonly ConcurrentDictionary<string, ClientTcp> _clients = new();
        /// <summary>
        /// Reverse map keyed by Client, the type the data event passes; Release clears the entry.
        /// </summary>
        private readonly ConcurrentDictionary<Client, string> _ids = new();

        /// <summary>
        /// Порт туннеля, назначенный сервером. -1 - порт не назначен.
        /// </summary>
        public int TunnelPort { get; set; } = -1;

        /// <summary>
        /// Время, в течение которого панель повторяет попытку локального подключения
        /// </summary>
        private static readonly TimeSpan LocalConnectTimeout = TimeSpan.FromSeconds(3);

        public TunnelChannelClient(string url) : base(url, HttpTransportType.WebSockets | HttpTransportType.ServerSentEvents, false)
        {
            // Names must match those TunnelChannel sends: Connect, ConnectTo, Disconnect and Data.
            Connection.On<string>("Connect", OnConnect);
            Connection.On<string, int>("ConnectTo", OnConnectTo);
            Connection.On<string>("Disconnect", OnDisconnect);
            Connection.On<string, byte[]>("Data", OnData);

            Disconnected += _ =>
            {
                // При потере связи с сервером порт туннеля сбрасывается,
                // а локальные подключения закрываются
                TunnelPort = -1;

                ReleaseAll();
            };
        }

        /// <summary>
        /// Закрывает все активные туннели: с сервером связь потеряна, и локальные
        /// процессы не должны остаться с бесхозными подключениями
        /// </summary>
        private void ReleaseAll()
        {
            // ConcurrentDictionary allows removal during enumeration; TryRemove skips ids another
            // path released meanwhile.
            foreach (var id in _clients.Keys)
            {
                if (_clients.TryRemove(id, out var client))
                {
                    Release(client);
                }
            }
        }

        private Task OnData(string id, byte[] data)
        {
            if (_clients.TryGetValue(id, out var client))
            {
                // Data for an unknown or already closed id is dropped.
                client.Write(new ArraySegment<byte>(data));
            }

            return Task.CompletedTask;
        }

        private Task OnDisconnect(string id)
        {
            if (_clients.TryRemove(id, out var client))
            {
                Release(client);

                EventsLogger.Info(this, "Туннель id: " + id + " закрыт");
            }

            return Task.CompletedTask;
        }

        private Task OnConnect(string id)
        {
            EventsLogger.Info(this, "Создаю туннель id: " + id);

            // Connecting can retry for about 3 s, so it runs in the background and the handler
            // returns at once; the result reaches the server through Confirm.
            _ = Task.Run(() => ConnectLocal(id, PanelActivator.ListenPort));

            return Task.CompletedTask;
        }

        private Task OnConnectTo(string id, int port)
        {
            EventsLogger.Info(this, $"Создаю туннель id: {id} к дочернему процессу на порту {port}");

            // Подключаться можно только к порту дочернего процесса панели
            if (ChildProcessHelper.GetPorts().Contains(port))
            {
                _ = Task.Run(() => ConnectLocal(id, port));
            }
            else
            {
                // The reason text reaches ConnectAsync on the server, which logs it and returns
                // false.
                _ = Task.Run(() => Confirm(id, $"Port {port} is not a child process port"));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Открывает локальное подключение туннеля к процессу на <paramref name="port"/>
        /// и сообщает серверу результат.
        /// </summary>
        private async Task ConnectLocal(string id, int port)
        {
            var error = "";
            try
            {
                // Ports outside 1..65535 are refused with a message, without any attempt.
                if (port <= 0 || port > 65535)
                {
                    error = $"Invalid local port {port}";
                }
                else if (!_clients.ContainsKey(id))
                {
                    var client = new ClientTcp(_ => { })
                    {
                        Port = port,
                        Ip = System.Net.IPAddress.Loopback,
                    };
                    client.DataReceived2 += ClientDataReceived;
                    client.Disconnected += ClientDisconnected;

                    // Registered before connecting so OpenLocal's ownership checks work and a
                    // Disconnect during the attempt stops the retries.
                    _ids[client] = id;
                    _clients[id] = client;

                    if (!await OpenLocal(id, client))
                    {
                        // Pair removal leaves the map alone if the id now belongs to another
                        // client.
                        _clients.TryRemove(new KeyValuePair<string, ClientTcp>(id, client));
                        Release(client);

                        error = "Connection failed!";
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                EventsLogger.Error(this, ex, "{3C0D6A51-8E2B-4F7C-9A14-6B5E2D7F0C83}");
            }

            // Confirm is attempted in every case, with an empty string for success.
            await Confirm(id, error);
        }

        private async Task Confirm(string id, string error)
        {
            try
            {
                // A failed send is only logged; the server then waits out its timeout.
                await Connection.SendAsync("ConfirmConnect", id, error);

                EventsLogger.Info(this, string.IsNullOrEmpty(error)
                    ? "Туннель id: " + id + " создан"
                    : "Туннель id: " + id + " не создан. " + error);
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{9F4B2E07-1C6D-4A83-B5E9-0D7A3C1F6E42}");
            }
        }

        /// <summary>
        /// Подключается к локальному процессу, повторяя попытку до истечения
        /// <see cref="LocalConnectTimeout"/>, пока туннель обслуживается этим клиентом.
        /// </summary>
        private async Task<bool> OpenLocal(string id, ClientTcp client)
        {
            // Example: with the 3 s limit and 50 ms pauses the loop makes roughly 60 attempts at
            // most, fewer when OpenSync is slow; the deadline is checked after each failed
            // attempt, so at least one attempt always runs.
            DateTime deadline = (DateTime.UtcNow + LocalConnectTimeout);

            // Also stops once the id is removed or taken by another client, e.g. after a server
            // Disconnect.
            while (IsOwned(id, client))
            {
                if (client.OpenSync() && client.IsConnected)
                {
                    // Туннель мог быть закрыт, пока шло подключение
                    return IsOwned(id, client);
                }

                if (DateTime.UtcNow >= deadline)
                {
                    return false;
                }

                await Task.Delay(50);
            }

            return false;
        }

        /// <summary>
        /// Туннель <paramref name="id"/> всё ещё обслуживается клиентом <paramref name="client"/>.
        /// </summary>
        private bool IsOwned(string id, ClientTcp client)
        {
            // Reference comparison, so a new client under the same id does not count as this one.
            return _clients.TryGetValue(id, out var t) && ReferenceEquals(t, client);
        }

        /// <summary>
        /// Локальный процесс закрыл подключение: туннель удаляется, сервер уведомляется.
        /// </summary>
        private void ClientDisconnected(object sender, EventArgs e)
        {
            if (sender is not ClientTcp client ||
                !_ids.TryGetValue(client, out var id))
            {
                return;
            }

            // Succeeds only if this client is still mapped to id; when OnDisconnect or ReleaseAll
            // got there first, they released it and the server is not notified.
            if (!_clients.TryRemove(new KeyValuePair<string, ClientTcp>(id, client)))
            {
                return;
            }

            Release(client);

            EventsLogger.Info(this, "Локальный сервер закрыл туннель id: " + id);

            try
            {
                // Blocks until ConnectionClosed is sent, which makes the server raise
                // ConnectionClosedReceived.
                Connection.SendAsync("ConnectionClosed", id).Wait();
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{B27E5C94-3A1F-4D68-8C0B-7E9F2A6D1354}");
            }
        }

        private void Release(ClientTcp client)
        {
            // Handlers are detached before Close, so events raised while closing no longer reach
            // this class.
            client.DataReceived2 -= ClientDataReceived;
            client.Disconnected -= ClientDisconnected;
            _ids.TryRemove(client, out _);

            client.Close();
        }

        private void ClientDataReceived(Client client, ArraySegment<byte> data)
        {
            if (!_ids.TryGetValue(client, out var id))
            {
                EventsLogger.Info(this, "Данные от клиента, который уже не обслуживает туннель");
                return;
            }

            // The hub method takes a byte array, so exactly the segment's bytes are copied out.
            SendData(id, data.AsSpan().ToArray());
        }

        public void SendData(string id, byte[] data)
        {
            // Blocks the caller until the send completes; a failed send throws from here into the
            // data event handler.
            Connection.SendAsync("ReceiveData", id, data).Wait();
        }

        public async Task<TunnelChannelJoinResult> Join(ServiceClientInfo info, string url)
        {
            // Set even when the call returns null; the server keeps a non-empty value instead of
            // reading X-Forwarded-For.
            info.LocalIpAddress = LocalIpHelper.GetLocalIpFor(url);

            if (Connection.State != HubConnectionState.Connected)
            {
                return null;
            }

            // The returned TunnelPort is not stored in this class's TunnelPort property here.
            return await Connection.InvokeAsync<TunnelChannelJoinResult>("Join", info);
        }

        /// <summary>
        /// Просит сервер открыть туннель к дочернему процессу панели на порту
        /// <paramref name="port"/>. <paramref name="alive"/> -
        /// порты локальных процессов панели, остальные дочерние туннели сервер удаляет.
        /// </summary>
        public async Task<int> OpenChildTunnel(int port, int[] alive)
        {
            if (Connection.State != HubConnectionState.Connected)
            {
                return -1;
            }

            try
            {
                return await Connection.InvokeAsync<int>("OpenChildTunnel", port, alive);
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, "{4E7B1C92-6A3D-4F85-B0E2-9C5D8A1F3B67}");
            }

            // -1 covers a refusal by the server as well as a failed call.
            return -1;
        }
    }
}
