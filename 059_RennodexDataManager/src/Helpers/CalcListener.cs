/*
 * Opens a WebSocket connection on construction and turns incoming JSON frames whose type is
 * "calc-executed" into CalcExecuted events. Dispose detaches both handlers before closing the
 * socket.
 */
using System;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.DataManager.Helpers;

internal class CalcListener : IDisposable
{
    private readonly WebSocketClient _client;
    public event Action<A4SCalcMessage> CalcExecuted;
    public event Action Connected;

    public CalcListener(string url)
    {
        _client = new WebSocketClient(_ => { })
        {
            Url = url
        };

        _client.DataReceived1 += DataReceived;
        _client.Connected += OnConnected;
        _client.Open();
    }
    
    private void OnConnected(object sender, EventArgs e)
    {
        Connected?.Invoke();
    }

    /// <summary>
    /// Frames that fail to parse or carry another type are dropped. Subscribers run inside the try,
    /// so an exception thrown by a handler is logged here like a parse failure, and the info line
    /// is then skipped.
    /// </summary>
    private void DataReceived(ArraySegment<byte> arraySegment)
    {
        try
        {
            var msg = arraySegment.ToArray().JsonDeserializeFromByteArray<A4SCalcMessage>();

            if (msg == null || msg.type != "calc-executed")
                return;

            CalcExecuted?.Invoke(msg);
            EventsLogger.Info(this, $"CalcExecuted {msg.JsonSerializeToString()}");
        }
        catch (Exception e)
        {
            EventsLogger.Error(this, e, "{DBBBDF63-1CD3-4A39-B54E-EEAF87D9DDBC}");
        }
    }

    public void Dispose()
    {
        _client.DataReceived1 -= DataReceived;
        _client.Connected -= OnConnected;
        _client.Close();
    }
}
