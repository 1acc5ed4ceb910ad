#region Using Directives

using System;
using System.ComponentModel.DataAnnotations;
#endregion

namespace Rennodex.AnalogTransmitter.DataProvider
{
    /// <summary>
    /// Интерфейс провайдера данных плагина аналогового датчика
    /// </summary>
    public interface ITransmitterDataProvider
    {
        /// <summary>
        /// Строка с настройками провайдера
        /// </summary>
        string Settings { get; set; }
        /// <summary>
        /// Метод получения данных от провайдера
        /// </summary>
        double GetDataItem();
        /// <summary>
        /// Событие изменения данных провайдера
        /// </summary>
        event EventHandler DataChanged;
        /// <summary>
        /// Событие изменения настроек провает
        /// </summary>
        event EventHandler SettingsChanged;

        /// <summary>
        /// Инициализатор провайдера
        /// </summary>
        void Initialize();

    }
}
