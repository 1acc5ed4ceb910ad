using System.Xml.Serialization;
using Rennodex.ModBusServer.Model.Analytic.Component;

namespace Rennodex.ModBusServer.Model.Proxy
{
    /// <summary>
    /// Proxy-класс параметров компонента в хроматограмме
    /// </summary>
    public class ModBusChromatogramComponentParamProxy : ModBusParamProxy
    {
        /// <summary>
        /// Тип значения параметра
        /// </summary>
        public ComponentParamValueType ValueType { get; set; }

        /// <summary>
        /// Значение параметра
        /// </summary>
        [XmlIgnore]
        public double Value { get; set; }

        /// <summary>
        /// Выбранная точка отбора
        /// </summary>
        public string SamplingPlaceFilter { get; set; }

        /// <summary>
        /// Категория значения параметра
        /// </summary>
        public ComponentParamValueCategory Category { get; set; }

        /// <summary>
        /// Источник значения параметра (компонент/линия/результат)
        /// </summary>
        public ComponentParamSource ComponentParamSourceSource { get; set; }

        /// <summary>
        /// Название компонента
        /// </summary>
        public string ComponentName { get; set; }

        /// <summary>
        /// Название поля, хранимого в таблице БД проекта
        /// </summary>
        public string Project { get; set; }
    }
}
