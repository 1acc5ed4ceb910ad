using Rennodex.Panel.Common;

namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Device whose parameters go into the mode configuration of the chromatogram.
/// </summary>
public interface IModeConfigParamsPeripheralDevice : IPeripheralDevice
{
    IEnumerable<Param> GetModeConfig();
}
