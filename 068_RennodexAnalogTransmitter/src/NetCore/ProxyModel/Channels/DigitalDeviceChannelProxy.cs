using Rennodex.Panel.Common.Helpers;

namespace Rennodex.AnalogTransmitter.NetCore.ProxyModel.Channels
{
    /// <summary>
    /// Прокси цифрового канала
    /// </summary>
    public class DigitalDeviceChannelProxy : ChannelBaseProxy
    {
        /// <summary>
        /// Включен сигнал на линии выхода
        /// </summary>
        public bool DigOut { get; set; }

        /// <summary>
        /// Включен сигнал на линии входа
        /// </summary>
        public bool DigInput { get; set; }


        /// <summary>
        /// Label shown for the digital input line.
        /// </summary>
        public string DiComment { get; set; }


        /// <summary>
        /// Label shown for the digital output line.
        /// </summary>
        public string DoComment { get; set; }

        /// <summary>
        /// Опрашивается канал или нет
        /// </summary>
        public bool NormalState { get; set; }

        /// <summary>
        /// идентификатор плагина цифрового входа
        /// </summary>
        public string DigitalInputPluginId { get; set; }

        /// <summary>
        /// Действие при получении сигнала 1 на цифровом входе
        /// </summary>
        public DigitalChannelCommandType CommandType { get; set; }

        /// <summary>
        /// global Error канала
        /// </summary>
        public Bits GlobalErrorBit { get; set; }

        /// <summary>
        /// global Error номер
        /// </summary>
        public int GlobalErrorChannel { get; set; }
        
        /// <summary>
        /// Сигнал на линии выхода
        /// </summary>
        public double SignalValue { get; set; }
    }
}
