namespace Rennodex.Panel.UI.Mnemo.Interfaces
{
    /// <summary>A device block of the mnemonic scheme, exported for the scheme to find by its name (device type).</summary>
    public interface IMnemoDevice
    {
        string DeviceName { get; }

        /// <summary>A new control of the device to place on the scheme.</summary>
        IMnemoDeviceControl DeviceControl { get; }
    }

    /// <summary>A device control placed on the scheme: the points where the lines to other devices join it.</summary>
    public interface IMnemoDeviceControl
    {
        MnemoConnector[] Connectors { get; }
    }

    /// <summary>A device that holds other devices (e.g. the column oven): the panel they are placed on.</summary>
    public interface IContainerMnemoDevice
    {
        ChannelPanel Panel { get; }
    }
}
