namespace Rennodex.Panel.Periphery.Common
{
    /// <summary>
    /// Processor of periphery plugin parameters of type TParam (IPeripherySupport.PeripheryProcessor).
    /// </summary>
    public interface IPeripheryPluginProcessor<TParam>
    {
    }
}
