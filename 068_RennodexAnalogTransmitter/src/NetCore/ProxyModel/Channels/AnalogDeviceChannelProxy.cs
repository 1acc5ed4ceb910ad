namespace Rennodex.AnalogTransmitter.NetCore.ProxyModel.Channels
{
    /// <summary>
    /// прокси аналогового канала
    /// </summary>
    public class AnalogDeviceChannelProxy : ChannelBaseProxy
    {
        /// <summary>
        /// Диапазон входного сигнала
        /// </summary>
        public InputAnalogRange Range { get; set; }

        /// <summary>
        /// Включен ли канал
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Значение сигнала на канале (чистый сигнал без масштабирования)
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// минимальное значение сигнала
        /// </summary>
        public double MinValue { get; set; }

        /// <summary>
        /// максимальное значение сигнала
        /// </summary>
        public double MaxValue { get; set; }

        /// <summary>
        /// Время старта мин макс
        /// </summary>
        public DateTime MinMaxStartTime { get; set; }

        /// <summary>
        /// выходное значение сигнала без учета масштабирования, диапазона сигнала выхода.
        /// </summary>
        public double OutValue { get; set; }

        /// <summary>
        /// команда на канале
        /// </summary>
        public DigitalChannelCommandType CommandType { get; set; }

        /// <summary>
        /// максимальное значение диапазона
        /// </summary>
        public double DiapasonMax { get; set; }
        
        /// <summary>
        /// Минимальное значение диапазона
        /// </summary>
        public double DiapasonMin { get; set; }
    }
}
