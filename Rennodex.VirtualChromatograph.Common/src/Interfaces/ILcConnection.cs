using System;
using System.Net;

namespace Rennodex.VirtualChromatograph.Common.Interfaces
{
    /// <summary>
    /// The link of a module to its unit.
    /// </summary>
    public interface ILcConnection
    {
        bool IsConnected { get; }

        bool Open();

        void Close();

        event EventHandler Connected;

        event EventHandler Disconnected;
    }

    public interface ILcTcpConnection : ILcConnection
    {
        IPAddress Ip { get; set; }

        int Port { get; set; }
    }

    public interface ILcSerialConnection : ILcConnection
    {
        string Port { get; set; }

        SerialBaudRate BaudRate { get; set; }
    }

    /// <summary>
    /// Values equal the rate in baud (the serial port is set with (int)value).
    /// </summary>
    public enum SerialBaudRate
    {
        Baud9600 = 9600,
        BaudRate9600 = Baud9600,
        Baud19200 = 19200,
        Baud38400 = 38400,
        Baud57600 = 57600,
        Baud115200 = 115200,
        Бод115200 = Baud115200
    }
}
