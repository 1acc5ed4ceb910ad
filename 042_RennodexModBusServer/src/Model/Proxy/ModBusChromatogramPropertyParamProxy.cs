using Rennodex.ModBusServer.Model.Analytic.Property;

namespace Rennodex.ModBusServer.Model.Proxy
{
    /// <summary>
    /// Proxy-класс для ModBusChromatogramPropertyParam
    /// </summary>
    public class ModBusChromatogramPropertyParamProxy : ModBusParamProxy
    {
        /// <summary>
        /// Описание параметра
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Значение параметра
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Тип значения параметра
        /// </summary>
        public AnalyticParamValueType ValueType { get; set; }

        /// <summary>
        /// Путь до значения параметра
        /// </summary>
        public string ValuePath { get; set; }

        /// <summary>
        /// Выбранная точка отбора
        /// </summary>
        public string SamplingPlaceFilter { get; set; }

        /// <summary>
        /// Таблица БД проекта
        /// </summary>
        public string Project { get; set; }
    }
}
