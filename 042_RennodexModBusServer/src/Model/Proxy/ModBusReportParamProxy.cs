using Rennodex.ModBusServer.Model.Analytic.Property;

namespace Rennodex.ModBusServer.Model.Proxy
{
    /// <summary>
    /// Report value in the project table, found through a value path with a filter path and value.
    /// Occurrence picks which use of the property counts, starting from 1.
    /// </summary>
    public class ModBusReportParamProxy : ModBusParamProxy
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
        /// Название поля, хранимого в таблице БД проекта
        /// </summary>
        public string Project { get; set; }

        /// <summary>
        /// Путь до значения параметра
        /// </summary>
        public string ValuePath { get; set; }

        /// <summary>
        /// Название поля, чье значение хранится в таблице проекта
        /// </summary>
        public string ValueName { get; set; }

        /// <summary>
        /// Путь до фильтра
        /// </summary>
        public string FilterPath { get; set; }

        /// <summary>
        /// Название поля, чье значение хранится в таблице проекта
        /// </summary>
        public string FilterName { get; set; }

        /// <summary>
        /// Значение фильтра
        /// </summary>
        public string FilterValue { get; set; }

        /// <summary>
        /// Порядковый номер использования свойства в SAP
        /// </summary>
        public int Occurrence { get; set; } = 1;
    }
}
