/*
 * Keeps a SignalR hub connection up in the background and lets subclasses call hub methods through
 * it. Open starts a single GuardConnection task, guarded by _sync and _stop. That task starts the
 * connection whenever it is disconnected and retries every three seconds until its token is
 * cancelled. Close cancels that token first and then stops the connection, so the loop ends
 * instead of reconnecting. Dispose also releases the connection for good. Connected is raised
 * after each successful start, and Disconnected comes from the connection's Closed event.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Common.Communication
{
    /// <summary>
    /// Client of a SignalR hub at Url. Open keeps the connection up: it connects, and after a drop
    /// or a failed attempt tries again every ReconnectInterval until Close.
    /// </summary>
    public class SignalClient
    {
        private static readonly TimeSpan ReconnectInterval = TimeSpan.FromSeconds(3);

        private readonly object _sync = new object();
        /// <summary>
        /// Non-null exactly while Open is in force; Close sets it back to null, so a later Open
        /// starts a fresh guard task with a new token.
        /// </summary>
        private CancellationTokenSource _stop;

        public SignalClient(string url)
            : this(url, HttpTransportType.WebSockets | HttpTransportType.ServerSentEvents | HttpTransportType.LongPolling, false)
        {
        }

        /// <summary>
        /// skipNegotiation goes straight to the WebSocket; it needs transports to be WebSockets
        /// alone.
        /// </summary>
        public SignalClient(string url, HttpTransportType transports, bool skipNegotiation)
        {
            Url = url;
            Connection = new HubConnectionBuilder()
                .WithUrl(url, transports, options => options.SkipNegotiation = skipNegotiation)
                .Build();
            // Closed fires on every drop, including one caused by Close, so Disconnected is raised
            // then too.
            Connection.Closed += ConnectionClosed;
        }

        protected HubConnection Connection { get; }

        public string Url { get; }

        public bool IsConnected => Connection.State == HubConnectionState.Connected;

        /// <summary>
        /// Raised on each (re)connection.
        /// </summary>
        public event Action<SignalClient> Connected;

        public event Action<SignalClient> Disconnected;

        public void Open()
        {
            lock (_sync)
            {
                // A second Open while one is in force does nothing, so only one guard task runs
                // per open.
                if (_stop != null)
                {
                    return;
                }

                _stop = new CancellationTokenSource();
                var token = _stop.Token;
                Task.Run(() => GuardConnection(token));
            }
        }

        public async Task Close()
        {
            lock (_sync)
            {
                // Cancelling before StopAsync makes the guard loop exit rather than start the
                // stopped connection again.
                _stop?.Cancel();
                _stop = null;
            }

            await Connection.StopAsync();
        }

        /// <summary>
        /// Closes the connection and releases it; the client cannot be opened again.
        /// </summary>
        public async Task Dispose()
        {
            await Close();
            await Connection.DisposeAsync();
        }

        protected virtual void OnConnected()
        {
            Connected?.Invoke(this);
        }

        protected async Task<T> Invoke<T>(string method, params object[] args)
        {
            return await Connection.InvokeCoreAsync<T>(method, args);
        }

        /// <summary>
        /// Name of the calling method, which the wrappers use as the hub method name.
        /// </summary>
        protected static string GetCurrentMethod([CallerMemberName] string methodName = null)
        {
            // With no argument the compiler fills in the caller's name, e.g. a wrapper method
            // named GetStatus gets "GetStatus".
            return methodName;
        }

        private async Task GuardConnection(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // Connecting and Reconnecting states are left alone; only a fully disconnected
                // connection is started.
                if (Connection.State == HubConnectionState.Disconnected)
                {
                    try
                    {
                        await Connection.StartAsync(token);
                        OnConnected();
                    }
                    catch (OperationCanceledException) when (token.IsCancellationRequested)
                    {
                        // Only a cancellation caused by Close ends the loop here; other failures
                        // are logged below and retried after the pause.
                        return;
                    }
                    catch (Exception e)
                    {
                        EventsLogger.Debug(this, $"No connection to {Url}: {e.GetBaseException().Message}");
                    }
                }

                try
                {
                    // The token lets Close end this wait at once instead of after up to three
                    // seconds.
                    await Task.Delay(ReconnectInterval, token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }

        private Task ConnectionClosed(Exception exception)
        {
            // A null exception means the connection was closed deliberately, for example by Close,
            // so nothing is logged.
            if (exception != null)
            {
                EventsLogger.Info(this, $"Connection to {Url} lost: {exception.Message}");
            }

            Disconnected?.Invoke(this);
            return Task.CompletedTask;
        }
    }
}
