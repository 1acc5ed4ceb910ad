/*
 * Loads the serial port settings from a config file in the machine-wide application data folder.
 * It creates the folder if it is missing, and on first run writes a file holding one default port.
 * Each ComPort holds serial line parameters with defaults of COM4, 115200 baud, 8 data bits, one
 * stop bit and no parity. Any failure is logged and gives an empty list, so callers never see an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.ModBusWcfServer.Helpers
{
    public class ComPorts : List<ComPort>
    {
        #region [Static Properties & Fields]

        public static string ModBusFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Rennodex", "ModBus"); }
        }

        public static string ComPortsSettingsFileName
        {
            get { return Path.Combine(ModBusFolder, "ComProxyConfig.cfg"); }
        }

        public static ComPorts Load()
        {
            try
            {
                if (!Directory.Exists(ModBusFolder))
                {
                    Directory.CreateDirectory(ModBusFolder);
                }
                if (File.Exists(ComPortsSettingsFileName))
                {
                    return Serializer.DeserializeFromFile<ComPorts>(ComPortsSettingsFileName);
                }
                // The default entry has IsActive false, so a freshly written file opens no port
                // until it is edited.
                var p = new ComPorts {new ComPort()};
                Serializer.SerializeToFile(p, ComPortsSettingsFileName);
                return p;
            }
            catch (Exception ex)
            {
                EventsLogger.Error("ComPorts", ex, "{FBB54346-D862-4D7D-AE44-545AD97E3E70}");
            }
            // Reached only after an exception, giving callers an empty list instead of a partial
            // one.
            return new ComPorts();
        }
        #endregion
    }

    public class ComPort
    {
        #region [Public Properties]

        public string Port { get; set; } = "COM4";

        public int BaudRate { get; set; } = 115200;

        public System.IO.Ports.StopBits StopBits { get; set; } = System.IO.Ports.StopBits.One;

        public int DataBits { get; set; } = 8;

        /// <summary>
        /// Only ports with this set are bridged; it defaults to false.
        /// </summary>
        public bool IsActive { get; set; }

        public System.IO.Ports.Parity Parity { get; set; }
        #endregion

    }
}
