/*
 * Serial-port connection that keeps itself connected and hands incoming data to subscribers as
 * streams. Open only starts a background guard thread. That thread calls Connect once a second
 * while the port is closed, and Connect opens the port, asks the CheckConnected predicate whether
 * the device answers, and raises Connected on success. Received bytes are wrapped in a
 * MemoryStream per line in text mode or per read in binary mode. Close clears the guard flag and
 * closes the port; failures are logged instead of thrown.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Rennodex.GCEmulator.Communication;

using Rennodex.VirtualChromatograph.Common.Interfaces;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.Converter.Logger;

namespace Rennodex.VirtualChromatograph.Runge
{
    internal class SerialConnection : NotifyPropertyChanged, ILcSerialConnection
    {
        /// <summary>
        /// Set once in the constructor: true reads newline-terminated lines, false reads raw bytes.
        /// </summary>
        readonly bool _isText;
        readonly SerialPort _serialPort;
        /// <summary>
        /// Reused for every binary read; the bytes are copied into a new stream, so later reads do
        /// not change what subscribers already got.
        /// </summary>
        readonly byte[] _buffer;

        /// <summary>
        /// Подключено
        /// </summary>
        public event EventHandler Connected;

        /// <summary>
        /// Подключение восстановлено
        /// </summary>
        protected void RaiseConnected()
        {
            // The property change is raised before the event, even when nobody listens to
            // Connected.
            RaisePropertyChanged("IsConnected");

            if (Connected == null) return;

            Connected(this, EventArgs.Empty);
        }

        /// <summary>
        /// Соединение потеряно
        /// </summary>
        public event EventHandler Disconnected;

        /// <summary>
        /// Соединение потеряно
        /// </summary>
        protected void RaiseDisconnected()
        {
            RaisePropertyChanged("IsConnected");

            if (Disconnected == null) return;

            Disconnected(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="isText">текстовый режим</param>
        public SerialConnection(bool isText)
        {
            _isText = isText;
            // Port name and baud rate are not set here; they come through Port and BaudRate before
            // the guard thread opens the port.
            _serialPort = new SerialPort
            {
                Parity = Parity.None,
                StopBits = StopBits.One,
                DtrEnable = true,
                Handshake = Handshake.XOnXOff
            };
            _buffer = new byte[_serialPort.ReadBufferSize];
            _serialPort.ErrorReceived += ErrorReceived;
        }

        void ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the thread SerialPort uses for its events. In text mode ReadLine waits for a
        /// full line and strips the newline; with three lines waiting, the first two are raised
        /// inside the loop and the third after it.
        /// </summary>
        void SerialPortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try 
            {
                MemoryStream stream;
                if (_isText)
                {
                    var data = System.Text.Encoding.ASCII.GetBytes(_serialPort.ReadLine());
                    // Each further line already received is passed on as its own stream.
                    while (_serialPort.BytesToRead > 0)
                    {
                        RaiseDataReceived(new MemoryStream(data));
                        data = System.Text.Encoding.ASCII.GetBytes(_serialPort.ReadLine());
                    }
                    stream = new MemoryStream();
                    stream.Write(data, 0, data.Length);
                }
                else
                {
                    var buffer = _buffer;
                    var length = _serialPort.BaseStream.Read(buffer, 0, buffer.Length);

                    stream = new MemoryStream();
                    stream.Write(buffer, 0, length);
                }
                // Write leaves the position at the end; without this reset, subscribers would read
                // nothing.
                stream.Position = 0;

                RaiseDataReceived(stream);
            }
            catch (Exception ex)
            {
                // Exceptions such as a read timeout or a closed port are logged instead of
                // escaping the event handler.
                EventsLogger.Current.ErrorMessage(this, ex, "{CA87BB4E-2856-4CFF-BB2E-C768BE981EB5}", false);
            }
        }

        bool _isGuardActuals = false;

        /// <summary>
        /// Открыть соединение
        /// </summary>
        public bool Open()
        {
            try
            {
                _isGuardActuals = true;
                var thread = new Thread(GuardConnection) { IsBackground = true };
                thread.Start();
                return true;
            }
            catch (Exception ex)
            {                
                EventsLogger.Current.ErrorMessage(this, ex, "{F4E566C5-D3C5-42E8-B9B0-8731C2E20ED9}", false);
            }

            return false;
        }

        protected void GuardConnection()
        {
            while (_isGuardActuals)
            {
                if (IsConnected)
                {
                    // While connected the loop only sleeps, so a dropped port is reopened within
                    // about a second.
                    Thread.Sleep(1000);
                }
                else
                {
                    // Skips the reconnect when Close ran during the last sleep.
                    if (!_isGuardActuals) return;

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
                    // Detaching first keeps exactly one subscription, because the finally block
                    // attaches the handler after every attempt; it also stops data events from
                    // firing while the check probes the port.
                    _serialPort.DataReceived -= SerialPortDataReceived;
                    _serialPort.Open();
                    if (!OnCheckConnected(_serialPort))
                    {
                        // A port whose check fails is closed again, so the guard loop retries it
                        // on the next pass.
                        _serialPort.Close();
                        return;
                    }
                }
                finally { _serialPort.DataReceived += SerialPortDataReceived; }

                RaiseConnected();
            }
            catch (Exception ex)
            {
                EventsLogger.Current.ErrorMessage(this, ex, "{758B7D78-3F0B-43D5-8C55-EDE455DCBDF5}", false);
            }                       
        }

        /// <summary>
        /// Записать данные в порт 
        /// </summary>
        public void Write(byte[] data)
        {
            try                         
            {
                // A failed write, for example on a closed port, is only logged and is not reported
                // to the caller.
                _serialPort.Write(data, 0, data.Length);
            }
            catch(Exception ex)
            {
                EventsLogger.Current.ErrorMessage(this, ex, "{85692BBF-253F-4EDA-9F45-BB5188756627}", false);
            }
        }

        /// <summary>
        /// Состояние соединения
        /// </summary>
        public bool IsConnected 
        { 
            get
            {
                return _serialPort != null && _serialPort.IsOpen;
            }
        }
        
        /// <summary>
        /// Закрыть соединение
        /// </summary>
        public void Close()
        {
            try
            {
                // The flag is cleared before closing, so the guard thread does not reopen the
                // port.
                _isGuardActuals = false;

                _serialPort.Close();

                // Disconnected is raised even if the port was never open.
                RaiseDisconnected();
            }
            catch (Exception ex)
            {
                EventsLogger.Current.ErrorMessage(this, ex, "{07C3A258-FB4B-4157-8779-9362A378D796}", false);
            }   
        }        

        /// <summary>
        /// Скорость передачи данныx
        /// </summary>
        public SerialBaudRate BaudRate
        {
            get 
            { 
                // The numeric value of the SerialBaudRate enum is used directly as the port's baud
                // rate.
                return (SerialBaudRate)_serialPort.BaudRate;
            }
            set
            {
                _serialPort.BaudRate = (int)value;
                RaisePropertyChanged("BaudRate");
            } 
        }

        /// <summary>
        /// Порт
        /// </summary>
        public string  Port
        {
            get
            {
                return _serialPort.PortName;
            }
            set
            {
                // A null name is ignored, and the previous name is kept.
                if (value == null) return;
                _serialPort.PortName = value;

                RaisePropertyChanged("Port");
            }           
        }

        #region DataReceived

        public event ServerDataEventHandler DataReceived;
        protected virtual void RaiseDataReceived(Stream stream)
        {
            if (DataReceived != null) DataReceived(stream);
        }

        public event Predicate<SerialPort> CheckConnected;

        protected virtual bool OnCheckConnected(SerialPort port)
        {
            // With no handler the port is accepted; with several handlers, the multicast call
            // returns the last handler's result.
            return CheckConnected == null || CheckConnected(port);
        }
	#endregion
	}
}
