/*
 * Polls an Ippon UPS over a serial port at 2400 baud and keeps the parsed results in Data. When
 * the port connects, a worker thread sends "Q1\r" every second and waits up to five seconds for a
 * reply. FrameProcessor collects the incoming bytes into frames that end in a carriage return.
 * PacketReaded stores each frame as ASCII text in _buffer and signals _receiveEvent, which wakes
 * the worker to run ParseQ1. ParseQ1 fills Data and raises OnIpponData. A fresh _hash token on
 * each connect makes any older worker loop exit.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Primitives.Helpers;
using System;
using System.Linq;
using System.Text;
using System.Threading;

namespace PowerMonitor.Ippon
{
    public class IpponUpsClient: IDisposable
    {
        private readonly ClientCom _client;
        public IpponData Data { get; } = new();

        private readonly FrameProcessor _frameProcessor;

        /// <summary>
        /// Opens the port at once. PowerServer passes a name such as "COM3".
        /// </summary>
        public IpponUpsClient(string port) 
        {
            _frameProcessor = new FrameProcessor();
            _frameProcessor.PacketReaded = PacketReaded;

            _client = new ClientCom();
            _client.Port = port;
            _client.BaudRate = 2400;
            _client.DataReceived2 += ClientDataReceived;
            _client.Connected += ClientConnected;
            _client.Disconnected += ClientDisconnected;

            _client.Open();
        }

        /// <summary>
        /// Drops any half-received frame. It also sets UpsPresent false, so PowerServer goes back
        /// to the Windows power status, and resets AC to true.
        /// </summary>
        private void ClientDisconnected(object? sender, EventArgs e)
        {
            _frameProcessor.Reset();
            Data.UpsPresent = false;
            Data.AC = true;
        }

        private void ClientConnected(object? sender, EventArgs e)
        {
            // A new token for each connection. A worker loop started earlier sees the mismatch and
            // ends, so only the newest loop keeps polling.
            _hash = Guid.NewGuid().ToString();
            _frameProcessor.Reset();
            StartWorking();
        }

        private string? _hash;

        private readonly ManualResetEvent _receiveEvent = new ManualResetEvent(false);

        private string _buffer = "";

        /// <summary>
        /// Takes bytes from the start of the array. This is correct because FrameProcessor always
        /// hands over segments at offset 0. The text is copied out before the shared receive buffer
        /// is reused.
        /// </summary>
        private void PacketReaded(ArraySegment<byte> data)
        {
            _buffer = Encoding.ASCII.GetString(data.Array?.Take(data.Count).ToArray());
            _receiveEvent.Set();
        }

        private void ClientDataReceived(Client sender, ArraySegment<byte> data)
        {
            _frameProcessor.Read(data);
        }

        private void StartWorking()
        {
            PanelThreadHelper.StartThread(Work, "IpponUpsClient");
        }

        private void Work()
        {
            var client = _client;
            var hash = _hash;
            int packetCounter = 0;
            // Runs until a reconnect replaces the token or the port stops reporting a connection.
            while (hash == _hash && client.IsConnected)
            {
                try
                {
                    // The event is reset before the request is written, so a reply that arrived
                    // earlier cannot satisfy this wait.
                    _receiveEvent.Reset();
                    client.Write(new ArraySegment<byte>(Encoding.ASCII.GetBytes("Q1\r")));

                    // After five seconds with no reply, the UPS is marked absent, but polling goes
                    // on.
                    if (_receiveEvent.WaitOne(5000))
                        ParseQ1();
                    else
                        Data.UpsPresent = false;

                    packetCounter = (packetCounter + 1) % 7;
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{4319764D-DFBE-4CD0-83CF-F752672CD62B}");
                }

                Thread.Sleep(1000);
            }
        }

        public bool IsConnected => _client?.IsConnected ?? false;

        private void ParseQ1()
        {
            if (string.IsNullOrEmpty(_buffer))
                return;

            // For example, the reply "(220.0 219.0 220.0 018 50.0 2.08 35.0 10000000" loses its
            // parenthesis and carriage return, then splits into eight fields.
            var items = _buffer.Replace("(", "").Replace("\r","").Split(' ');
            // A field that does not parse becomes -1 instead of throwing. Field 8 is read again
            // further down as a binary string.
            var values = items.Select(s => double.TryParse(s, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var number) ? number : -1).ToArray();
            // A short reply leaves Data and UpsPresent unchanged.
            if (values.Length < 8)
                return;

            Data.InputVoltage = values[0];
            Data.InputFrequency = values[1];
            Data.OutputVoltage = values[2];
            Data.Load = values[3];
            Data.OutputFrequency = values[4];
            Data.Temperature = values[6];
            // Field 6 maps linearly: 1.68 gives 0, 2.08 gives 0.5 and 2.48 gives 1, and values
            // outside that range are clamped.
            Data.Percentage = Math.Max(Math.Min((values[5] - 1.68) / 0.8, 1), 0);

            // Field 8 is parsed in base 2. For example, "10000000" is 128, which sets ACDown, so
            // AC becomes false. Text that is not binary throws here, after the earlier fields are
            // written but before UpsPresent is set, and Work logs the error.
            Data.AC = !((IpponUpsFlags)Convert.ToUInt32(items[7], 2)).HasFlag(IpponUpsFlags.ACDown);
            Data.UpsPresent = true;

            OnIpponData?.Invoke(Data);
        }

        /// <summary>
        /// Raised on the polling thread.
        /// </summary>
        public event Action<IpponData>  OnIpponData;

        public void Dispose()
        {
            _client.Close();
            _client.DataReceived2 -= ClientDataReceived;
            _client.Connected-=ClientConnected;
            _client.Disconnected -= ClientDisconnected;
        }
    }

    /// <summary>
    /// Splits a byte stream into frames that end in carriage return (13) and passes each frame,
    /// without its terminator, to PacketReaded.
    /// </summary>
    public class FrameProcessor
    {
        public const byte FrameEof = 13;
        private readonly byte[] _receiveBuffer = new byte[1024];

        private int _position;

        public void Read(ArraySegment<byte> data)
        {
            if (data.Array == null)
                return;

            for (var i = data.Offset; i < data.Offset + data.Count; i++)
            {
                var b = data.Array[i];

                // Two carriage returns in a row deliver an empty segment.
                if (b == FrameEof)
                {
                    // The segment points into the shared buffer, so the handler must copy it
                    // before the next frame is read.
                    var readData = new ArraySegment<byte>(_receiveBuffer, 0, _position);
                    PacketReaded.Invoke(readData);
                    _position = 0;
                }
                else
                {
                    // Past 1024 bytes without a terminator, writing wraps to the start and
                    // overwrites earlier bytes.
                    if (_position >= _receiveBuffer.Length)
                        _position = 0;
                    _receiveBuffer[_position++] = b;
                }
            }
        }

        /// <summary>
        /// Must be set before Read is called, because it is invoked without a null check.
        /// </summary>
        public Action<ArraySegment<byte>> PacketReaded { get; set; }

        public void Reset()
        {
            _position = 0;
        }
    }
}
