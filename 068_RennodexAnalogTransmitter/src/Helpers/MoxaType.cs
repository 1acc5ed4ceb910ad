using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Xml.Serialization;

using MOXA_CSharp_MXIO;
using static MOXA_CSharp_MXIO.MXIO_CS;

namespace Rennodex.AnalogTransmitter.Helpers;

public delegate void FindDeviceEventHandler(object sender, Moxa device);

/// <summary>
/// Возможные варианты типы модулей Moxa.
/// Hex значение указано в MOXA_CSharp SDK.zip / MOXA_CSharp_MXIO_UserManual.pdf
/// </summary>
public enum MoxaType
{
    /// <summary>
    /// Values are module type codes from the MXIO SDK; a new module needs its SDK code here, not a
    /// sequential number.
    /// </summary>
    Unknown = 0x00,
    E1212 = 0x12,   // Tested - 6 AO (0-10V) 8 AI (4-20mA), pass
    E1214 = 0x14,
    E1241 = 0x41,   // Tested pass
    E1242 = 0x42,   // Tested - 8 AO (4-20mA), 8 AI (4-20mA), 24 DIO(4 DI/ 4 DO / 16 DIO), pass
    E1213 = 0x5B,   // Tested - 8 AO (4-20mA), 16 AI (4-20mA), FW 5.5 - pass
    NPort5150 = 0x5A,
    NPortP5150A = 0x57,
    NE4110S = 0x19,   // Привод NE-4110S-T with AN4140 - 2 AI
}
