/*
 * Wraps a SerialPort set to no parity, one stop bit, DTR on and XOn/XOff as an
 * ILcSerialConnection. Open starts a background guard thread that tries once a second to open the
 * port while it is closed. An open that passes CheckConnected raises Connected. Received bytes go
 * out through DataReceived as a Stream, either one ASCII line per stream in text mode or as a raw
 * chunk. Close stops the guard loop, closes the port and raises Disconnected.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

using Rennodex.GCEmulator.Communication;
using Rennodex.Panel.Common.Communication;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.Common.Interfaces;

using Log = Rennodex.Converter.Logger.EventsLogger;
using ServerDataEventHandler = Rennodex.Panel.Common.Communication.ServerDataEventHandler;

namespace Rennodex.VirtualChromatograph.CALNOREN.Common
{
    internal class SerialConnection : NotifyPropertyChanged, ILcSerialConnection
    {
        private readonly bool _isText;
        private readonly SerialPort _serialPort;
        /// <summary>
        /// Sized from ReadBufferSize when constructed; it is not resized if that setting changes
        /// later.
        /// </summary>
        private readonly byte[] _buffer;

        /// <summary>
        /// Read by the guard thread; Close clears it to end the loop.
        /// </summary>
        private bool _isGuardActuals;

        public SerialConnection(bool isText)
        {
            _isText = isText;

            _serialPort = new SerialPort
            {
                Parity = Parity.None,
                StopBits = StopBits.One,
                DtrEnable = true,
                Handshake = Handshake.XOnXOff,
            };

            _buffer = new byte[_serialPort.ReadBufferSize];

            _serialPort.ErrorReceived += ErrorReceived;
        }

        private void ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {

        }

        /// <summary>
        /// Runs on the port's event thread. Errors are logged, so a failed read does not escape to
        /// that thread.
        /// </summary>
        private void SerialPortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                MemoryStream result;
                if (_isText)
                {
                    // ReadLine drops the newline. Each line is raised as it is read while more
                    // bytes are waiting, and the last line is raised after the loop. For example,
                    // "A\nB\n" arriving together gives two streams, "A" and "B".
                    var bytes = System.Text.Encoding.ASCII.GetBytes(_serialPort.ReadLine());
                    while (_serialPort.BytesToRead > 0)
                    {
                        RaiseDataReceived(new MemoryStream(bytes));
                        bytes = System.Text.Encoding.ASCII.GetBytes(_serialPort.ReadLine());
                    }
                    result = new MemoryStream();
                    result.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    // Raw mode passes on whatever a single read returns, up to the buffer size.
                    var count = _serialPort.BaseStream.Read(_buffer, 0, _buffer.Length);
                    result = new MemoryStream();
                    result.Write(_buffer, 0, count);
                }

                result.Position = 0;

                RaiseDataReceived(result);
            }
            catch (Exception ex)
            {
                Log.Current.ErrorMessage(this, ex, "{CA87BB4E-2856-4CFF-BB2E-C768BE981EB5}");
            }
        }

        /// <summary>
        /// Returns true once the guard thread starts, before the port is open; the link itself is
        /// reported later through Connected.
        /// </summary>
        public bool Open()
        {
            try
            {
                _isGuardActuals = true;

                var thread = new Thread(GuardConnection)
                {
                    IsBackground = true
                };

                thread.Start();

                return true;
            }
            catch (Exception ex)
            {
                Log.Current.ErrorMessage(this, ex, "{F4E566C5-D3C5-42E8-B9B0-8731C2E20ED9}");
            }

            return false;
        }

        protected void GuardConnection()
        {
            while (_isGuardActuals)
            {
                if (IsConnected)
                    Thread.Sleep(1000);
                else
                {
                    // Checks the flag again, so a Close during the sleep does not reopen the port.
                    if (!_isGuardActuals)
                        break;

                    Connect();

                    Thread.Sleep(1000);
                }
            }
        }

        private void Connect()
        {
            try
            {
                try
                {
                    // Removing the handler first keeps it from being attached twice across
                    // retries. While the check runs, no handler is attached, so bytes the check
                    // reads are not also raised as data.
                    _serialPort.DataReceived -= SerialPortDataReceived;
                    _serialPort.Open();

                    // If the check fails, the port is closed without Connected, and the guard
                    // thread retries a second later.
                    if (!OnCheckConnected(_serialPort))
                    {
                        _serialPort.Close();
                        return;
                    }
                }
                finally
                {
                    _serialPort.DataReceived += SerialPortDataReceived;
                }

                RaiseConnected();
                
            }
            catch (Exception ex)
            {
                Log.Current.ErrorMessage(this, ex, "{758B7D78-3F0B-43D5-8C55-EDE455DCBDF5}");
            }
        }

        /// <summary>
        /// Errors such as a closed port are logged and not rethrown, so the caller gets no failure
        /// signal.
        /// </summary>
        public void Write(byte[] data)
        {
            try
            {
                _serialPort.Write(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                Log.Current.ErrorMessage(this, ex, "{85692BBF-253F-4EDA-9F45-BB5188756627}");
            }
        }

        public bool IsConnected
        {
            get { return _serialPort != null && _serialPort.IsOpen; }
        }

        /// <summary>
        /// Disconnected is raised even when the port was not open.
        /// </summary>
        public void Close()
        {
            try
            {
                _isGuardActuals = false;
                _serialPort.Close();
                RaiseDisconnected();
            }
            catch (Exception ex)
            {
                Log.Current.ErrorMessage(this, ex, "{07C3A258-FB4B-4157-8779-9362A378D796}");
            }
        }

        public event EventHandler Connected;

        protected void RaiseConnected()
        {
            RaisePropertyChanged("IsConnected");

            if (Connected != null)
                Connected(this, EventArgs.Empty);
        }

        public event EventHandler Disconnected;

        protected void RaiseDisconnected()
        {
            RaisePropertyChanged("IsConnected");

            if (Disconnected != null)
                Disconnected(this, EventArgs.Empty);
        }

        /// <summary>
        /// The enum's numeric value is used directly as the rate, so its members hold the rates
        /// themselves.
        /// </summary>
        public SerialBaudRate BaudRate
        {
            get { return (SerialBaudRate) _serialPort.BaudRate; }
            set
            {
                _serialPort.BaudRate = (int) value;
                RaisePropertyChanged("BaudRate");
            }
        }

        public string Port
        {
            get { return _serialPort.PortName; }
            set
            {
                // A null name is ignored and the current port name is kept.
                if (value == null) return;

                _serialPort.PortName = value;
                RaisePropertyChanged("Port");
            }
        }

        public event ServerDataEventHandler DataReceived;

        protected virtual void RaiseDataReceived(Stream stream)
        {
            var handler = DataReceived;
            if (handler != null)
                handler(stream);
        }

        public event Predicate<SerialPort> CheckConnected;

        /// <summary>
        /// Without subscribers, every open port counts as connected. With several subscribers, only
        /// the last one's result counts.
        /// </summary>
        protected virtual bool OnCheckConnected(SerialPort port)
        {
            return CheckConnected == null || CheckConnected(port);
        }
    }
}
