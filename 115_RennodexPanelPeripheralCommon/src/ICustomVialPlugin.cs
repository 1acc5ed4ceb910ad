using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Plugin that describes the current vial itself.
/// </summary>
public interface ICustomVialPlugin
{
    LocalizableString GetCurrentVialInfo(IPeripheralSettings settings);
}
