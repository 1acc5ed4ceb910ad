using System;

namespace Rennodex.MSD.Settings {
    /// <summary>
    /// Тип параметра Range из SettingsTemplate
    /// </summary>
    public enum RangeType {
        /// <summary>
        /// Не используется - одно значение
        /// </summary>
        SingleValue,
        /// <summary>
        /// Используется - отсчет масс
        /// </summary>
        RangeValue,
        /// <summary>
        /// Используется - Список ионов и параметров
        /// </summary>
        ListValue
    }
}
