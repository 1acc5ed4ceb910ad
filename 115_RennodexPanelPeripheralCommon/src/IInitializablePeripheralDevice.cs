namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Device to initialise once it is handed its link.
/// </summary>
public interface IInitializablePeripheralDevice
{
    void Initialize();
}
