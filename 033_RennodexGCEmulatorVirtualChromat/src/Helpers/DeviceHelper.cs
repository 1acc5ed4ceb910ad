/*
 * Fetches a parameter from a device's own Params by the device's id, its number and the parameter
 * id.
 */
using Rennodex.Panel.Common;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    static class DeviceHelper
    {
        public static Param GetParam(this Device device, string paramId)
        {
            return device.Params[device.Id.Id, device.Id.Number, paramId];
        }
    }
}
