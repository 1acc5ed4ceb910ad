namespace Rennodex.Panel.Periphery.Common
{
    /// <summary>
    /// Periphery plugin an instrument runs sequences of (IPeripherySupport).
    /// </summary>
    public interface IPeripheryPlugin
    {
    }
}
