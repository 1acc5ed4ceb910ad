using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Rennodex.Panel.Common.Communication;

namespace Rennodex.Panel3.Helpers;

/// <summary>
/// TCP proxy of one device for several clients: it listens on a local port for up to MaxClients
/// clients and keeps one connection to the device (re-established while it runs). What the device
/// sends goes to every client; what a client sends goes to the device, unless the clientReverse
/// filter takes it, in which case it goes back to the other clients instead (as FramedProxy does).
/// </summary>
internal sealed class ReverseTcpProxy : IAsyncDisposable
{
    /// <summary>
    /// This is the pause after a failed attempt and after a lost link before connecting again.
    /// </summary>
    private static readonly TimeSpan ReconnectInterval = TimeSpan.FromSeconds(2);

    private readonly IPEndPoint _listen;
    private readonly IPEndPoint _target;
    private readonly Func<ClientReverseArgs, bool>? _clientReverse;
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Each client has its own write lock, so writes to one client never interleave. A slow client
    /// holds up only its own lock.
    /// </summary>
    private readonly ConcurrentDictionary<TcpClient, SemaphoreSlim> _clients = new();
    /// <summary>
    /// Writes to the device come from every client loop and from outside callers, and this lock
    /// serializes them.
    /// </summary>
    private readonly SemaphoreSlim _backendWrite = new(1, 1);
    private TcpListener? _listener;
    private TcpClient? _backend;
    private Task _accepting = Task.CompletedTask;
    private Task _backendLoop = Task.CompletedTask;

    public ReverseTcpProxy(IPEndPoint listen, IPEndPoint target, int maxClients, Func<ClientReverseArgs, bool>? clientReverse = null)
    {
        _listen = listen;
        _target = target;
        MaxClients = maxClients;
        _clientReverse = clientReverse;
    }

    public int MaxClients { get; }

    public bool IsRunning => _listener != null && !_cts.IsCancellationRequested;

    /// <summary>
    /// Connected reflects the last socket operation, not a live check of the device.
    /// </summary>
    public bool BackendConnected => _backend?.Connected == true;

    public int ClientCount => _clients.Count;

    public event Action<string>? Log;

    /// <summary>A client connected or left, or the link to the device went up or down.</summary>
    public event Action? StateChanged;

    /// <summary>Binds the listening port; a busy port throws SocketException.</summary>
    public void Start()
    {
        var listener = new TcpListener(_listen);
        listener.Start();
        _listener = listener;
        _accepting = AcceptLoop(listener, _cts.Token);
        _backendLoop = BackendLoop(_cts.Token);
    }

    /// <summary>
    /// With no device link the frame is dropped, not queued, and the result is false.
    /// </summary>
    public async Task<bool> SendToBackendAsync(byte[] frame)
    {
        // This is a snapshot, so a reconnect that replaces _backend mid-call does not switch the
        // socket being written.
        var backend = _backend;
        if (backend is not { Connected: true })
            return false;
        await _backendWrite.WaitAsync(_cts.Token).ConfigureAwait(false);
        try
        {
            await backend.GetStream().WriteAsync(frame, _cts.Token).ConfigureAwait(false);
            return true;
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException)
        {
            return false;
        }
        finally
        {
            _backendWrite.Release();
        }
    }

    private async Task AcceptLoop(TcpListener listener, CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync(token).ConfigureAwait(false);
            }
            catch (Exception) when (token.IsCancellationRequested)
            {
                return;
            }
            catch (SocketException e)
            {
                Log?.Invoke("Accept: " + e.Message);
                continue;
            }

            // The limit is checked after the client is accepted. An extra client is connected and
            // then closed at once, not refused.
            if (_clients.Count >= MaxClients)
            {
                Log?.Invoke($"Клиент {client.Client.RemoteEndPoint} отклонён: уже {MaxClients} клиентов");
                client.Dispose();
                continue;
            }

            _clients[client] = new SemaphoreSlim(1, 1);
            Log?.Invoke($"Клиент подключился: {client.Client.RemoteEndPoint}");
            StateChanged?.Invoke();
            // This is not awaited. Each client reads on its own task and removes itself when it
            // ends.
            _ = ClientLoop(client, token);
        }
    }

    private async Task ClientLoop(TcpClient client, CancellationToken token)
    {
        var buffer = new byte[8192];
        var endPoint = client.Client.RemoteEndPoint;
        try
        {
            var stream = client.GetStream();
            int count;
            while ((count = await stream.ReadAsync(buffer, token).ConfigureAwait(false)) > 0)
            {
                // The data is copied because the buffer is reused by the next read while the bytes
                // may still be going out.
                var data = buffer.AsMemory(0, count).ToArray();
                // When the filter returns true, the bytes go to the other clients, not back to the
                // sender, and never reach the device.
                if (_clientReverse != null && _clientReverse(new ClientReverseArgs { Data = data }))
                    await WriteToClients(data, except: client).ConfigureAwait(false);
                else
                    await SendToBackendAsync(data).ConfigureAwait(false);
            }
        }
        catch (Exception e) when (e is IOException or SocketException or OperationCanceledException or ObjectDisposedException)
        {
        }
        finally
        {
            if (_clients.TryRemove(client, out var sync))
                sync.Dispose();
            client.Dispose();
            // During shutdown, departures are neither logged nor signalled.
            if (!token.IsCancellationRequested)
            {
                Log?.Invoke($"Клиент отключился: {endPoint}");
                StateChanged?.Invoke();
            }
        }
    }

    private async Task BackendLoop(CancellationToken token)
    {
        var buffer = new byte[8192];
        while (!token.IsCancellationRequested)
        {
            // A new TcpClient is created for every attempt, and a failed one is not reused.
            var backend = new TcpClient();
            try
            {
                await backend.ConnectAsync(_target, token).ConfigureAwait(false);
                // The client is published only after the connect completes, so BackendConnected
                // and SendToBackendAsync never see an attempt in progress.
                _backend = backend;
                Log?.Invoke($"Связь с прибором {_target} установлена");
                StateChanged?.Invoke();

                var stream = backend.GetStream();
                int count;
                while ((count = await stream.ReadAsync(buffer, token).ConfigureAwait(false)) > 0)
                    await WriteToClients(buffer.AsMemory(0, count).ToArray(), except: null).ConfigureAwait(false);
            }
            catch (Exception e) when (e is IOException or SocketException or OperationCanceledException or ObjectDisposedException)
            {
            }

            // This tells a lost link from a failed attempt. "Lost" is logged once per established
            // link, and failed attempts every 2 s stay silent.
            var wasConnected = ReferenceEquals(_backend, backend);
            _backend = null;
            backend.Dispose();
            if (token.IsCancellationRequested)
                return;
            if (wasConnected)
            {
                Log?.Invoke($"Связь с прибором {_target} потеряна");
                StateChanged?.Invoke();
            }

            try
            {
                await Task.Delay(ReconnectInterval, token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }

    private async Task WriteToClients(byte[] data, TcpClient? except)
    {
        // The snapshot lets clients join or leave while a write is in progress.
        foreach (var (client, sync) in _clients.ToArray())
        {
            if (ReferenceEquals(client, except))
                continue;
            try
            {
                await sync.WaitAsync(_cts.Token).ConfigureAwait(false);
                try
                {
                    await client.GetStream().WriteAsync(data, _cts.Token).ConfigureAwait(false);
                }
                finally
                {
                    sync.Release();
                }
            }
            catch (Exception e) when (e is IOException or SocketException or OperationCanceledException or ObjectDisposedException)
            {
                // The client's own read loop notices the broken connection and removes it.
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Cancelling first makes the loops treat the errors that follow as shutdown, which skips
        // their logs and events.
        _cts.Cancel();
        _listener?.Stop();
        _backend?.Dispose();
        // Disposing the sockets ends the client read loops. Those loops are not awaited.
        foreach (var client in _clients.Keys)
            client.Dispose();
        try
        {
            await Task.WhenAll(_accepting, _backendLoop).ConfigureAwait(false);
        }
        catch (Exception)
        {
        }
        _clients.Clear();
    }
}
