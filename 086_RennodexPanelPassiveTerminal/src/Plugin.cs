/*
 * Registers the terminal device with the panel under the id "Terminal" and creates a new
 * Instrument on each GetInstrument call. The default connection is a serial port at 9600 baud,
 * serialized to a string, and serial port is the only connection type offered. The device is
 * reported as a Terminal in the System category.
 */
using System.Collections.Generic;
using Rennodex.Panel.Common;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.Passive.Terminal
{
     public class Plugin : IPlugin, IDevicePlugin, IPluginInfo, IPluginMetadata
     {
         public const string ID = "Terminal";

         public string Id => ID;
         public string Name => ID;
         public IInstrument GetInstrument()
         {
             return new Instrument();
         }
         

         public string PluginIcon { get; set; }
         public string PluginSvg { get; set; }
         /// <summary>
         /// The 9600 baud set here is saved in the connection string, but Instrument.Connect opens
         /// the port at 115200 and does not read this value.
         /// </summary>
         public string DefaultConnectionParameters => new ConnectionParameters
         {
             ConnectionType = ConnectionType.SerialPort,
             SerialPortBaudRate = 9600
         }.Serialize();

         public IEnumerable<ConnectionType> SupportedConnectionTypes => new[]
         {
             
             ConnectionType.SerialPort,
         };
         public DeviceType DeviceType => DeviceType.Terminal;
     
     
         public InstrumentCategory InstrumentCategory => InstrumentCategory.System;
     }

}
