/*
 * Looks up a device's parameter by the device's identifier, its number and the given parameter id.
 */
using Rennodex.Panel.Common;

namespace Rennodex.GCEmulator.VirtualChromatograph.Helpers
{
    internal static class DeviceHelper
    {
        public static Param GetParam(this Device device, string paramId)
        {
            return device.Params[device.Id.Id, device.Id.Number, paramId];
        }
    }
}
