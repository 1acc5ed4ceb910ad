/*
 * Uploads firmware to a target device id and number, either with given bytes or without them.
 * NeedFirmwareServices is a Func event, so invoking it returns the last handler's result.
 */
using System;

namespace Rennodex.Panel.Common
{
    public interface IFirmwareUploadSupport
    {
        bool Upload(string targetDeviceId, int targetDeviceNumber, IFirmwareService service);
        bool Upload(string targetDeviceId, int targetDeviceNumber, byte[] firmware, IFirmwareService service);

        bool IsUploading { get; }
        double FirmwareProgress { get; }
        string[] FirmwareExtensions { get; }
        
        event Func<IFirmwareService> NeedFirmwareServices;
    }
}
