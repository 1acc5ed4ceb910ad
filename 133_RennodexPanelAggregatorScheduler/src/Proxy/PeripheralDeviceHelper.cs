/*
 * Builds a PeripheralDeviceProxy snapshot of a peripheral device's identity, connection and busy
 * state. The device is checked for the optional busy and state-parameter interfaces. Any interface
 * it does not implement leaves the matching fields at false or null.
 */
using System.Reflection;
using Rennodex.Panel.Aggregator.Scheduler.Communication;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.Aggregator.Scheduler.Proxy
{
    public class PeripheralDeviceProxy
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public bool IsConnected { get; set; }

        public bool IsBusy { get; set; }

        public string State { get; set; }

        public string Communication { get; set; }

        public string PluginId { get; set; }
        public string StateWithParams { get; set; }
        public string[] StateParams { get; set; }

        public string InstrumentId { get; set; }
    }

    public static class PeripheralDeviceHelper
    {
        public static PeripheralDeviceProxy ToProxy(this IPeripheralDevice device)
        {
            if (device == null) return null;
            var busyDevice = device as IPeripheralBusyDevice;
            var busyDeviceWithParams = device as IPeripheralBusyDeviceWithStateParams;
            // PluginId comes from the channel owner when there is one. Otherwise it reads a public
            // PluginId property on the concrete device type by reflection, and a missing or
            // non-string value gives null. InstrumentId is set only when the channel is a
            // DirectPeripheralChannel, and IsConnected is false when there is no channel.
            return new PeripheralDeviceProxy()
            {
                Id = device.Id,
                Name = device.Name,
                IsConnected = device.Communication.Channel?.IsConnected ?? false,
                IsBusy = busyDevice?.IsBusy ?? false,
                State = busyDevice?.DeviceState,
                Communication = device.Communication.Channel?.ToString(),
                PluginId = device.Communication?.Channel?.Owner?.Id ?? (device.GetType().GetProperty("PluginId")?.GetValue(device)) as string,
                StateWithParams = busyDeviceWithParams?.DeviceStateWithParams,
                StateParams = busyDeviceWithParams?.DeviceStateParams,
                InstrumentId = (device.Communication?.Channel as DirectPeripheralChannel)?.InstrumentId
            };
        }
    }
}
