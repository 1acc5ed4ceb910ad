using System;
using System.Linq;

namespace Rennodex.AnalogTransmitter.Helpers
{
    /// <summary>
    /// Представляет менеджер типов устройств.
    /// </summary>
    public static class DeviceTypesManager
    {
        /// <summary>
        /// Получает массив типов устройств.
        /// </summary>
        public static MoxaType[] Devices => _devices ?? (_devices = GetDevices());

        private static MoxaType[] _devices;

        /// <summary>
        /// Получает массив типов устройств.
        /// </summary>
        /// <returns>Массив типов устройств.</returns>
        private static MoxaType[] GetDevices()
        {
            // Lists every declared MoxaType value in declaration order.
            return Enum.GetValues(typeof(MoxaType)).OfType<MoxaType>().ToArray();
        }
    }
}
