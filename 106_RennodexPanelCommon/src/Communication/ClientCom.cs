/*
 * Serial-port implementation of Client. Connect builds and opens a SerialPort from the properties,
 * hooks its data and error events, and installs it as the current link before raising Connected.
 * Incoming bytes are read into one shared buffer and passed to the DataReceived handlers. A read
 * failure or any port error drops that port, and Client's guard thread opens a new one on its next
 * round.
 */
using System;
using System.IO.Ports;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Common.Communication
{
    /// <summary>
    /// Serial-port link. A port error closes the port; Open then opens it again.
    /// </summary>
    public class ClientCom : Client
    {
        /// <summary>
        /// One buffer for all reads, guarded by a lock on itself; the segment handed to handlers
        /// points into it and is overwritten by the next read.
        /// </summary>
        private readonly byte[] _buffer = new byte[64 * 1024];

        /// <summary>
        /// Port name, e.g. COM3 or /dev/ttyUSB0.
        /// </summary>
        public string Port { get; set; }

        public int BaudRate { get; set; } = 9600;

        public Parity Parity { get; set; } = Parity.None;

        public int DataBits { get; set; } = 8;

        public StopBits StopBits { get; set; } = StopBits.One;

        public bool RtsEnable { get; set; } = true;

        public Handshake HandShake { get; set; } = Handshake.None;

        /// <summary>
        /// Hardware flow control: writes wait for the device's CTS line (RTS/CTS handshake).
        /// </summary>
        public bool Cts { get; set; }

        /// <summary>
        /// False when there is no link as well as when the port is closed, since null compared with
        /// true is false.
        /// </summary>
        public override bool IsConnected => GetLink<SerialPort>()?.IsOpen == true;

        /// <summary>
        /// Changes the speed of the open port without reopening it; also kept for later opens.
        /// </summary>
        public void ChangeBaudRate(int baudRate)
        {
            BaudRate = baudRate;
            var port = GetLink<SerialPort>();
            if (port != null && port.IsOpen)
            {
                port.BaudRate = baudRate;
            }
        }

        /// <summary>
        /// States of the modem lines, for the log.
        /// </summary>
        public string DescribeLines()
        {
            var port = GetLink<SerialPort>();
            if (port == null || !port.IsOpen)
            {
                return $"{Port} closed";
            }

            // With RTS/CTS handshake the driver drives RTS itself.
            var rts = HasRtsHandshake(port) ? "auto" : On(port.RtsEnable).ToString();
            return $"CTS={On(port.CtsHolding)} DSR={On(port.DsrHolding)} DCD={On(port.CDHolding)} RTS={rts} DTR={On(port.DtrEnable)}";
        }

        private static int On(bool line) => line ? 1 : 0;

        private static bool HasRtsHandshake(SerialPort port) =>
            port.Handshake == Handshake.RequestToSend || port.Handshake == Handshake.RequestToSendXOnXOff;

        protected override bool Connect()
        {
            var port = new SerialPort(Port, BaudRate, Parity, DataBits, StopBits)
            {
                Handshake = Cts ? Handshake.RequestToSend : HandShake,
                DtrEnable = true,
                ReadTimeout = 3000,
                WriteTimeout = 3000
            };
            // SerialPort rejects setting RtsEnable while an RTS handshake is active, so RtsEnable
            // is applied only without one.
            if (!HasRtsHandshake(port))
            {
                port.RtsEnable = RtsEnable;
            }

            try
            {
                port.Open();
            }
            catch (Exception e)
            {
                // Returning false makes Client's guard loop raise ConnectionFailed and try again
                // after ReconnectInterval.
                port.Dispose();
                EventsLogger.Debug(this, $"Port {Port} is not opened: {e.Message}");
                return false;
            }

            port.DataReceived += SerialDataReceived;
            port.ErrorReceived += SerialErrorReceived;
            // The link is set before RaiseConnected, so Connected handlers already see IsConnected
            // true and can Write.
            SetLink(port);

            RaiseConnected();
            return true;
        }

        private void SerialDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            var port = sender as SerialPort;
            try
            {
                lock (_buffer)
                {
                    // Asks for what is waiting, at least 1 and at most 65536 bytes: with
                    // BytesToRead 0 it reads 1 byte, waiting up to ReadTimeout; with 100000 it
                    // reads 65536 and leaves the rest in the port.
                    var count = port.Read(_buffer, 0, Math.Min(_buffer.Length, Math.Max(1, port.BytesToRead)));
                    if (count > 0)
                    {
                        RaiseDataReceived(new ArraySegment<byte>(_buffer, 0, count));
                    }
                }
            }
            catch (Exception ex)
            {
                EventsLogger.Error(this, ex, $"Reading from {Port} failed");
                // Drop acts only if this port is still the current link, so an event from a port
                // already replaced does nothing.
                Drop(port);
            }
        }

        private void SerialErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            EventsLogger.Debug(this, $"Port {Port} error {e.EventType}, reconnecting");
            Drop(sender as SerialPort);
        }

        public override void Write(ArraySegment<byte> data)
        {
            var port = GetLink<SerialPort>();
            if (port == null || !port.IsOpen || data.Array == null)
            {
                return;
            }

            // WriteTo locks on the port so writes go one at a time, and drops the port if a write
            // throws, for instance on the 3000 ms WriteTimeout.
            WriteTo(port, () => port.Write(data.Array, data.Offset, data.Count));
        }

        public override string ToString()
        {
            return Port;
        }
    }
}
