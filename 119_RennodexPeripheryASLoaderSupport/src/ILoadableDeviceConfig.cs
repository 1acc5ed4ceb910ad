/*
 * Declares read-write settings describing a device's vial loader, loading positions, sampler
 * number and thermo tray.
 */
namespace Rennodex.Periphery.ASLoaderSupportiveDevice
{
    public interface ILoadableDeviceConfig
    {
        bool VialLoader { get; set; }
        int[] VialLoadingPositions { get; set; }
        byte LoadingSamplerNumber { get; set; }
        int LoadingVialPositionCount { get; set; }
        bool ThermoTray { get; set; }
    }
}
