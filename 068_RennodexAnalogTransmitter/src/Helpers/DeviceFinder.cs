/*
 * Discovers devices on the local network in the background and adds a DeviceBase model for each
 * reply to a caller's list. FindDevices queues the work and runs a Finder. Each reply goes through
 * PanelThreadHelper.Invoke before the list is touched, and under a lock on the list a reply whose
 * MAC and IP are already present is skipped. The returned event is set when the search ends,
 * whether it succeeded or threw, so callers can wait on it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.AnalogTransmitter.Helpers
{
    /// <summary>
    /// Предоставляет методы для поиска устройств.
    /// </summary>
    public static class DeviceFinder
    {
        /// <summary>
        /// Находит устройства и добавляет их в указанную коллекцию.
        /// </summary>
        /// <param name="deviceCollection">Коллекция устройств, в которую будут добавлены найденные устройства.</param>
        /// <returns>ManualResetEvent, который будет сигнализирован после завершения поиска устройств.</returns>
        public static ManualResetEvent FindDevices(this IList<DeviceBase> deviceCollection)
        {
            var ev = new ManualResetEvent(false);
            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    var finder = new Finder();
                    finder.DeviceFinded += (_, device) =>
                    {
                        PanelThreadHelper.Invoke(() =>
                        {
                            lock (deviceCollection)
                            {
                                // Duplicates are matched on both MAC and IP, so the same MAC seen
                                // at a different IP is added as another device.
                                if (deviceCollection.Any(ad => ad.Mac == device.MacAddress && ad.Connection.Ip.Equals(device.Ip)))
                                {
                                    return;
                                }
                                var dev = CreateDevice(device);
                                if (dev != null)
                                {
                                    deviceCollection.Add(dev);
                                }
                            }
                        });
                    };
                    // Find blocks for the 2000 ms listening window, so the event is set about two
                    // seconds after the search starts, or earlier if setup throws.
                    finder.Find(2000);
                }
                catch (System.Exception ex)
                {
                    EventsLogger.Error("FINDER", ex, CoreStrings.ErrorFindingDevices);
                }
                ev.Set();
            });
            return ev;
        }
        /// <summary>
        /// Создает устройство на основе найденного устройства.
        /// </summary>
        /// <param name="device">Найденное устройство.</param>
        /// <returns>Созданное устройство.</returns>
        public static DeviceBase CreateDevice(Moxa device)
        {
            DeviceBase deviceBase;

            // Maps the reported type to a model with its channel counts. For example, E1242
            // becomes a hybrid device with 4 and 4 channels, and E1214 becomes a digital device
            // with 6. Types without their own model, and unmatched values, become UnknownDevice.
            // Only NPortP5150A and NE4110S copy their type into it.
            switch (device.Type)
            {
                case MoxaType.Unknown:
                    {
                        deviceBase = new UnknownDevice();
                        break;
                    }
                case MoxaType.E1214:
                    {
                        deviceBase = DigitalDevice.Create(device.Type, 6);
                        break;
                    }
                case MoxaType.E1212:
                    {
                        deviceBase = DigitalDevice.Create(device.Type, 8);
                        break;
                    }
                case MoxaType.E1241:
                    {
                        deviceBase = AnalogDevice.Create(4);
                        break;
                    }
                case MoxaType.E1242:
                    {
                        deviceBase = HybridDevice.Create(device.Type, 4, 4);
                        break;
                    }
                case MoxaType.E1213:
                    {
                        deviceBase = DigitalDevice.Create(device.Type, 8);
                        break;
                    }
                case MoxaType.NPort5150:
                    {
                        deviceBase = new NPort5150();
                        break;
                    }
                case MoxaType.NPortP5150A:
                    {
                        deviceBase = new UnknownDevice { Type = device.Type };
                        break;
                    }
                case MoxaType.NE4110S:
                    {
                        deviceBase = new UnknownDevice { Type = device.Type };
                        break;
                    }
                default:
                    {
                        deviceBase = new UnknownDevice();
                        break;
                    }
            }

            // Address, name and MAC are copied after the switch so that every branch shares them,
            // and the IP is stored in its string form.
            deviceBase.Ip = device.Ip.ToString();
            deviceBase.Name = device.Name;
            deviceBase.Mac = device.MacAddress;

            return deviceBase;
        }
    }
}
