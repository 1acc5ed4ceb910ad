/*
 * Contract for a device connection with an address, a password, open and close control, a live
 * connection state and a Connected notification.
 */
using System;
using System.Net;
using System.Xml.Serialization;

namespace Rennodex.AnalogTransmitter.Connection;

public interface IConnection
{
    string? IpAddressAsString { get; set; }

    IPAddress? Ip { get; set; }

    string Password { get; set; }

    bool IsConnected { get; }

    bool Open();

    void Close();

    event EventHandler Connected;
}
