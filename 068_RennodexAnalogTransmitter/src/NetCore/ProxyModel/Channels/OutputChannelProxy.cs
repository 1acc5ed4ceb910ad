namespace Rennodex.AnalogTransmitter.NetCore.ProxyModel.Channels
{
    /// <summary>
    /// Прокси выходного канала
    /// </summary>
    public class OutputChannelProxy : ChannelBaseProxy
    {
        /// <summary>
        /// Активен ли канал
        /// </summary>
        public bool IsChannelActive { get; set; }

        /// <summary>
        /// Максимальное значение сигнала на выходе
        /// </summary>
        public new double ScaleMax { get; set; }

        /// <summary>
        /// Минимальное значение сигнала на выходе
        /// </summary>
        public new double ScaleMin { get; set; }

        /// <summary>
        /// Значение сигнала на выходе UInt16;
        /// </summary>
        public ushort Value { get; set; }

        /// <summary>
        /// Значение сигнала на выходе в мА
        /// </summary>
        public double SignalValue { get; set; }

        /// <summary>
        /// Значение сигнала на выходе
        /// </summary>
        public double OutputValue { get; set; }

        /// <summary>
        /// Включен сигнал на выходе
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Диапазон
        /// </summary>
        public ChannelRange ChannelRange { get; set; }

        /// <summary>
        /// Включено масштабирование
        /// </summary>
        public bool IsScaleEnabled { get; set; }

        /// <summary>
        /// Безопасное значение ИВК - значение на аналоговом выходе. безопасный УИНТ16
        /// </summary>
        public ushort SafeValue { get; set; }

        /// <summary>
        /// Значение на аналоговом выходе модуля после включения - после включения. вход аксес
        /// </summary>
        public ushort PowerOnValue { get; set; }
    }
}
