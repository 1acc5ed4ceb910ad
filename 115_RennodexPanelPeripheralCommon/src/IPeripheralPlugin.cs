using Rennodex.Panel.Plugin.Common;

namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Plugin of a periphery device kind: recognises the device by its answer and creates the device
/// and its analysis settings.
/// </summary>
public interface IPeripheralPlugin : IPluginInfo, IPluginMetadata
{
    string Icon { get; }

    /// <summary>
    /// Whether data received from a newly connected device is an answer of this kind of device.
    /// </summary>
    bool CheckSupport(byte[] data);

    IPeripheralDevice GetPeripheralDevice(IPeripheralCommunication communication, string deviceId);

    IPeripheralSettings GetPeripheralSettings(IPeripheralDevice device);
}
