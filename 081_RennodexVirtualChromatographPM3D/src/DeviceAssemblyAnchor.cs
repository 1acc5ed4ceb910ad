/*
 * An empty public class with no members or behaviour.
 */
namespace Rennodex.VirtualChromatograph.PM3Devices
{
    public class DeviceAssemblyAnchor
    {
    }
}
