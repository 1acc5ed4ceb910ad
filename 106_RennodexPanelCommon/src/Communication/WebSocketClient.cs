/*
 * Keeps one WebSocket connection and raises each whole received message as one data chunk. Connect
 * builds the address with GetUri, waits up to 3 seconds, then stores the socket with SetLink, runs
 * onConnected and raises Connected. A background thread joins message fragments in a MemoryStream
 * and raises each complete message. It stops on a close message or any failure and passes the
 * socket to Drop. Write sends each segment as one final binary message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Threading;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Common.Communication
{
    /// <summary>
    /// WebSocket link to Url, or to ws://IpAddress:Port/ when Url is not set. Each whole message
    /// received is raised as one data chunk.
    /// </summary>
    public class WebSocketClient : Client
    {
        /// <summary>
        /// Milliseconds after which the token cancels ConnectAsync.
        /// </summary>
        private const int ConnectTimeout = 3000;

        private readonly Action<Client> _onConnected;

        /// <summary>
        /// onConnected is called each time the link comes up, before Connected is raised.
        /// </summary>
        public WebSocketClient(Action<Client> onConnected)
        {
            _onConnected = onConnected;
        }

        public string Url { get; set; }

        public IPAddress IpAddress { get; set; } = IPAddress.Loopback;

        public int Port { get; set; }

        /// <summary>
        /// Query parameters added to the address on each connection.
        /// </summary>
        public Func<Dictionary<string, string>> ParamsGetter { get; set; }

        /// <summary>
        /// Only the Open state counts; closing or aborted sockets report false.
        /// </summary>
        public override bool IsConnected => GetLink<ClientWebSocket>()?.State == WebSocketState.Open;

        private Uri GetUri()
        {
            var address = Url ?? $"ws://{IpAddress}:{Port}/";
            // Called on each connect, so the parameters can differ between reconnections.
            var parameters = ParamsGetter?.Invoke();
            if (parameters == null || parameters.Count == 0)
            {
                return new Uri(address);
            }

            var query = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            return new Uri(address + (address.Contains("?") ? "&" : "?") + query);
        }

        protected override bool Connect()
        {
            var socket = new ClientWebSocket();
            try
            {
                using (var timeout = new CancellationTokenSource(ConnectTimeout))
                {
                    // A failed or cancelled connect surfaces as an AggregateException; errors from
                    // GetUri, such as a malformed address, are caught here too.
                    socket.ConnectAsync(GetUri(), timeout.Token).Wait();
                }
            }
            catch (Exception e)
            {
                socket.Dispose();
                EventsLogger.Debug(this, $"No connection to {this}: {e.GetBaseException().Message}");
                return false;
            }

            // Same order as in ClientTcp: link, callback, Connected, then reading, so no data is
            // raised before Connected.
            SetLink(socket);

            _onConnected?.Invoke(this);
            RaiseConnected();
            new Thread(() => ReadWork(socket)) { IsBackground = true, Name = "WebSocketClient " + this }.Start();
            return true;
        }

        private void ReadWork(ClientWebSocket socket)
        {
            var buffer = new byte[64 * 1024];
            // Collects the fragments of one message; reused and cleared after each whole message.
            var message = new MemoryStream();
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    // Blocks with no cancellation, so reading ends only on a close message, a
                    // socket state change or an exception.
                    var result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }

                    // Text and binary messages are both appended as raw bytes.
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        // The segment points into the MemoryStream's own buffer, reused once
                        // SetLength clears it, so handlers must copy what they keep.
                        RaiseDataReceived(new ArraySegment<byte>(message.GetBuffer(), 0, (int)message.Length));
                        message.SetLength(0);
                    }
                }
            }
            catch (Exception e)
            {
                EventsLogger.Debug(this, $"Reading from {this} stopped: {e.GetBaseException().Message}");
            }

            // Reached both after a close message and after an error.
            Drop(socket);
        }

        public override void Write(ArraySegment<byte> data)
        {
            var socket = GetLink<ClientWebSocket>();
            if (socket == null || socket.State != WebSocketState.Open || data.Array == null)
            {
                return;
            }

            // The whole segment goes as one binary message marked final; Wait blocks until it is
            // sent.
            WriteTo(socket, () => socket.SendAsync(data, WebSocketMessageType.Binary, true, CancellationToken.None).Wait());
        }

        public override string ToString()
        {
            // Names the link in logs and in the reading thread's name.
            return Url ?? $"{IpAddress}:{Port}";
        }
    }
}
