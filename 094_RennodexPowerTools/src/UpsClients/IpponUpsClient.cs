/*
 * Polls a UPS over a serial port opened at 2400 baud in the constructor. Each connection starts a
 * background loop that writes "Q1\r" once a second and waits up to 5 s for a CR-terminated reply.
 * FrameProcessor assembles that reply and PacketReaded hands it over. A reply that parses updates
 * Data in place, and three consecutive failures mark the UPS absent with AC assumed present. The
 * _hash token ties each loop to one connection, so a reconnect or Dispose makes the older loop
 * exit. _buffer and _receiveEvent pass each reply from the receive callback to the polling thread.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.PowerTools.UpsClients
{
    /// <summary>
    /// подключение к ИБП Ippon и аналогичным
    /// </summary>
    public class IpponUpsClient : IDisposable, IUpsClient
    {
        private readonly ClientCom _client;

        private readonly FrameProcessor _frameProcessor;

        /// <summary>
        /// Text of the last complete frame. PacketReaded writes it on the receive side and Work
        /// reads it after waking.
        /// </summary>
        private volatile string _buffer;

        /// <summary>
        /// Session token. Work captures it at start and stops once it differs, which happens on
        /// reconnect or when Dispose sets it to null.
        /// </summary>
        private volatile string _hash;

        /// <summary>
        /// Consecutive polls without a valid reply. It is cleared on any successful parse and on
        /// each new connection.
        /// </summary>
        private int _missedResponses;

        private const int MaxMissedResponses = 3;

        /// <summary>
        /// задержка на ожидание ответа от ИБП
        /// </summary>
        private const int ResponseTimeout = 5 * 1000;

        public UpsClientData Data { get; } = new();

        /// <summary>
        /// Set by PacketReaded when a frame arrives. Work resets it before each request so an
        /// earlier signal cannot satisfy the wait.
        /// </summary>
        private readonly ManualResetEvent _receiveEvent = new (false);

        public IpponUpsClient(string port)
        {
            // Splits incoming bytes on 0x0D and passes each frame, without the terminator, to
            // PacketReaded.
            _frameProcessor = new FrameProcessor
            {
                PacketReaded = PacketReaded
            };

            _client = new ClientCom
            {
                Port = port,
                BaudRate = 2400,
            };
            _client.DataReceived2 += ClientDataReceived;
            _client.Connected += ClientConnected;
            _client.Disconnected += ClientDisconnected;
            // Open runs after the handlers are attached, so a connect during Open still starts
            // polling.
            _client.Open();
        }

        /// <summary>
        /// Battery voltages at or beyond these bounds map to full or empty charge in ParseQ1.
        /// Derived clients override them.
        /// </summary>
        protected virtual double MaxChargeVoltage => 2.48;

        protected virtual double MinChargeVoltage => 1.68;

        private void ClientDisconnected(object sender, EventArgs e)
        {
            _frameProcessor.Reset();
            SetUpsAbsent();
        }

        private void ClientConnected(object sender, EventArgs e)
        {
            // A fresh token makes any loop left from the previous connection exit at its next
            // check.
            _hash = Guid.NewGuid().ToString();
            _missedResponses = 0;
            // Drops partial frame bytes received before this connection.
            _frameProcessor.Reset();
            StartWorking();
        }

        private void PacketReaded(ArraySegment<byte> data)
        {
            _buffer = Encoding.ASCII.GetString(data.Array, data.Offset, data.Count);
            _receiveEvent.Set();
        }
        
        private void SetUpsAbsent()
        {
            Data.UpsPresent = false;
            // Without a UPS, mains power is reported as present rather than as running on battery.
            Data.AC = true;
        }

        private void ClientDataReceived(Client sender, ArraySegment<byte> data)
        {
            _frameProcessor.Read(data);
        }

        /// <summary>
        /// запуск перманентного обращения к ИБП
        /// </summary>
        private void StartWorking()
        {
            PanelThreadHelper.StartThread(Work, "IpponUpsClient");
        }

        /// <summary>
        /// запрос к ИБП
        /// </summary>
        private void Work()
        {
            // The loop works on local copies, so it keeps polling only while its own session token
            // is current.
            var client = _client;
            var hash = _hash;
            while (hash == _hash && client.IsConnected)
            {
                try
                {
                    // _buffer is cleared and the event reset before writing. A stale reply
                    // therefore cannot be parsed as the answer, and a reply that arrives right
                    // after Write is not lost.
                    _buffer = null;
                    _receiveEvent.Reset();
                    client.Write(new ArraySegment<byte>(Encoding.ASCII.GetBytes("Q1\r")));
                    // WaitOne returns false after 5000 ms. A timeout and an unparsable reply both
                    // count as a miss.
                    if (_receiveEvent.WaitOne(ResponseTimeout) && ParseQ1(_buffer))
                    {
                        _missedResponses = 0;
                    }
                    else
                    {
                        // Example: the third miss in a row brings the count to 3 and marks the UPS
                        // absent. Every later miss reapplies that state.
                        if (++_missedResponses >= MaxMissedResponses)
                        {
                            SetUpsAbsent();
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception is logged and the loop continues without counting a miss.
                    EventsLogger.Error(this, e, "{4319764D-DFBE-4CD0-83CF-F752672CD62B}");
                }

                // A cycle takes one second plus the wait for the reply, so up to about 6 s between
                // requests.
                Thread.Sleep(1000);
            }
        }

        public bool IsConnected => _client?.IsConnected ?? false;
        /// <summary>
        /// разбор ответа Q1
        /// </summary>
        private bool ParseQ1(string response)
        {
            if (string.IsNullOrEmpty(response))
            {
                return false;
            }

            // Example: "(218.0 140.0 218.0 015 50.0 2.27 25.0 00001001\r" becomes eight fields.
            // Fields beyond the eighth are ignored.
            var parts = response.Replace("(", "").Replace("\r", "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 8)
            {
                return false;
            }

            var values = new double[7];
            for (var i = 0; i < values.Length; i++)
            {
                // The invariant culture makes '.' the decimal separator whatever the system
                // locale. One bad field rejects the whole reply and leaves Data unchanged.
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                {
                    return false;
                }
            }

            var flagsString = parts[7];
            // The last field must be exactly eight binary digits.
            if (flagsString.Length != 8 || flagsString.Any(c => c != '0' && c != '1'))
            {
                return false;
            }

            Data.InputVoltage = values[0];
            Data.InputFaultVoltage = values[1];
            Data.OutputVoltage = values[2];
            Data.Load = values[3];
            Data.InputFrequency = values[4];
            // Charge is a fraction from 0 to 1, not a percent. Example with the defaults: (2.27 −
            // 1.68) / (2.48 − 1.68) = 0.7375. A voltage of 2.6 clamps to 1, and 1.5 clamps to 0.
            Data.Percentage = Math.Max(Math.Min((values[5] - MinChargeVoltage) / (MaxChargeVoltage - MinChargeVoltage), 1), 0);
            Data.Temperature = values[6];
            // Bit string is read most significant bit first, so ACDown (bit 7) is the first
            // character.
            Data.AC = !((IpponUpsFlags)Convert.ToUInt32(flagsString, 2)).HasFlag(IpponUpsFlags.ACDown);
            // Presence is set only after every field has passed validation.
            Data.UpsPresent = true;
            return true;
        }

        public void Dispose()
        {
            // The null token ends the loop at its next check. Setting the event wakes a loop
            // blocked in WaitOne so it does not sit out the full timeout.
            _hash = null;
            _receiveEvent.Set();
            _client.Close();
            _client.DataReceived2 -= ClientDataReceived;
            _client.Connected -= ClientConnected;
            _client.Disconnected -= ClientDisconnected;
        }

        /// <summary>
        /// Virtual so derived clients such as ErmakUpsClient report their own identity.
        /// </summary>
        public virtual string Id => "Ippon";

        public virtual string Name => "Ippon";
    }
}
