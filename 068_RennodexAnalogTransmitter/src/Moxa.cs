/*
 * Declares small internal contracts: a device exposing an E12 value and a MoxaType, a channel that
 * can refresh itself, and a delegate that returns an E1241.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Xml.Serialization;

using Rennodex.Converter.Logger;

using Rennodex.AnalogTransmitter.DataProvider;

using MOXA_CSharp_MXIO;
using Rennodex.Panel.Common.Helpers;
using Rennodex.AnalogTransmitter.Helpers;
using static MOXA_CSharp_MXIO.MXIO_CS;
using Rennodex.AnalogTransmitter.Connection;

namespace Rennodex.AnalogTransmitter;

internal interface IE12Device
{
    E12 E12 { get; }

    MoxaType Type { get; }
}

public delegate E1241 MxioGetHandle();

internal interface IRefreshableChannel
{
    void Refresh();
}
