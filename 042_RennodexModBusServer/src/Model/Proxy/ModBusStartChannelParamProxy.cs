using Rennodex.Panel.Common.Primitives;

namespace Rennodex.ModBusServer.Model.Proxy
{
    /// <summary>
    /// Класс-представление для сохранения информации
    /// о состоянии ModBusStartChannelParam в момент от запуска программы до закрытия.
    /// </summary>
    public class ModBusStartChannelParamProxy : ModBusParamProxy
    {
        /// <summary>
        /// Номер канала
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// Стадия
        /// </summary>
        public InstrumentStage Stage { get; set; }

        /// <summary>
        /// Время запуска канала
        /// </summary>
        public double Time { get; set; }

        /// <summary>
        /// Время, необходимое для анализа
        /// </summary>
        public double AnalysisTime { get; set; }
    }
}
