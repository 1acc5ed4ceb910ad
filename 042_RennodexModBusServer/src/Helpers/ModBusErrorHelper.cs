using Rennodex.ModBusServer.Model;

namespace Rennodex.ModBusServer.Helpers;

static class ModBusErrorHelper
{
    /// <summary>
    ///  Плохой код функции – для данного типа slave не определен
    /// </summary>
    /// <param name="eventArgs"></param>
    public static void Illegalfunction(this ModBusWcfEventArgs eventArgs) => eventArgs.Error = 0x01;
    /// <summary>
    /// Плохой адрес данных – адрес выходящий за пределы тех, что определены для этого slave 
    /// </summary>
    /// <param name="eventArgs"></param>
    public static void IllegalDataAddress(this ModBusWcfEventArgs eventArgs) => eventArgs.Error = 0x02;
    /// <summary>
    /// Плохое значение данных –для slave устройства недопустимое значение дан
    /// </summary>
    /// <param name="eventArgs"></param>
    public static void IllegalDataValue(this ModBusWcfEventArgs eventArgs) => eventArgs.Error = 0x03;
    /// <summary>
    /// Неисправимая ошибка slave при выполнении запроса
    /// </summary>
    /// <param name="eventArgs"></param>
    public static void DeviceFailure(this ModBusWcfEventArgs eventArgs) => eventArgs.Error = 0x04;
    /// <summary>
    /// Подтверждение – Slave устройство приняло запрос, но нужно время для его выполнения
    /// </summary>
    /// <param name="eventArgs"></param>
    public static void Acknowledge(this ModBusWcfEventArgs eventArgs) => eventArgs.Error = 0x05;
    /// <summary>
    /// Slave устройство Занято – slave занят обработкой запроса 
    /// </summary>
    /// <param name="eventArgs"></param>
    public static void SlaveDeviceBusy(this ModBusWcfEventArgs eventArgs) => eventArgs.Error = 0x06;
    /// <summary>
    ///  Отрицательное подтверждение  - slave не может выполнить программные функции в запросе
    /// </summary>
    /// <param name="eventArgs"></param>
    public static void NegativeAcknowledge(this ModBusWcfEventArgs eventArgs) => eventArgs.Error = 0x07;
    /// <summary>
    /// Ошибка четности памяти –slave обнаруживает ошибку чѐтности в расширенной памяти 
    /// </summary>
    /// <param name="eventArgs"></param>
    public static void MemoryParityError(this ModBusWcfEventArgs eventArgs) => eventArgs.Error = 0x08;
}
