/*
 * Plugin entry point that describes a detector device and hands out serial connections for it.
 * GetDevice and AvailableConnections each build a new binary-mode SerialConnection at 115200 baud
 * on every call, so callers never share a connection object.
 */
using System.Collections.Generic;

using Rennodex.VirtualChromatograph.Common.Interfaces;

using Rennodex.VirtualChromatograph.Runge.Helpers;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.VirtualChromatograph.Runge
{
    /// <summary>
    /// Плагин бинарного детектора фирмы "RUNGE"
    /// </summary>
    public class DevicePlugin : ILcDevicePlugin
    {
        /// <summary>
        /// Read from the localized resources when the class is first used, so it follows the
        /// culture in effect at that moment.
        /// </summary>
        internal static string NAME = Properties.Resources.DevicePlugin_NAME;
        internal const string Id = "RungeDetector";

        string IPluginMetadata.Id { get { return Id; } }

        /// <summary>
        /// Класс устройства
        /// </summary>
        public LcDeviceClass DeviceClass
        {
            get { return LcDeviceClass.Detector; }
        }

        /// <summary>
        /// Имя плагина
        /// </summary>
        public string Name
        {
            get { return NAME; }
        }

        /// <summary>
        /// Получить устройство
        /// </summary>
        public ILcRemoteDevice GetDevice()
        {
            // Only the baud rate is preset here; the port name keeps the SerialPort default until
            // it is set.
            return new Device(
                new SerialConnection(false)
                    {
                        BaudRate = SerialBaudRate.Baud115200
                    });
        }

        /// <summary>
        /// Доступные интерфейсы связи
        /// </summary>
        public IEnumerable<ILcConnection> AvailableConnections
        {
            get
            {
                return new ILcConnection[] { 
                    new SerialConnection(false) 
                    {
                        BaudRate = SerialBaudRate.Baud115200
                    } 
                };
            }
        }
    }
}
