/*
 * Adds devices by an untyped id or by index, and removes them by string id plus number.
 * CanRemoveDevice takes the same id and number pair.
 */
using System.Collections.Generic;

namespace Rennodex.Panel.Common
{
    public interface IInstrumentAddDeviceSupport
    {
        void AddDevice(object deviceId);
        void AddDeviceByIndex(int index);
        void RemoveDevice(string deviceId, int deviceNumber);
        bool CanRemoveDevice(string deviceId, int deviceNumber);
        IEnumerable<object> AvailableDevices { get; }
    }
}
