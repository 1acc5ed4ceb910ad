namespace Rennodex.Panel.Periphery.Common
{
    /// <summary>
    /// A physical periphery device.
    /// </summary>
    public interface IPhysicalDevice
    {
    }
}
