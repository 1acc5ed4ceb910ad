/*
 * Exposes only a device name.
 */
namespace Rennodex.Panel.Common
{
    public interface IDeviceInfo
    {
        string Name { get; }
    }
}
