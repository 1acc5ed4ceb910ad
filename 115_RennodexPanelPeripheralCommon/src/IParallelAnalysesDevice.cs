namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Device that runs several analyses at a time.
/// </summary>
public interface IParallelAnalysesDevice
{
    int MaxParallelsCount { get; }
}
