/*
 * Provides a WebSocket echo test at /testwebsocket. A request that is not a WebSocket upgrade gets
 * status 400. Otherwise the socket is accepted, logged and handed to Echo, which replies to each
 * received chunk with the text behind a fixed greeting. When the peer sends a close frame, the
 * loop stops and the server completes the close handshake. The using block then disposes the
 * socket.
 */
using Rennodex.GlobalError.Storage;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;

namespace Rennodex.Panel3.Controllers
{
    [ApiController]
    public class WebSocketController : ControllerBase
    {
        private readonly ILogger<WebSocketController> _logger;

        public WebSocketController(ILogger<WebSocketController> logger)
        {
            _logger = logger;
        }

        [HttpGet("/testwebsocket")]
        public async Task Get()
        {
            if (HttpContext.WebSockets.IsWebSocketRequest)
            {
                using (var webSocket = await HttpContext.WebSockets.AcceptWebSocketAsync())
                {
                    _logger.Log(LogLevel.Information, "WebSocket connection established");
                    await Echo(webSocket);
                }
            }
            else
            {
                HttpContext.Response.StatusCode = 400;
            }
        }

        private async Task Echo(WebSocket webSocket)
        {
            // 4096 bytes per receive; a longer message arrives over several receives, and each
            // chunk is echoed as its own fragment.
            var buffer = new byte[1024 * 4];
            // CancellationToken.None sets no timeout, so the loop runs until the peer closes or a
            // socket call throws.
            WebSocketReceiveResult receiveResult = await webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), System.Threading.CancellationToken.None);

            while (!receiveResult.CloseStatus.HasValue)
            {
                var bufferMessage = Encoding.UTF8.GetBytes("Server: Hello. You said: " + Encoding.UTF8.GetString(buffer, 0, receiveResult.Count));
                // The reply keeps the received message type and EndOfMessage flag, so fragment
                // boundaries match what the peer sent.
                await webSocket.SendAsync(new ArraySegment<byte>(bufferMessage, 0, bufferMessage.Length), receiveResult.MessageType, receiveResult.EndOfMessage, System.Threading.CancellationToken.None);
                receiveResult = await webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), System.Threading.CancellationToken.None);
            }
            // Answers the close with the peer's own status and description.
            await webSocket.CloseAsync(receiveResult.CloseStatus.Value, receiveResult.CloseStatusDescription, System.Threading.CancellationToken.None);
        }
    }
}
