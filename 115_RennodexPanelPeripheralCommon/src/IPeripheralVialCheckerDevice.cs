namespace Rennodex.Panel.Peripheral.Common;

/// <summary>
/// Интерфейс для устройств проверки флакона
/// </summary>
public interface IPeripheralVialCheckerDevice : IPeripheralDevice, System.IDisposable
{
    /// <summary>
    /// Возвращает размер флакона
    /// </summary>
    VialRange GetVialRange();
}
