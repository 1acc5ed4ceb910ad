using System;

namespace Rennodex.MSD.Settings {
    /// <summary>
    /// Тип параметра SettingsTemplate.Range
    /// </summary>
    public enum TypeRangeParameter {
        /// <summary>
        /// Не игнорировать
        /// </summary>
        Ignore = 0,
        /// <summary>
        /// Одно значение
        /// </summary>
        SingleValue = 1,
        /// <summary>
        /// Диапазон массы
        /// </summary>
        RangeValue = 2,
        /// <summary>
        /// Список массы
        /// </summary>
        ListValue = 3,
        /// <summary>
        /// Двойное значение
        /// </summary>
        SingleDoubleValue = 4,
        /// <summary>
        /// Диапазон массы двойным значением
        /// </summary>
        RangeDoubleValue = 5,
        /// <summary>
        /// Список массы двойным значением
        /// </summary>
        ListDoubleValue = 6,
    }
}
